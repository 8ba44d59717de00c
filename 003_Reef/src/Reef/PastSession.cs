/*
 * Json.NET model of one past session summary, holding the question and graded-question counts and
 * the viewability flags for results and screenshots. Both dates are read through
 * DateMillisecondsJsonConverter; StartDate is a value type, while EndDate is nullable.
 */
using System;
using Newtonsoft.Json;

namespace Reef
{
    [Serializable]
    public class PastSession
    {
        [JsonProperty("id")]
        public Guid Identifier { get; set; }

        [JsonProperty("courseId")]
        public Guid CourseIdentifier { get; set; }

        /// <summary>
        /// The type key is kept as a raw int.
        /// </summary>
        [JsonProperty("type")]
        public int SessionType { get; set; }

        /// <summary>
        /// The sessionName key fills Name.
        /// </summary>
        [JsonProperty("sessionName")]
        public string Name { get; set; }

        [JsonProperty("questionCount")]
        public int QuestionCount { get; set; }

        [JsonProperty("questionGradedCount")]
        public int GradedQuestionCount { get; set; }

        [JsonProperty("dateAdded")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime StartDate { get; set; }

        [JsonProperty("endDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? EndDate { get; set; }

        [JsonProperty("resultsViewable")]
        public bool ResultsViewable { get; set; }

        [JsonProperty("questionScreenshotsViewable")]
        public bool QuestionScreenshotsViewable { get; set; }
    }
}
