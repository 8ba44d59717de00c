/*
 * Json.NET model of the session record inside the v2 session info reply. Every date is nullable
 * and is read through DateMillisecondsJsonConverter, so a missing end, update or scheduled date
 * can be held as null. Active, Open and Ended are separate flags taken as sent, and nothing here
 * keeps them consistent with each other.
 */
using System;
using Newtonsoft.Json;

namespace Reef
{
    [Serializable]
    public class SessionState
    {
        [JsonProperty("id")]
        public Guid Identifier { get; set; }

        /// <summary>
        /// The type and defaultQuestionType keys stay raw ints, not enums.
        /// </summary>
        [JsonProperty("type")]
        public int SessionType { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("userId")]
        public string UserId { get; set; }

        [JsonProperty("courseId")]
        public Guid CourseIdentifier { get; set; }

        /// <summary>
        /// The name and sessionName keys are mapped into two separate properties, and neither falls
        /// back on the other when missing.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("sessionName")]
        public string SessionName { get; set; }

        [JsonProperty("endDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? EndDate { get; set; }

        [JsonProperty("dateUpdated")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? DateUpdated { get; set; }

        [JsonProperty("scheduledStartDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? ScheduledStartDate { get; set; }

        [JsonProperty("scheduledEndDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? ScheduledEndDate { get; set; }

        [JsonProperty("questionCount")]
        public int QuestionCount { get; set; }

        [JsonProperty("defaultQuestionType")]
        public int DefaultQuestionType { get; set; }

        [JsonProperty("defaultPointsPerQuestion")]
        public float DefaultPointsPerQuestion { get; set; }

        [JsonProperty("resultsViewable")]
        public bool ResultsViewable { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("open")]
        public bool Open { get; set; }

        [JsonProperty("ended")]
        public bool Ended { get; set; }
    }
}
