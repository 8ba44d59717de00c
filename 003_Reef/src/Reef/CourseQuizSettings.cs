using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Quizzing settings
    /// </summary>
    [Serializable]
    public class CourseQuizSettings
    {
        [JsonProperty("defaultPointsPerQuestion")]
        public float PointsPerQuestions { get; set; }

        /// <summary>
        /// Default construtor, initializes the default points per question
        /// </summary>
        public CourseQuizSettings()
        {
            PointsPerQuestions = 1;
        }
    }
}
