using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Serializable data object that represents settings that dictacte course attendance.
    /// </summary>
    [Serializable]
    public class AttendanceSettingsDataV1
    {
        /// <summary>
        /// Location object containing lat lon
        /// </summary>
        [JsonProperty("geo")]
        public GeoLocationDataV1 Geo { get; set; }

        /// <summary>
        /// This is the radius around the geo location that students have to be in to attend the session.
        /// </summary>
        [JsonProperty("radiusMeters")]
        public float RadiusMeters { get; set; }

        /// <summary>
        /// Timezone
        /// </summary>
        [JsonProperty("timeZone")]
        public string TimeZone { get; set; }

        /// <summary>
        /// Start time to define window to attend
        /// </summary>
        [JsonProperty("startTime")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// End time to define window to attend
        /// </summary>
        [JsonProperty("endTime")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Whether there should be a notification when an unexcused absence occurs.
        /// </summary>
        [JsonProperty("shouldNotifyOnUnexcusedAbsence")]
        public bool ShouldNotifyOnUnexcusedAbsence { get; set; }

        /// <summary>
        /// Whether the attendance window should appear automatically based on schedule.
        /// </summary>
        [JsonProperty("shouldAutorunAttendance")]
        public bool ShouldAutorunAttendance { get; set; }

        /// <summary>
        /// Unexcused absence threshold percentage
        /// </summary>
        [JsonProperty("unexcusedAbsenceThreshold")]
        public int UnexcusedAbsenceThreshold { get; set; }
    }
}
