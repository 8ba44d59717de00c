/*
 * Serializable score record that pairs an answer key string with a float score, written to JSON as
 * answerKey and answerScore.
 */
using Newtonsoft.Json;
using System;

namespace Reef {
    [Serializable]
    public class AnswerScoringData
    {
        /// <summary>
        /// Key strings for the three grading outcomes; nothing in this class checks AnswerKey
        /// against them.
        /// </summary>
        public const string ANSWER_SCORE_CORRECT_KEY =   "Correct";
        public const string ANSWER_SCORE_INCORRECT_KEY = "Incorrect";
        public const string ANSWER_SCORE_UNGRADED_KEY =  "Ungraded";

        [JsonProperty("answerKey")]
        public string AnswerKey { get; set; }

        [JsonProperty("answerScore")]
        public float AnswerScore { get; set; }

        public AnswerScoringData()
        {
            // The parameterless form starts with an empty key and a zero score rather than null.
            this.AnswerKey = "";
            this.AnswerScore = 0.0f;
        }

        public AnswerScoringData(string _key, float _score)
        {
            this.AnswerKey = _key;
            this.AnswerScore = _score;
        }

    }

}
