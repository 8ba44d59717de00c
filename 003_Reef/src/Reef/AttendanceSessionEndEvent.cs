using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Call this to end the attendance session.
    /// </summary>
    [Serializable]    
    public class AttendanceSessionEndEvent
    {
        /// <summary>
        /// An attendance identifier is used to connect this check in with an attendance session.
        /// </summary>
        [JsonProperty("attendanceId")]
        public Guid AttendanceId { get; set; }
    }
}
