/*
 * Request body with a quiz's editable settings, bound to JSON names: session name, question count,
 * points per question and default question type.
 */
using Newtonsoft.Json;
using System;

namespace Reef
{

    [Serializable]
    public class ReefQuizUpdateRequest
    {

        [JsonProperty("sessionName")]
        public string SessionName { get; set; }

        [JsonProperty("numberOfQuestions")]
        public int NumberOfQuestions { get; set; }

        [JsonProperty("pointsPerQuestion")]
        public float PointsPerQuestion { get; set; }

        [JsonProperty("defaultQuestionType")]
        public int DefaultQuestionType { get; set; }
    }

}
