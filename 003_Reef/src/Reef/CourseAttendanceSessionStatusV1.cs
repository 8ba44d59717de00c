/*
 * Holds one course's attendance session status, read from or written to JSON by Newtonsoft.Json.
 */
using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Version 1 of attendance session status
    /// </summary>
    [Serializable]
    public class CourseAttendanceSessionStatusV1
    {
        [JsonProperty("courseId")]
        public Guid CourseId { get; set; }

        /// <summary>
        /// Nullable, so a missing or null attendanceId stays null.
        /// </summary>
        [JsonProperty("attendanceId")]
        public Guid? AttendanceId { get; set; }

        [JsonProperty("active")]
        public bool Active { get; set; }
    }
}
