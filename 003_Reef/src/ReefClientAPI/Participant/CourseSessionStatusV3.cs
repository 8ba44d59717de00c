using System;
using Newtonsoft.Json;

namespace ReefClientAPI.Participant
{
    /// <summary>
    /// Whether a course has a running session, as seen by a participant.
    /// </summary>
    [Serializable]
    public class CourseSessionStatusV3
    {
        [JsonProperty("courseId")]
        public Guid CourseId { get; set; }

        [JsonProperty("sessionId")]
        public Guid? SessionId { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }
    }
}
