using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Response returned once created signalling that the user can now sit back and attend
    /// </summary>
    [Serializable]     
    public class AttendanceSessionCreateEvent
    {
        /// <summary>
        /// An attendance identifier is used to connect this check in with an attendance session.
        /// </summary>
        [JsonProperty("attendanceId")]
        public Guid AttendanceId { get; set; }
    }
}
