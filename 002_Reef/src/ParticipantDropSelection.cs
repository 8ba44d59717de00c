namespace Reef
{
    /// <summary>
    /// How many questions a participant may miss and still earn the participation points,
    /// with the values ScoreSettingsDataV1.ParticipantDropSelection carries.
    /// </summary>
    public enum ParticipantDropSelection
    {
        NoDrops = ScoreSettingsDataV1.PARTICIPATION_DROPDOWN_100_PERCENT,
        Drop1 = ScoreSettingsDataV1.PARTICIPATION_DROPDOWN_ALL_BUT_ONE,
        Drop2 = ScoreSettingsDataV1.PARTICIPATION_DROPDOWN_75_PERCENT,
        Drop3 = ScoreSettingsDataV1.PARTICIPATION_DROPDOWN_50_PERCENT,
        AsManyAsNeeded = ScoreSettingsDataV1.PARTICIPATION_DROPDOWN_AT_LEAST_ONE
    }
}
