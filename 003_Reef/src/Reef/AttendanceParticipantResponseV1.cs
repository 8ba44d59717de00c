using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Standalone participant response used for attendance.
    /// </summary>
    [Serializable]     
    public class AttendanceParticipantResponseV1
    {
        public const String ATTENDANCE_STATUS_CHECKED_IN = "Checked In";
        public const String ATTENDANCE_STATUS_NOT_ATTENDING = "Not Attending";
        public const String ATTENDANCE_STATUS_NOT_CHECKED_IN = "-";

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
        /// Clicker id
        /// </summary>
        [JsonProperty("nonRegisteredClickerId")]
        public String NonRegisteredClickerId { get; set; }

        /// <summary>
        /// The type of attendance.
        /// </summary>
        [JsonProperty("attendanceStatus")]
        public String AttendanceStatus { get; set; }

        /// <summary>
        /// The attendance date will be stored in here.
        /// </summary>
        [JsonProperty("checkInDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? CheckInDate { get; set; }


        /// <summary>
        /// Used for deserialization
        /// </summary>
        public AttendanceParticipantResponseV1()
        {
        }

        /// <summary>
        /// Use info from attendance event to populate this.
        /// </summary>
        public AttendanceParticipantResponseV1(AttendanceSessionCheckInEvent attendanceSessionCheckInEvent)
        {
            UserId = attendanceSessionCheckInEvent.UserId;
            FirstName = attendanceSessionCheckInEvent.FirstName;
            LastName = attendanceSessionCheckInEvent.LastName;
            NonRegisteredClickerId = null;
            if (attendanceSessionCheckInEvent.IsAttending)
            {
                AttendanceStatus = ATTENDANCE_STATUS_CHECKED_IN;
            }
            else
            {
                AttendanceStatus = ATTENDANCE_STATUS_NOT_ATTENDING;
            }
            CheckInDate = attendanceSessionCheckInEvent.CheckInDate;
        }
    }
}
