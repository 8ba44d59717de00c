using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Body of a question grade update: correct answers, answer scores and whether "other" is correct (sent only when given).
    /// </summary>
    [Serializable]
    public class QuestionUpdateRequestBody
    {
        [JsonProperty("correctAnswerData")]
        public List<string> CorrectAnswers { get; set; }

        [JsonProperty("answerScoring")]
        public List<AnswerScoringData> AnswerScores { get; set; }

        [JsonProperty("correctAnswerOther", NullValueHandling = NullValueHandling.Ignore)]
        public bool? OtherSelected { get; set; }
    }
}
