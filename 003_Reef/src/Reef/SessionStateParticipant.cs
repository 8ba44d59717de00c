/*
 * Json.NET model of one participant in the session info reply: identity, roster slot, timing and
 * quiz progress. Its three dates are nullable and are read through DateMillisecondsJsonConverter.
 */
using System;
using Newtonsoft.Json;

namespace Reef
{
    [Serializable]
    public class SessionStateParticipant
    {
        /// <summary>
        /// userId maps to a Guid, so a value that is not a GUID fails deserialization.
        /// </summary>
        [JsonProperty("userId")]
        public Guid Identifier { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("dateAdded")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? StartDate { get; set; }

        [JsonProperty("slot")]
        public int Slot { get; set; }

        [JsonProperty("dateUpdated")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? DateUpdated { get; set; }

        /// <summary>
        /// The assessment keys fill the Quiz-named properties.
        /// </summary>
        [JsonProperty("assessmentSubmitted")]
        public bool QuizSubmitted { get; set; }

        [JsonProperty("assessmentSubmittedDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? QuizSubmittedDate { get; set; }

        [JsonProperty("questionsAnswered")]
        public int QuestionsAnswered { get; set; }

        [JsonProperty("questionPointer")]
        public int QuestionPointer { get; set; }
    }
}
