/*
 * Builds the JSON body for a score-settings request by copying four scoring values from a
 * ScoreSettingsDataV1. UpdateExistingScores is not copied. It stays false unless the caller sets
 * it after construction.
 */
namespace Reef
{
    using Newtonsoft.Json;

    public class ScoreSettingsRequestDataV1
    {
        [JsonProperty("participantEarnPoints")]
        public float ParticipantEarnPoints { get; set; }

        [JsonProperty("participantDropSelection")]
        public int ParticipantDropSelection { get; set; }

        [JsonProperty("pointsCorrectResponse")]
        public float PointsCorrectResponse { get; set; }

        [JsonProperty("pointsResponding")]
        public float PointsResponding { get; set; }

        [JsonProperty("updateExistingScores")]
        public bool UpdateExistingScores { get; set; }

        public ScoreSettingsRequestDataV1(ScoreSettingsDataV1 scoreSettingsData)
        {
            this.ParticipantEarnPoints = scoreSettingsData.ParticipantEarnPoints;
            this.ParticipantDropSelection = scoreSettingsData.ParticipantDropSelection;
            this.PointsCorrectResponse = scoreSettingsData.PointsCorrectResponse;
            this.PointsResponding = scoreSettingsData.PointsResponding;
        }
    }
}
