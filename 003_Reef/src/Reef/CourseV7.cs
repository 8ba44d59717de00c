using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Serializable data object that represents a course
    /// </summary>
    [Serializable]
    public class CourseV7
    {
       /// <summary>
       /// This is the complimentary constant on the server. 
       /// This is used to define when a course is archived.
       /// </summary>
        public const int UNARCHIVE_ENDDATE_INCREMENT = 180;

        /// <summary>
        /// On the client, this identifier will always be initialized.
        /// </summary>
        [JsonProperty("id")]
        public Guid Identifier { get; set; }

        /// <summary>
        /// Date all courses are added
        /// </summary>
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        [JsonProperty("dateAdded")]
        public DateTime DateAdded { get; set; }

        /// <summary>
        /// Institution of the owner of this course.
        /// </summary>
        [JsonProperty("institutionId")]
        public Guid InstitutionId { get; set; }

        /// <summary>
        /// Institution Name
        /// </summary>
        [JsonProperty("institutionName")]
        public string InstitutionName { get; set; }

        /// <summary>
        /// The full name of the course, e.g. "Physics 210"
        /// </summary>
        [JsonProperty("name")]
        public string CourseName { get; set; }

        /// <summary>
        /// The actual course id, maybe containing dashes or other demarcations, e.g. "PHYS210-W-SP16"
        /// </summary>
        [JsonProperty("courseId")]
        public string CourseId { get; set; }

        /// <summary>
        /// Term of the course, e.g. "Spring 2015"
        /// </summary>
        [JsonProperty("term")]
        public string Term { get; set; }

        /// <summary>
        /// Start date of the course, e.g. 01/21/2015
        /// </summary>
        [JsonProperty("startDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime StartDate { get; set; }

        /// <summary>
        /// End date of the course, e.g. 05/09/2015
        /// </summary>
        [JsonProperty("endDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime EndDate { get; set; }

        /// <summary>
        /// The date the course was archived
        /// </summary>
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        [JsonProperty("dateArchived")]
        public DateTime? DateArchived { get; set; }
        
        /// <summary>
        /// All of the meeting times for this course
        /// </summary>
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        [JsonProperty("meetingTimes")]
        public List<DateTime> MeetingTimes { get; set; }

        /// <summary>
        /// All of the settings for this course.
        /// </summary>
        [JsonProperty("settings")]
        public CourseSettingsV4 Settings { get; set; }

        /// <summary>
        /// The quizzing settings for this course
        /// </summary>
        [JsonProperty("quizSettings")]
        public CourseQuizSettings QuizzingSettings { get; set; }

        /// <summary>
        /// MNV specific settings for the course
        /// </summary>
        [JsonProperty("mnvGatewayData")]
        public CourseMnvGatewayData MnvGatewayData { get; set; }

        /// <summary>
        /// The scoring settings for the course
        /// </summary>
        [JsonProperty("scoreSettings")]
        public ScoreSettingsDataV1 ScoringSettings { get; set; }

        /// <summary>
        /// The attendance settings data for the course
        /// </summary>
        [JsonProperty("attendanceSettingsData")]
        public AttendanceSettingsDataV1 AttendanceSettingsData { get; set; }

        /// <summary>
        /// A course is considered archived if it has an Archive date.  This is explicitly
        /// NOT a JSON property.
        /// </summary>
        [JsonIgnore]
        public bool IsArchived
        {
            get
            {
                return DateArchived.HasValue;
            }
        }
        
        private DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        
        /// <summary>
        /// Empty constructor to conform to spec.
        /// </summary>
        public CourseV7()
        {
            Identifier = Guid.NewGuid();
            CourseId = "";
            Term = "";
            MeetingTimes = new List<DateTime>();
            Settings = new CourseSettingsV4();
            QuizzingSettings = new CourseQuizSettings();
            MnvGatewayData = new CourseMnvGatewayData();
            ScoringSettings = new ScoreSettingsDataV1();
           
            //Initialize the course dates to today and 6 months later
            StartDate = DateTime.Today;
            EndDate = DateTime.Today.AddDays(UNARCHIVE_ENDDATE_INCREMENT);
        }

        /// <summary>
        /// Convenience function to grab a meeting time corresponding to a certain day of the week, or null if there isn't one
        /// </summary>
        /// <param name="day"></param>
        /// <returns></returns>
        public DateTime? MeetingTimeForDayOfWeek(DayOfWeek day)
        {
            if (MeetingTimes == null)
                return null;

            foreach (DateTime dt in MeetingTimes)
            {
                if (dt.DayOfWeek == day)
                    return dt;
            }

            return null;
        }

        /// <summary>
        /// Returns a clone (expensive) of this course.
        /// </summary>
        /// <returns></returns>
        public CourseV7 Clone()
        {
            String json = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            return (CourseV7)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(CourseV7));
        }
    }
}
