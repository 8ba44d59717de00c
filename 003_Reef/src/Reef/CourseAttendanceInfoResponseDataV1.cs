using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Version 1 of Attendance info response
    /// </summary>
    [Serializable]
    public class CourseAttendanceInfoResponseDataV1
    {
        [JsonProperty("id")]
        public Guid Identifier { get; set; }

        /// <summary>
        /// Starting date of attendance.
        /// </summary>
        [JsonProperty("startDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Ending date of attendance
        /// </summary>
        [JsonProperty("endDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? EndDate { get; set; }

        /// <summary>
        /// Elapsed time
        /// </summary>
        [JsonProperty("timeElapsedMs")]
        public int TimeElapsedMs { get; set; }

        /// <summary>
        /// Transient mode back from the server
        /// </summary>
        [JsonProperty("active")]
        public bool Active { get; set; }

        [JsonProperty("participants")]
        public List<AttendanceParticipantResponseV1> Participants { get; set; }

        public CourseAttendanceInfoResponseDataV1()
        {
            Participants = new List<AttendanceParticipantResponseV1>();
        }
    }
}
