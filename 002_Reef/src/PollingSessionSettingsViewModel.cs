/*
 * Keeps a session's scoring settings editable as text while mirroring them into a
 * ScoreSettingsDataV1 object, and checks them before a save. Each score has two faces: a raw
 * string bound to a text box and a float stored in ScoreSettingsData, and the string setters push
 * any parseable value into the float setters, which round it. Edits clear earlier submit errors.
 * Save runs IsValidSettings and only then raises SaveSettingsEvent, and OnSubmitErrorChanged keeps
 * SaveIsEnabled in step with the current error message.
 */
using Reef.Utilities;
using ReefUI.Utilities;
using System;
using System.ComponentModel;

namespace Reef
{
    class PollingSessionSettingsViewModel : ObservableValidationObject, IDataErrorInfo
    {
        /// <summary>
        /// Upper limit for the participant points and for the per-question total; the error
        /// messages round it to "less than 1000".
        /// </summary>
        private const float MAX_SCORE = 999.99f;
        private ScoreSettingsDataV1 scoreSettingsData;
        /// <summary>
        /// Raw text as typed, kept even when it does not parse, so the box shows what the user
        /// entered and IsValidSettings can reject it later.
        /// </summary>
        private string participantEarnPointsString;
        private string pointsCorrectResponseString;
        private string pointsRespondingString;

        public Guid SessionId { get; set; }

        public bool AtLeastOneQuestionGraded { get; set; }

        public ScoreSettingsDataV1 ScoreSettingsData
        {
            get { return scoreSettingsData; }
            // Expects a non-null value, because the three string copies are read straight from it.
            set
            {
                if (scoreSettingsData != value)
                {
                    scoreSettingsData = value;

                    // Assigning the strings runs their setters, which parse the text back and also
                    // clear any submit errors left on those fields.
                    ParticipantEarnPointsString = scoreSettingsData.ParticipantEarnPoints.ToString();
                    PointsCorrectResponseString = scoreSettingsData.PointsCorrectResponse.ToString();
                    PointsRespondingString = scoreSettingsData.PointsResponding.ToString();

                    // The float, index and total properties all read through ScoreSettingsData, so
                    // each one is announced when the object is replaced.
                    OnPropertyChanged(() => ScoreSettingsData);
                    OnPropertyChanged(() => ParticipantEarnPoints);
                    OnPropertyChanged(() => ParticipationPointsSelectedIndex);
                    OnPropertyChanged(() => PointsCorrectResponse);
                    OnPropertyChanged(() => PointsResponding);
                    OnPropertyChanged(() => TotalPossiblePoints);
                }
            }
        }

        public string ParticipantEarnPointsString
        {
            get { return participantEarnPointsString; }
            set
            {
                if (participantEarnPointsString != value)
                {
                    participantEarnPointsString = value;

                    float points;
                    // Text that does not parse leaves the float at its last valid value; only the
                    // string changes.
                    if (float.TryParse(value, out points))
                    {
                        ParticipantEarnPoints = points;
                    }

                    OnPropertyChanged(() => ParticipantEarnPointsString);
                    // Clearing the error on each edit lets SaveIsEnabled turn true again once the
                    // base class reports the change.
                    RemoveSubmitError(() => ParticipantEarnPointsString);
                }
            }
        }

        public float ParticipantEarnPoints
        {
            get { return ScoreSettingsData == null ? 0 : ScoreSettingsData.ParticipantEarnPoints; }
            set
            {
                if (ScoreSettingsData != null && ScoreSettingsData.ParticipantEarnPoints != value)
                {
                    ScoreSettingsData.ParticipantEarnPoints = value;
                    // Rounds to two decimals, away from zero at a midpoint, so 12.347 is stored as
                    // 12.35 while the text box still shows 12.347.
                    ScoreSettingsData.ParticipantEarnPoints = (float)Math.Round(ScoreSettingsData.ParticipantEarnPoints, 2, MidpointRounding.AwayFromZero);
                    OnPropertyChanged(() => ParticipantEarnPoints);
                }
            }
        }

        public int ParticipationPointsSelectedIndex
        {
            get
            {
                if (ScoreSettingsData != null)
                {
                    // The stored int is cast to ParticipantDropSelection and mapped to a list
                    // position from 0 to 4; null data or a value outside the five cases yields 0.
                    switch ((ParticipantDropSelection)ScoreSettingsData.ParticipantDropSelection)
                    {
                        case ParticipantDropSelection.NoDrops:
                            return 0;
                        case ParticipantDropSelection.AsManyAsNeeded:
                            return 1;
                        case ParticipantDropSelection.Drop1:
                            return 2;
                        case ParticipantDropSelection.Drop2:
                            return 3;
                        case ParticipantDropSelection.Drop3:
                            return 4;
                    }
                }

                return 0;
            }
            set
            {
                if (ScoreSettingsData != null)
                {
                    ParticipantDropSelection selection = ParticipantDropSelection.NoDrops;
                    // Any index other than 0 to 4 falls back to NoDrops.
                    switch (value)
                    {
                        case 0:
                            selection = ParticipantDropSelection.NoDrops;
                            break;
                        case 1:
                            selection = ParticipantDropSelection.AsManyAsNeeded;
                            break;
                        case 2:
                            selection = ParticipantDropSelection.Drop1;
                            break;
                        case 3:
                            selection = ParticipantDropSelection.Drop2;
                            break;
                        case 4:
                            selection = ParticipantDropSelection.Drop3;
                            break;
                    }

                    // The value is written and announced only when the selection actually changes.
                    if (ScoreSettingsData.ParticipantDropSelection != (int)selection)
                    {
                        ScoreSettingsData.ParticipantDropSelection = (int)selection;
                        OnPropertyChanged(() => ParticipationPointsSelectedIndex);
                    }
                }
            }
        }

