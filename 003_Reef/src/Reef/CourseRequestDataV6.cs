/*
 * Builds the JSON body for a course request, either from defaults or copied from a CourseV7. The
 * parameterless constructor fills each nested settings object so they serialize as objects rather
 * than null. The CourseV7 constructor chains to it, then overwrites most fields from the course:
 * it takes over the course's own Settings, QuizSettings and ScoreSettings objects, but copies only
 * one flag into its own freshly made MnvGatewayData.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// V6 of the course request object
    /// </summary>
    [Serializable]     
    public class CourseRequestDataV6
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("institutionId")]
        public Guid InstitutionId { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("courseId")]
        public String CourseId { get; set; }

        [JsonProperty("term")]
        public String Term { get; set; }

        /// <summary>
        /// Values copied from a CourseV7 come from non-nullable dates, so after the copy
        /// constructor they always have a value.
        /// </summary>
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        [JsonProperty("startDate")]
        public DateTime? StartDate { get; set; }

        [JsonProperty("endDate")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime? EndDate { get; set; }

        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        [JsonProperty("meetingTimes")]
        public List<DateTime> MeetingTimes { get; set; }

        [JsonProperty("settings")]
        public CourseSettingsV4 Settings { get; set; }

        [JsonProperty("quizSettings")]
        public CourseQuizSettings QuizSettings { get; set; }

        [JsonProperty("mnvGatewayData")]
        public MnvGatewayInfoRequest MnvGatewayData { get; set; }

        [JsonProperty("scoreSettings")]
        public ScoreSettingsDataV1 ScoreSettings { get; set; }

        /// <summary>
        /// Generic constructor with defaults unchanged
        /// </summary>
        public CourseRequestDataV6()
        {
            Settings = new CourseSettingsV4();
            QuizSettings = new CourseQuizSettings();
            // Must exist before the copy constructor body runs, because that constructor writes a
            // flag into this object instead of replacing it.
            MnvGatewayData = new MnvGatewayInfoRequest();
            ScoreSettings = new ScoreSettingsDataV1();
        }

        /// <summary>
        /// Convenience constructor to grab all data from an existing course
        /// </summary>
        public CourseRequestDataV6(CourseV7 course)
            : this()
        {
            Id = course.Identifier;
            InstitutionId = course.InstitutionId;
            Name = course.CourseName;
            CourseId = course.CourseId;
            Term = course.Term;
            StartDate = course.StartDate;
            EndDate = course.EndDate;
            // Shares the course's list rather than copying it, so adding or removing a time
            // through either object shows in both.
            MeetingTimes = course.MeetingTimes;
            // Reference assignment: the request and the course now hold the same settings object,
            // and edits to one are seen by the other.
            Settings = course.Settings;
            QuizSettings = course.QuizzingSettings;
            // Reads course.MnvGatewayData directly, so a course whose MnvGatewayData is null
            // throws NullReferenceException here.
            MnvGatewayData.NotifyStudentsWithInvalidGRT = course.MnvGatewayData.NotifyStudentsWithInvalidGRT;
            ScoreSettings = course.ScoringSettings;
        }
    }
}
