/*
 * Checks that the settings view model's ParticipationPointsSelectedIndex maps both ways between
 * combo box positions and the server's ParticipantDropSelection values. SettingsModel builds the
 * model without a constructor and hands it a ScoreSettingsDataV1. The test reads the index from
 * stored values and writes each index to see which value is stored.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Reef;
using Xunit;

namespace ReefTests
{
    public class PollingScoreSettingsTests
    {
        // The settings window's participation choices in the order its combo box lists them.
        private static readonly int[] DropSelectionByIndex =
        {
            ScoreSettingsDataV1.PARTICIPATION_DROPDOWN_100_PERCENT,
            ScoreSettingsDataV1.PARTICIPATION_DROPDOWN_AT_LEAST_ONE,
            ScoreSettingsDataV1.PARTICIPATION_DROPDOWN_ALL_BUT_ONE,
            ScoreSettingsDataV1.PARTICIPATION_DROPDOWN_75_PERCENT,
            ScoreSettingsDataV1.PARTICIPATION_DROPDOWN_50_PERCENT,
        };

        /// <summary>
        /// The view model's constructor needs the WPF dispatcher, so it is skipped; the index rule
        /// reads and writes only the score settings.
        /// </summary>
        private static object SettingsModel(ScoreSettingsDataV1 data, out PropertyInfo selectedIndex)
        {
            // The view model is found by name through the assembly that defines
            // ParticipantDropSelection.
            Type type = typeof(ParticipantDropSelection).Assembly.GetType("Reef.PollingSessionSettingsViewModel", true);
            object model = RuntimeHelpers.GetUninitializedObject(type);
            // The index property reads and writes through this field, so the test's own reference
            // to the data sees the write.
            type.GetField("scoreSettingsData", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(model, data);
            selectedIndex = type.GetProperty("ParticipationPointsSelectedIndex");
            return model;
        }

        [Fact]
        public void ParticipationChoiceMapsToTheServersDropSelection()
        {
            for (int index = 0; index < DropSelectionByIndex.Length; index++)
            {
                var stored = new ScoreSettingsDataV1 { ParticipantDropSelection = DropSelectionByIndex[index] };
                object model = SettingsModel(stored, out PropertyInfo selectedIndex);
                Assert.Equal(index, selectedIndex.GetValue(model));

                // A separate data object starts at -1 and is checked after the index is set, so
                // the assert sees only what the setter wrote.
                var chosen = new ScoreSettingsDataV1 { ParticipantDropSelection = -1 };
                model = SettingsModel(chosen, out selectedIndex);
                selectedIndex.SetValue(model, index);
                Assert.Equal(DropSelectionByIndex[index], chosen.ParticipantDropSelection);
            }
        }
    }
}