        public string PointsCorrectResponseString
        {
            get { return pointsCorrectResponseString; }
            set
            {
                if (pointsCorrectResponseString != value)
                {
                    pointsCorrectResponseString = value;

                    float points;
                    if (float.TryParse(value, out points))
                    {
                        PointsCorrectResponse = points;
                    }

                    OnPropertyChanged(() => PointsCorrectResponseString);
                    // The total-points error can sit on either this field or the responding field,
                    // so both are cleared when either one changes.
                    RemoveSubmitError(() => PointsRespondingString);
                    RemoveSubmitError(() => PointsCorrectResponseString);
                }
            }
        }

        public float PointsCorrectResponse
        {
            get { return ScoreSettingsData == null ? 0 : ScoreSettingsData.PointsCorrectResponse; }
            set
            {
                if (ScoreSettingsData != null && ScoreSettingsData.PointsCorrectResponse != value)
                {
                    ScoreSettingsData.PointsCorrectResponse = value;
                    ScoreSettingsData.PointsCorrectResponse = (float)Math.Round(ScoreSettingsData.PointsCorrectResponse, 2, MidpointRounding.AwayFromZero);
                    OnPropertyChanged(() => PointsCorrectResponse);
                    // The total is derived from this value, so it is announced too.
                    OnPropertyChanged(() => TotalPossiblePoints);
                }
            }
        }

        public string PointsRespondingString
        {
            get { return pointsRespondingString; }
            set
            {
                if (pointsRespondingString != value)
                {
                    pointsRespondingString = value;

                    float points;
                    if (float.TryParse(value, out points))
                    {
                        PointsResponding = points;
                    }

                    OnPropertyChanged(() => PointsRespondingString);
                    RemoveSubmitError(() => PointsRespondingString);
                    RemoveSubmitError(() => PointsCorrectResponseString);
                }
            }
        }

        public float PointsResponding
        {
            get { return ScoreSettingsData == null ? 0 : ScoreSettingsData.PointsResponding; }
            set
            {
                if (ScoreSettingsData != null && ScoreSettingsData.PointsResponding != value)
                {
                    ScoreSettingsData.PointsResponding = value;
                    ScoreSettingsData.PointsResponding = (float)Math.Round(ScoreSettingsData.PointsResponding, 2, MidpointRounding.AwayFromZero);
                    OnPropertyChanged(() => PointsResponding);
                    OnPropertyChanged(() => TotalPossiblePoints);
                    RemoveSubmitError(() => PointsRespondingString);
                }
            }
        }

        /// <summary>
        /// Computed on each read, for example 600 + 500 = 1100, which fails the limit in
        /// IsValidSettings.
        /// </summary>
        public float TotalPossiblePoints { get { return PointsCorrectResponse + PointsResponding; } }

        /// <summary>
        /// Save stays enabled only while the base class holds no current error message.
        /// </summary>
        public bool SaveIsEnabled { get { return string.IsNullOrEmpty(CurrentErrorMessage); } }

        public event Action SaveSettingsEvent;

        public PollingSessionSettingsViewModel()
        {
            ScoreSettingsData = new ScoreSettingsDataV1();

            SaveCommand = new RelayCommand(Save);
        }

        public RelayCommand SaveCommand { get; private set; }

        public void Save(object ignore)
        {
            // Validation failures set a submit error on the offending field and skip raising the
            // event.
            if (!IsValidSettings())
                return;

            // Invoke save event
            InvokeEvent(SaveSettingsEvent);
        }

        /// <summary>
        /// Called by the base class when a submit error is set or removed, so the bound Save state
        /// refreshes.
        /// </summary>
        public override void OnSubmitErrorChanged()
        {
            OnPropertyChanged(() => SaveIsEnabled);
        }

        public bool IsValidSettings()
        {
            // Checks run in order and stop at the first failure, so at most one error is set per
            // call. The raw strings are parsed first because the float properties would still hold
            // the last valid number.
            float points;
            if (!float.TryParse(ParticipantEarnPointsString, out points))
            {
                SetSubmitError(() => ParticipantEarnPointsString, "The point values you entered are invalid and cannot be applied. Please check them and try again.");
                return false;
            }
            if (!float.TryParse(PointsCorrectResponseString, out points))
            {
                SetSubmitError(() => PointsCorrectResponseString, "The point values you entered are invalid and cannot be applied. Please check them and try again.");
                return false;
            }
            if (!float.TryParse(PointsRespondingString, out points))
            {
                SetSubmitError(() => PointsRespondingString, "The point values you entered are invalid and cannot be applied. Please check them and try again.");
                return false;
            }


            // The limits are checked against the rounded floats, so the range checks only run
            // after all three strings have parsed.
            if (ParticipantEarnPoints > MAX_SCORE)
            {
                SetSubmitError(() => ParticipantEarnPointsString, "Participant earned points must be less than 1000.");
                return false;
            }

            if (TotalPossiblePoints > MAX_SCORE)
            {
                // The error goes on the larger part of the total: 700 and 400 marks the
                // correct-response field. A tie marks the responding field.
                if (PointsCorrectResponse > PointsResponding)
                {
                    SetSubmitError(() => PointsCorrectResponseString, "Total possible points per question must be less than 1000.");
                }
                else
                {
                    SetSubmitError(() => PointsRespondingString, "Total possible points per question must be less than 1000.");
                }

                return false;
            }

            return true;
        }
    }
}
