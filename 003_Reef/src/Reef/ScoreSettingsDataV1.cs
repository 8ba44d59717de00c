using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Scoring settings for grade mode
    /// </summary>
    [Serializable]
    public class ScoreSettingsDataV1
    {
        /// <summary>
        /// Dropdown enum for whether everyone gets some points
        /// </summary>
        public const int PARTICIPATION_DROPDOWN_100_PERCENT = 0;

        /// <summary>
        /// Participation dropdown all but one definition
        /// </summary>
        public const int PARTICIPATION_DROPDOWN_ALL_BUT_ONE = 1;

        /// <summary>
        /// Participation 75 percent definition
        /// </summary>
        public const int PARTICIPATION_DROPDOWN_75_PERCENT = 2;

        /// <summary>
        /// Participation 50 percent definition
        /// </summary>
        public const int PARTICIPATION_DROPDOWN_50_PERCENT = 3;

        /// <summary>
        /// Participation at least one definition
        /// </summary>
        public const int PARTICIPATION_DROPDOWN_AT_LEAST_ONE = 4;

        /// <summary>
        /// Points everyone gets for participating
        /// </summary>
        [JsonProperty("participantEarnPoints")]
        public float ParticipantEarnPoints { get; set;  }

        /// <summary>
        /// Who participates to earn the participant points above
        /// </summary>
        [JsonProperty("participantDropSelection")]
        public int ParticipantDropSelection { get; set; }

        /// <summary>
        /// The points someone gets for selecting the correct response
        /// </summary>
        [JsonProperty("pointsCorrectResponse")]
        public float PointsCorrectResponse { get; set; }

        /// <summary>
        /// No longer used, but if someone selects the wrong response
        /// and pointsResponding is not 0, that number of points are given
        /// </summary>
        [JsonProperty("pointsResponding")]
        public float PointsResponding { get; set; }

        /// <summary>
        /// Function to sum the pointsResponding and pointsCorrectResponse values.
        /// This is necessary since the limscore is a combination of both.  There is
        /// no way for the grading backend to seperate between the two.
        /// </summary>
        [JsonIgnore]
        public float TotalPointsForCorrectResponse
        {
            get
            {
                return PointsResponding + PointsCorrectResponse;
            }
        }

        /// <summary>
        /// Creates a new ScoreSettingsDataV1 with some defaults.
        /// </summary>
        public ScoreSettingsDataV1()
        {
            ParticipantEarnPoints = 1f;
            ParticipantDropSelection = PARTICIPATION_DROPDOWN_75_PERCENT;
            PointsCorrectResponse = 1f;
            PointsResponding = 0;
        }

        /// <summary>
        /// Returns a clone (expensive) of these score settings
        /// </summary>
        /// <returns></returns>
        public ScoreSettingsDataV1 Clone()
        {
            String json = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            return (ScoreSettingsDataV1)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(ScoreSettingsDataV1));
        }
    }
}
