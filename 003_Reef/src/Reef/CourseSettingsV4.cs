/*
 * Holds a course's settings for JSON, using the string and int codes defined by the constants. The
 * constructor fills defaults so a new instance serializes with valid codes. BaseStationFrequency
 * joins the two frequency codes for callers and is left out of the JSON.
 */
using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Class containing the settings of a course
    /// </summary>
    [Serializable]
    public class CourseSettingsV4
    {
        //Screenshot visibility
        public const String SCREENSHOT_VISIBILITY_QUESTION_START = "SHOW_ON_QUESTION_START";
        public const String SCREENSHOT_VISIBILITY_QUESTION_END = "SHOW_ON_QUESTION_END";
        public const String SCREENSHOT_VISIBILITY_SESSION_END = "SHOW_ON_SESSION_END";
        public const String SCREENSHOT_VISIBILITY_NEVER = "SHOW_NEVER";

        /// <summary>
        /// Results visibility
        /// </summary>
        public const String RESULTS_VISIBILITY_QUESTION_END = "SHOW_ON_QUESTION_END";
        /// <summary>
        /// Same string as SCREENSHOT_VISIBILITY_NEVER, and RESULTS_VISIBILITY_QUESTION_END matches
        /// its screenshot counterpart, so a value alone does not show which group it came from;
        /// compare it only against the property it was read from.
        /// </summary>
        public const String RESULTS_VISIBILITY_NEVER = "SHOW_NEVER";

        /// <summary>
        /// Display mode values
        /// </summary>
        public const int DISPLAY_MODE_NONE = 0;
        public const int DISPLAY_MODE_PERCENT = 1;
        public const int DISPLAY_MODE_NUMBER = 2;

        /// <summary>
        /// Response pad frequency codes
        /// </summary>
        public const String FREQUENCY_A = "A";
        public const String FREQUENCY_B = "B";
        public const String FREQUENCY_C = "C";
        public const String FREQUENCY_D = "D";

        /// <summary>
        /// Polling timer type values
        /// </summary>
        public const String POLLING_TIMER_TYPE_COUNTDOWN = "DOWN";
        public const String POLLING_TIMER_TYPE_COUNTUP = "UP";

        [JsonProperty("doScreenCapture")]
        public bool DoScreenCapture { get; set; }

        [JsonProperty("screenshotVisibility")]
        public String ScreenshotVisibility { get; set; }

        /// <summary>
        /// Expects one of the DISPLAY_MODE_ values 0 to 2; the setter does not check the range, so
        /// any int from JSON is kept.
        /// </summary>
        [JsonProperty("baseDisplayMode")]
        public int BaseDisplayMode { get; set; }

        [JsonProperty("baseFrequencyCode1")]
        public String BaseFrequencyCode1 { get; set; }

        [JsonProperty("baseFrequencyCode2")]
        public String BaseFrequencyCode2 { get; set; }

        /// <summary>
        /// Plain string, so any text in the JSON is accepted unchanged, not only the
        /// RESULTS_VISIBILITY_ codes.
        /// </summary>
        [JsonProperty("resultsViewable")]
        public String ResultsViewable { get; set; }

        [JsonProperty("pollingTimerType")]
        public String PollingTimerType { get; set; }

        /// <summary>
        /// The constructor does not set this, so a new instance serializes 0.
        /// </summary>
        [JsonProperty("pollingTimerSecs")]
        public int PollingTimerSecs { get; set; }

        /// <summary>
        /// Convenience field so the client doesn't have to parse out the frequency from the two codes
        /// </summary>
        [JsonIgnore]
        public String BaseStationFrequency
        {
            get
            {
                // Plain string concatenation: with both codes at their FREQUENCY_A default this
                // returns "AA". A null code counts as empty, so "A" and null give "A".
                return BaseFrequencyCode1 + BaseFrequencyCode2;
            }
        }

        /// <summary>
        /// Constructor to initialize defaults
        /// </summary>
        public CourseSettingsV4()
        {
            DoScreenCapture = true;
            ScreenshotVisibility = SCREENSHOT_VISIBILITY_QUESTION_START;
            BaseDisplayMode = DISPLAY_MODE_NUMBER;
            BaseFrequencyCode1 = FREQUENCY_A;
            BaseFrequencyCode2 = FREQUENCY_A;
            ResultsViewable = RESULTS_VISIBILITY_QUESTION_END;
            PollingTimerType = POLLING_TIMER_TYPE_COUNTUP;
        }
    }
}
