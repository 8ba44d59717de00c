using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Reef
{
    /// <summary>
    /// Standalone check in response durring an attendance session.
    /// </summary>
    [Serializable] 
    public class AttendanceSessionCheckInEvent
    {
        /// <summary>
        /// Enum for attendance type.
        /// </summary>
        public enum AttendanceType
        {
            PRESENT, ABSENT, EXCUSED
        }

        /// <summary>
        /// An attendance identifier is used to connect this check in with an attendance session.
        /// </summary>
        [JsonProperty("attendanceId")]
        public Guid AttendanceId { get; set; }

        /// <summary>
        /// Checking this for a match with the userid of the student.
        /// </summary>
        [JsonProperty("userId")]
        public Guid UserId { get; set; }

        /// <summary>
        /// First name from ancestor application.
        /// </summary>
        [JsonProperty("firstName")]
        public String FirstName { get; set; }

        /// <summary>
        /// Last name from ancestor application.
        /// </summary>
        [JsonProperty("lastName")]
        public String LastName { get; set; }

        /// <summary>
        /// The type of attendance.
        /// </summary>
        [JsonProperty("attendanceStatus")]
        [JsonConverter(typeof(StringEnumConverter))]
        public AttendanceType AttendanceStatus { get; set; }
        
        /// <summary>
        /// The attendance date will be stored in here.
        /// </summary>
        [JsonProperty("checkInDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? CheckInDate { get; set; }

        /// <summary>
        /// Checks to see if the user is attending.
        /// </summary>
        [JsonIgnore]
        public bool IsAttending
        {
            get
            {
                return AttendanceStatus == AttendanceType.PRESENT || AttendanceStatus == AttendanceType.EXCUSED;
            }
        }
    }
}
