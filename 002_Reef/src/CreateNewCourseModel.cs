/*
 * Holds the state behind a course create and edit form as bindable properties. Most field setters
 * raise change notifications and then call UpdateCurrentCourseState, which writes the form's
 * values into CurrentCourseState; ChangesMadeToCourse compares that object's JSON with
 * PrevCourseState to decide whether Apply is enabled. Assigning CourseToUpdate loads an existing
 * CourseV7 into the properties through their own setters. Paired properties set each other and
 * stop at their equality checks: text with number, string code with radio flags, and seconds with
 * mm:ss text. CreateCourse validates the form, refreshes the institution search, requires the
 * typed institution to be a returned name, sends the course through the credentialed REST API and
 * then resets both states; a debounce timer runs the institution search as the user types.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ReefUI.Utilities;

using Reef;
using System.Linq;
using ReefClientAPI.Services.Implementations;
using ReefClientAPI.Services;
using Reef.Services;
using Newtonsoft.Json;
using ReefUI;
using Reef.Utilities;
using Reef.Gateway;
using System.Windows.Automation.Peers;

namespace Reef {
    /// <summary>
    /// SetSubmitError, RemoveSubmitError, CurrentErrorMessage, Invoke, InvokeEvent and
    /// SpinnerIsActive come from the base class; validation failures reach the view through the
    /// ValidationErrorEvent events below as well as through the submit-error mechanism.
    /// </summary>
    public class CreateNewCourseModel : ObservableValidationObject, IDataErrorInfo {

        /// <summary>
        /// The picker limits start fully open and are narrowed by SetDateBounds, which the
        /// constructor calls and which every StartDate or EndDate write runs again.
        /// </summary>
        private DateTime startDateMax = DateTime.MaxValue;
        private DateTime endDateMin = DateTime.MinValue;
        private DateTime endDateMax = DateTime.MaxValue;

        private bool debugApplyToAllSession;
        private bool isCurrentQuestionActive;
        private bool isSessionActive;
        private int sidebarSelectedIndex;
        private bool courseDetailsIsVisible;
        private bool lMSSyncIsVisible;
        private bool clickersIsVisible;
        private bool reefPollingIsVisible;
        private bool reefQuizzingIsVisible;
        private string institution;
        private string courseName;
        private string courseId;
        private string term;
        private DateTime startDate;
        private string startDateText;
        private DateTime endDate;
        private string endDateText;
        private DateTime mondayTime;
        private DateTime tuesdayTime;
        private DateTime wednesdayTime;
        private DateTime thursdayTime;
        private DateTime fridayTime;
        private DateTime saturdayTime;
        private DateTime sundayTime;
        private bool mondayIsChecked;
        private bool tuesdayIsChecked;
        private bool wednesdayIsChecked;
        private bool thursdayIsChecked;
        private bool fridayIsChecked;
        private bool saturdayIsChecked;
        private bool sundayIsChecked;
        /// <summary>
        /// courseToUpdate is the course being edited and is null while creating; prevCourseState is
        /// the baseline last loaded or applied, and currentCourseState is rewritten after each
        /// edit.
        /// </summary>
        private CourseV7 courseToUpdate;
        private CourseV7 prevCourseState;
        private CourseV7 currentCourseState;
        /// <summary>
        /// Each of these string fields holds raw text-box text; its float partner changes only when
        /// the text parses, so the two can disagree while the user is typing.
        /// </summary>
        private string participantEarnPointsString;
        private string pointsCorrectResponseString;
        private string pointsRespondingString;
        private float pointsResponding;
        private string lMSLink;
        private bool copyLMSLinkMessageIsVisible;
        /// <summary>
        /// Backs NotifyStudentsWithInvalidToken and is copied into
        /// MnvGatewayData.NotifyStudentsWithInvalidGRT whenever the course object is built.
        /// </summary>
        public bool notifyStudentsWithInvalidToken;
        private bool doScreenCapture;
        /// <summary>
        /// screenshotVisibility and resultsViewable hold string codes; the numbered Setting flags
        /// are radio-button views of those codes, kept in step by the setters below.
        /// </summary>
        private string screenshotVisibility;
        private bool screenshotVisibilitySetting1;
        private bool screenshotVisibilitySetting2;
        private bool screenshotVisibilitySetting3;
        private string resultsViewable;
        private bool resultsVisibilitySetting1;
        private bool resultsVisibilitySetting2;
        /// <summary>
        /// The display mode starts as the number mode and both frequency codes start at "A", so
        /// FrequencyA1Checked and FrequencyA2Checked read true until a course is loaded.
        /// </summary>
        private int baseDisplayMode = CourseSettingsV4.DISPLAY_MODE_NUMBER;
        private string baseFrequencyCode1 = "A";
        private string baseFrequencyCode2 = "A";
        private bool baseStationPluggedIn;
        private string baseStationFirmwareVersion;
        /// <summary>
        /// Read and written only through the Interlocked-based properties LastAutoCompleteSearch
        /// and LastInstitutionRequest, so a 64-bit value is never read half-written across threads.
        /// </summary>
        private long lastAutoCompleteSearch;
        private long lastInstitutionRequest;
        private string pointsPerQuestionString;
        private float pointsPerQuestion;
        private string pollingTimerType;
        /// <summary>
        /// The seconds count, the DateTime value and the mm:ss text are three views of one
        /// countdown; each setter below updates the other two.
        /// </summary>
        private int timerCountdownValueSeconds;
        private bool timerCountupSettingSelected;
        private bool timerCountdownSettingSelected;
        private DateTime timerCountdownValue;
        private string timerCountdownValueString;

        #region reef settings

        // quizzes
        private float participantEarnPoints = 1.0f;
        /// <summary>
        /// Stored as an index from 0 to 4; ParticipantDropSelection turns any other number into 0.
        /// </summary>
        private int participantDropSelection = ScoreSettingsDataV1.PARTICIPATION_DROPDOWN_75_PERCENT;
        private float pointsCorrectResponse = 1.0f;

        /// <summary>
        /// A true write puts the code straight into the screenshotVisibility field and skips the
        /// ScreenshotVisibility setter, so that setter's clearing of the debug flags and its
        /// radio-flag update do not run. A false write leaves the code unchanged. Either write
        /// clears the Never flag, so at most one debug flag is on at a time.
        /// </summary>
        public bool DebugShowScreenshotOnSessionEnd { 
            get { return debugShowScreenshotOnSessionEnd; }
            set {
                if (debugShowScreenshotOnSessionEnd == value)
                {
                    return;
                }

                debugShowScreenshotOnSessionEnd = value;
                debugShowScreenshotNever = false;
                if (debugShowScreenshotOnSessionEnd)
                {
                    screenshotVisibility = "SHOW_ON_SESSION_END";
                }
                this.OnPropertyChanged(() => this.ScreenshotVisibility);
                this.OnPropertyChanged(() => this.DebugShowScreenshotOnSessionEnd);
                this.OnPropertyChanged(() => this.DebugShowScreenshotNever);

                UpdateCurrentCourseState();
            }
        }

        /// <summary>
        /// Mirror of DebugShowScreenshotOnSessionEnd: a true write stores "SHOW_NEVER" in the field
        /// directly, and any change clears the session-end flag.
        /// </summary>
        public bool DebugShowScreenshotNever
        {
            get { return debugShowScreenshotNever; }
            set
            {
                if (debugShowScreenshotNever == value)
                {
                    return;
                }

                debugShowScreenshotNever = value;
                debugShowScreenshotOnSessionEnd = false;
                if (debugShowScreenshotNever)
                {
                    screenshotVisibility = "SHOW_NEVER";
                }
                this.OnPropertyChanged(() => this.ScreenshotVisibility);
                this.OnPropertyChanged(() => this.DebugShowScreenshotOnSessionEnd);
                this.OnPropertyChanged(() => this.DebugShowScreenshotNever);

                UpdateCurrentCourseState();
            }
        }

        /// <summary>
        /// Only renotifies the screenshot properties and rebuilds the state; the flag is not copied
        /// into the course object but is passed to the CreateCourse request.
        /// </summary>
        public bool DebugApplyToAllSession { 
            get { return debugApplyToAllSession; }
            set {
                if (debugApplyToAllSession != value)
                {
                    debugApplyToAllSession = value;

                    this.OnPropertyChanged(() => this.ScreenshotVisibility);
                    this.OnPropertyChanged(() => this.DebugShowScreenshotOnSessionEnd);
                    this.OnPropertyChanged(() => this.DebugShowScreenshotNever);

                    UpdateCurrentCourseState();
                }
            }
        }
        /// <summary>
        /// There is no equality check, so every write notifies IsCountdownTimerSettingsEnabled,
        /// which is this flag negated; no change is raised for this property itself.
        /// </summary>
        public bool IsCurrentQuestionActive {
            get { return isCurrentQuestionActive; }
            set
            {
                isCurrentQuestionActive = value;
                this.OnPropertyChanged(() => this.IsCountdownTimerSettingsEnabled);
            }
        }
        #endregion reef settings

        #region initialize

        /// <summary>
        /// Maps institution display names to ids from the last search. Each search replaces the
        /// whole dictionary, and a failed or empty search sets it to null, so readers must check
        /// for null.
        /// </summary>
        public Dictionary<string, Guid> AutoCompleteList { get; private set; }

        private bool debugShowScreenshotOnSessionEnd;

        private bool debugShowScreenshotNever;

        /// <summary>
        /// Parsed again on each read with the current culture, giving today's date at 8 o'clock;
        /// only the Hour and Minute of it are used when meeting times are built.
        /// </summary>
        public static DateTime DEFAULT_MEETING_TIME { get { return DateTime.Parse("8:00 AM"); } }

        /// <summary>
        /// Each property write below runs MakeCourseObject through UpdateCurrentCourseState, so
        /// anything MakeCourseObject reads must exist before the first write.
        /// </summary>
        public CreateNewCourseModel() : base() {
            InitializeCommands();
            
            // Must come before the day times because MakeCourseObject reads AutoCompleteList;
            // while it is empty, the Count check there skips the Institution lookup.
            this.AutoCompleteList = new Dictionary<string, Guid>();
            
            // No day is checked yet, so this first write copies 8:00 to the other six days through
            // UpdateAllDefaultTimes, and the six writes after it find the same value and stop at
            // the equality check.
            MondayTime = DEFAULT_MEETING_TIME;
            TuesdayTime = DEFAULT_MEETING_TIME;
            WednesdayTime = DEFAULT_MEETING_TIME;
            ThursdayTime = DEFAULT_MEETING_TIME;
            FridayTime = DEFAULT_MEETING_TIME;
            SaturdayTime = DEFAULT_MEETING_TIME;
            SundayTime = DEFAULT_MEETING_TIME;

            // The text is then built from the number, 1.0f giving "1", so the text and the value
            // start out in agreement.
            PointsPerQuestion = DEFAULT_POINTS_PER_QUESTION;
            PointsPerQuestionString = PointsPerQuestion + "";

            NotifyStudentsWithInvalidToken = true;
            // Two separate objects are built because MakeCourseObject later mutates
            // CurrentCourseState in place, and those edits must not reach PrevCourseState.
            CourseV7 course = MakeCourseObject();
            PrevCourseState = MakeCourseObject();
            CurrentCourseState = course;

            // The dates are written to the fields directly, so no notification or state rebuild
            // runs; the default span is 180 days from today, and SetDateBounds then derives the
            // picker limits from it.
            this.startDate = DateTime.Today;
            this.endDate = startDate.AddDays(180);
            this.startDateText = this.startDate.ToShortDateString();
            this.endDateText = this.endDate.ToShortDateString();
            this.SetDateBounds();

            // Asks the gateway once; later connects and disconnects arrive through OnGatewayEvent.
            // A true answer also fetches the firmware version in the BaseStationPluggedIn setter.
            this.BaseStationPluggedIn = App.GatewayClient.RefreshedConnectedState();

            CourseDetailsIsVisible = true;

			this.LMSLink = "";

            // These setters also check the matching radio flags, ScreenshotVisibilitySetting1 and
            // ResultsVisibilitySetting1.
            this.ScreenshotVisibility = "SHOW_ON_QUESTION_START";
            this.ResultsViewable = "SHOW_ON_QUESTION_END";

			// The seconds are set first; choosing count-up then sets PollingTimerType to "UP",
			// which resets the seconds to the same 30-second default.
			this.TimerCountdownValueSeconds = DEFAULT_TIMER_COUNTDOWN_VALUE_SECONDS;
            this.TimerCountupSettingSelected = true;
        }

        /// <summary>
        /// IsSessionActive is set before CourseToUpdate, so the enabled flags are already right
        /// when the loaded values arrive; the CourseToUpdate setter copies every course field into
        /// the properties.
        /// </summary>
        public CreateNewCourseModel(CourseV7 course, bool isSessionActive) : this() {
            this.IsSessionActive = isSessionActive;
            this.CourseToUpdate = course;
        }

        #endregion initialize

        #region binded properties
        /// <summary>
        /// There is no equality check, so every write renotifies the three enabled flags derived
        /// from it.
        /// </summary>
        public bool IsSessionActive {
            get { return isSessionActive; }
            set {
                this.isSessionActive = value;
                this.OnPropertyChanged(() => this.IsSessionActive);
                this.OnPropertyChanged(() => this.BaseFrequencySettingsEnabled);
                this.OnPropertyChanged(() => this.ScoringSettingsEnabled);
                this.OnPropertyChanged(() => this.PollingSettingsEnabled);
            }
        }
        /// <summary>
        /// The panel visibility setters below reset this to -1 each time a panel is shown or
        /// hidden.
        /// </summary>
        public int SidebarSelectedIndex
        {
            get { return sidebarSelectedIndex; }
            set
            {
                if (sidebarSelectedIndex != value)
                {
                    sidebarSelectedIndex = value;
                    OnPropertyChanged(() => SidebarSelectedIndex);
                }
            }
        }
        /// <summary>
        /// A changed value first clears the sidebar selection, then stores the flag and notifies
        /// inside the base class's Invoke. The four panel properties after this one follow the same
        /// steps.
        /// </summary>
        public bool CourseDetailsIsVisible
        {
            get { return courseDetailsIsVisible; }
            set
            {
                if (this.courseDetailsIsVisible != value)
                {
                    SidebarSelectedIndex = -1;
                    Invoke(new Action(() =>
                    {
                        this.courseDetailsIsVisible = value;
                        this.OnPropertyChanged(() => this.CourseDetailsIsVisible);
                    }), new object[0]);
                }
            }
        }
        public bool LMSSyncIsVisible
        {
            get { return lMSSyncIsVisible; }
            set
            {
                if (this.lMSSyncIsVisible != value)
                {
                    SidebarSelectedIndex = -1;
                    Invoke(new Action(() =>
                    {
                        this.lMSSyncIsVisible = value;
                        this.OnPropertyChanged(() => this.LMSSyncIsVisible);
                    }), new object[0]);
                }
            }
        }
        public bool ClickersIsVisible
        {
            get { return clickersIsVisible; }
            set
            {
                if (this.clickersIsVisible != value)
                {
                    SidebarSelectedIndex = -1;
                    Invoke(new Action(() =>
                    {
                        this.clickersIsVisible = value;
                        this.OnPropertyChanged(() => this.ClickersIsVisible);
                    }), new object[0]);
                }
            }
        }
        public bool ReefPollingIsVisible
        {
            get { return reefPollingIsVisible; }
            set
            {
                if (this.reefPollingIsVisible != value)
                {
                    SidebarSelectedIndex = -1;
                    Invoke(new Action(() =>
                    {
                        this.reefPollingIsVisible = value;
                        this.OnPropertyChanged(() => this.ReefPollingIsVisible);
                    }), new object[0]);
                }
            }
        }
        public bool ReefQuizzingIsVisible
        {
            get { return reefQuizzingIsVisible; }
            set
            {
                if (this.reefQuizzingIsVisible != value)
                {
                    SidebarSelectedIndex = -1;
                    Invoke(new Action(() =>
                    {
                        this.reefQuizzingIsVisible = value;
                        this.OnPropertyChanged(() => this.ReefQuizzingIsVisible);
                    }), new object[0]);
                }
            }
        }

        /// <summary>
        /// Also notifies CreateCourseIsEnabled, which needs a non-empty institution and course
        /// name; CourseName does the same.
        /// </summary>
        public string Institution {
            get { return institution; }
            set {
                if (institution != value) {
                    institution = value;
                    this.OnPropertyChanged(() => this.Institution);
                    this.OnPropertyChanged(() => this.CreateCourseIsEnabled);
                    UpdateCurrentCourseState();
                }
            }
        }

        public string CourseName {
            get { return courseName; }
            set {
                if (courseName != value) {
                    courseName = value;
                    this.OnPropertyChanged(() => this.CourseName);
                    this.OnPropertyChanged(() => this.CreateCourseIsEnabled);
                    UpdateCurrentCourseState();
                }
            }
        }

        public string CourseId {
            get { return courseId; }
            set {
                if (courseId != value) {
                    courseId = value;
                    this.OnPropertyChanged(() => this.CourseId);
                    UpdateCurrentCourseState();
                }
            }
        }

        public string Term {
            get { return term; }
            set {
                if (term != value) {
                    term = value;
                    this.OnPropertyChanged(() => this.Term);
                    UpdateCurrentCourseState();
                }
            }
        }

        /// <summary>
        /// There is no equality check, so every write recomputes the date limits and rebuilds the
        /// state even for the same date. StartDateText is separate and is not changed here.
        /// </summary>
        public DateTime StartDate {
            get { return startDate; }
            set {
                this.startDate = value;
                SetDateBounds();
                this.OnPropertyChanged(() => this.StartDate);
                UpdateCurrentCourseState();
            }
        }

        /// <summary>
        /// ValidateCreateCourseData parses this text rather than StartDate; the setter neither
        /// parses it nor rebuilds the course state.
        /// </summary>
        public string StartDateText
        {
            get { return startDateText; }
            set
            {
                if (startDateText != value) {
                    startDateText = value;
                    this.OnPropertyChanged(() => this.StartDateText);
                }
            }
        }

        public DateTime EndDate {
            get { return this.endDate; }
            set {
                this.endDate = value;
                SetDateBounds();
                this.OnPropertyChanged(() => this.EndDate);
                UpdateCurrentCourseState();
            }
        }

        public string EndDateText
        {
            get { return endDateText; }
            set
            {
                if (endDateText != value)
                {
                    endDateText = value;
                    this.OnPropertyChanged(() => this.EndDateText);
                }
            }
        }

        /// <summary>
        /// Written by SetDateBounds; ValidateCreateCourseData also checks the parsed end date
        /// against EndDateMax.
        /// </summary>
        public DateTime StartDateMax
        {
            get { return startDateMax; }
            set
            {
                if (startDateMax != value)
                {
                    startDateMax = value;
                    this.OnPropertyChanged(() => this.StartDateMax);
                }
            }
        }

        public DateTime EndDateMin
        {
            get { return endDateMin; }
            set
            {
                if (endDateMin != value)
                {
                    endDateMin = value;
                    this.OnPropertyChanged(() => this.EndDateMin);
                }
            }
        }

        public DateTime EndDateMax
        {
            get { return endDateMax; }
            set
            {
                if (endDateMax != value)
                {
                    endDateMax = value;
                    this.OnPropertyChanged(() => this.EndDateMax);
                }
            }
        }

        /// <summary>
        /// A changed time is copied to every unchecked day by UpdateAllDefaultTimes before the
        /// state is rebuilt, so a day ticked later starts from the last time entered. For example,
        /// with only Monday checked, setting Monday to 10:00 also sets Tuesday to Sunday to 10:00,
        /// while a checked Wednesday keeps its own time. The six setters after this one work the
        /// same way.
        /// </summary>
        public DateTime MondayTime {
            get { return mondayTime; }
            set {
                if (mondayTime != value) {
                    mondayTime = value;
                    UpdateAllDefaultTimes(value);
                    UpdateCurrentCourseState();
                    this.OnPropertyChanged(() => this.MondayTime);
                }
            }
        }

        public DateTime TuesdayTime {
            get { return tuesdayTime; }
            set {
                if (tuesdayTime != value) {
                    tuesdayTime = value;
                    UpdateAllDefaultTimes(value);
                    UpdateCurrentCourseState();
                    this.OnPropertyChanged(() => this.TuesdayTime);
                }
            }
        }

        public DateTime WednesdayTime {
            get { return wednesdayTime; }
            set {
                if (wednesdayTime != value) {
                    wednesdayTime = value;
                    UpdateAllDefaultTimes(value);
                    UpdateCurrentCourseState();
                    this.OnPropertyChanged(() => this.WednesdayTime);
                }
            }
        }

        public DateTime ThursdayTime {
            get { return thursdayTime; }
            set {
                if (thursdayTime != value) {
                    thursdayTime = value;
                    UpdateAllDefaultTimes(value);
                    UpdateCurrentCourseState();
                    this.OnPropertyChanged(() => this.ThursdayTime);
                }
            }
        }

        public DateTime FridayTime {
            get { return fridayTime; }
            set {
                if (fridayTime != value) {
                    fridayTime = value;
                    UpdateAllDefaultTimes(value);
                    UpdateCurrentCourseState();
                    this.OnPropertyChanged(() => this.FridayTime);
                }
            }
        }

        public DateTime SaturdayTime {
            get { return saturdayTime; }
            set {
                if (saturdayTime != value) {
                    saturdayTime = value;
                    UpdateAllDefaultTimes(value);
                    UpdateCurrentCourseState();
                    this.OnPropertyChanged(() => this.SaturdayTime);
                }
            }
        }

        public DateTime SundayTime {
            get { return sundayTime; }
            set {
                if (sundayTime != value) {
                    sundayTime = value;
                    UpdateAllDefaultTimes(value);
                    UpdateCurrentCourseState();
                    this.OnPropertyChanged(() => this.SundayTime);
                }
            }
        }

        /// <summary>
        /// Ticking or unticking only changes which days MakeCourseObject adds to MeetingTimes; the
        /// day's time is kept either way.
        /// </summary>
        public bool MondayIsChecked {
            get { return mondayIsChecked; }
            set {
                if (mondayIsChecked != value) {
                    mondayIsChecked = value;
                    this.OnPropertyChanged(() => this.MondayIsChecked);
                    UpdateCurrentCourseState();
                }
            }
        }

        public bool TuesdayIsChecked {
            get { return tuesdayIsChecked; }
            set {
                if (tuesdayIsChecked != value) {
                    tuesdayIsChecked = value;
                    this.OnPropertyChanged(() => this.TuesdayIsChecked);
                    UpdateCurrentCourseState();
                }
            }
        }

        public bool WednesdayIsChecked {
            get { return wednesdayIsChecked; }
            set {
                if (wednesdayIsChecked != value) {
                    wednesdayIsChecked = value;
                    this.OnPropertyChanged(() => this.WednesdayIsChecked);
                    UpdateCurrentCourseState();
                }
            }
        }

        public bool ThursdayIsChecked {
            get { return thursdayIsChecked; }
            set {
                if (thursdayIsChecked != value) {
                    thursdayIsChecked = value;
                    this.OnPropertyChanged(() => this.ThursdayIsChecked);
                    UpdateCurrentCourseState();
                }
            }
        }

        public bool FridayIsChecked {
            get { return fridayIsChecked; }
            set {
                if (fridayIsChecked != value) {
                    fridayIsChecked = value;
                    this.OnPropertyChanged(() => this.FridayIsChecked);
                    UpdateCurrentCourseState();
                }
            }
        }

        public bool SaturdayIsChecked {
            get { return saturdayIsChecked; }
            set {
                if (saturdayIsChecked != value) {
                    saturdayIsChecked = value;
                    this.OnPropertyChanged(() => this.SaturdayIsChecked);
                    UpdateCurrentCourseState();
                }
            }
        }

        public bool SundayIsChecked {
            get { return sundayIsChecked; }
            set {
                if (sundayIsChecked != value) {
                    sundayIsChecked = value;
                    this.OnPropertyChanged(() => this.SundayIsChecked);
                    UpdateCurrentCourseState();
                }
            }
        }

        /// <summary>
        /// Assigning a different course copies its fields into the properties through their
        /// setters, so each copy also rebuilds CurrentCourseState. The value must not be null,
        /// because the reads below use it without a check.
        /// </summary>
        public CourseV7 CourseToUpdate {
            get { return courseToUpdate; }
            set {
                if (courseToUpdate != value) {
                    courseToUpdate = value;

                    this.CourseName = courseToUpdate.CourseName;
                    this.Institution = courseToUpdate.InstitutionName;
                    this.CourseId = courseToUpdate.CourseId;
                    this.Term = courseToUpdate.Term;

                    this.StartDate = courseToUpdate.StartDate;
                    this.EndDate = courseToUpdate.EndDate;

                    // A day that has a meeting time is ticked and takes that time; a null result
                    // leaves the day as it was rather than unticking it.
                    DateTime? meetingTime;
                    meetingTime = courseToUpdate.MeetingTimeForDayOfWeek(DayOfWeek.Monday);
                    if (meetingTime != null) {
                        MondayIsChecked = true;
                        MondayTime = meetingTime.Value;
                    }

                    meetingTime = courseToUpdate.MeetingTimeForDayOfWeek(DayOfWeek.Tuesday);
                    if (meetingTime != null) {
                        TuesdayIsChecked = true;
                        TuesdayTime = meetingTime.Value;
                    }

                    meetingTime = courseToUpdate.MeetingTimeForDayOfWeek(DayOfWeek.Wednesday);
                    if (meetingTime != null) {
                        WednesdayIsChecked = true;
                        WednesdayTime = meetingTime.Value;
                    }

                    meetingTime = courseToUpdate.MeetingTimeForDayOfWeek(DayOfWeek.Thursday);
                    if (meetingTime != null) {
                        ThursdayIsChecked = true;
                        ThursdayTime = meetingTime.Value;
                    }

                    meetingTime = courseToUpdate.MeetingTimeForDayOfWeek(DayOfWeek.Friday);
                    if (meetingTime != null) {
                        FridayIsChecked = true;
                        FridayTime = meetingTime.Value;
                    }

                    meetingTime = courseToUpdate.MeetingTimeForDayOfWeek(DayOfWeek.Saturday);
                    if (meetingTime != null) {
                        SaturdayIsChecked = true;
                        SaturdayTime = meetingTime.Value;
                    }

                    meetingTime = courseToUpdate.MeetingTimeForDayOfWeek(DayOfWeek.Sunday);
                    if (meetingTime != null) {
                        SundayIsChecked = true;
                        SundayTime = meetingTime.Value;
                    }

                    this.DoScreenCapture = courseToUpdate.Settings.DoScreenCapture;
                    // Both debug flags are cleared before the stored visibility is applied, so the
                    // ScreenshotVisibility setter then checks the radio flag that matches the
                    // stored code.
                    this.DebugShowScreenshotNever = false;
                    this.DebugShowScreenshotOnSessionEnd = false;
                    this.ScreenshotVisibility = courseToUpdate.Settings.ScreenshotVisibility;
                    this.BaseDisplayMode = courseToUpdate.Settings.BaseDisplayMode;
                    this.BaseFrequencyCode1 = courseToUpdate.Settings.BaseFrequencyCode1;
                    this.BaseFrequencyCode2 = courseToUpdate.Settings.BaseFrequencyCode2;
                    this.ResultsViewable = courseToUpdate.Settings.ResultsViewable;
                    // A stored timer of 0 seconds falls back to the 30-second default. The type is
                    // applied after the seconds, and PollingTimerType only acts when the type
                    // differs from the current one.
                    this.TimerCountdownValueSeconds = (CourseToUpdate.Settings.PollingTimerSecs == 0 ? DEFAULT_TIMER_COUNTDOWN_VALUE_SECONDS : CourseToUpdate.Settings.PollingTimerSecs);
                    this.PollingTimerType = CourseToUpdate.Settings.PollingTimerType;

                    this.NotifyStudentsWithInvalidToken = courseToUpdate.MnvGatewayData.NotifyStudentsWithInvalidGRT;

                    // Each text is rebuilt from the stored number, so float formatting decides
                    // what appears, for example 2.5f becomes "2.5"; the string setters then parse
                    // the text back into their numeric properties.
                    this.PointsPerQuestion = courseToUpdate.QuizzingSettings.PointsPerQuestions;
                    this.PointsPerQuestionString = PointsPerQuestion + "";
                    this.ParticipantEarnPointsString = courseToUpdate.ScoringSettings.ParticipantEarnPoints + "";
                    this.ParticipantDropSelection = courseToUpdate.ScoringSettings.ParticipantDropSelection;

                    this.PointsCorrectResponseString = courseToUpdate.ScoringSettings.PointsCorrectResponse + "";
                    this.PointsRespondingString = courseToUpdate.ScoringSettings.PointsResponding + "";

                    this.OnPropertyChanged(() => this.CourseToUpdate);
                }
            }
        }

        /// <summary>
        /// Gate for the create button: institution and course name must be non-empty and the
        /// countdown text exactly five characters, the mm:ss length. For example "00:30" passes and
        /// "0:30" fails; whether the text parses is not checked here.
        /// </summary>
        public bool CreateCourseIsEnabled {
            get { 
                if (string.IsNullOrEmpty(Institution)) {
                    return false;
                }

                if (string.IsNullOrEmpty(CourseName)) {
                    return false;
                }

                if (this.TimerCountdownValueString.Length != 5)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Apply needs both a real difference from the baseline and a form that passes the create
        /// gate.
        /// </summary>
        public bool ApplyIsEnabled
        {
            get { return (ChangesMadeToCourse && CreateCourseIsEnabled); }
        }

        /// <summary>
        /// Compares the two states by their JSON text rather than by reference, because
        /// CurrentCourseState is the same object mutated in place. If either state is null, no
        /// changes are reported.
        /// </summary>
        public bool ChangesMadeToCourse
        {
            get {
                if (this.PrevCourseState != null && this.CurrentCourseState != null)
                {
                    string serializedPrevCourseState = JsonConvert.SerializeObject(this.PrevCourseState);
                    string serializedCurrentCourseState = JsonConvert.SerializeObject(this.CurrentCourseState);
                    return serializedPrevCourseState != serializedCurrentCourseState;
                }
                return false;
             }
        }
        /// <summary>
        /// Every assignment renotifies the two derived flags, so the change tracking depends on
        /// writes going through these setters rather than the fields.
        /// </summary>
        public CourseV7 PrevCourseState
        {
            get { return prevCourseState; }
            set {
                prevCourseState = value;
                this.OnPropertyChanged(() => this.PrevCourseState);
                this.OnPropertyChanged(() => this.ChangesMadeToCourse);
                this.OnPropertyChanged(() => this.ApplyIsEnabled);
            }
        }

        public CourseV7 CurrentCourseState
        {
            get { return currentCourseState; }
            set {
                currentCourseState = value;
                this.OnPropertyChanged(() => this.CurrentCourseState);
                this.OnPropertyChanged(() => this.ChangesMadeToCourse);
                this.OnPropertyChanged(() => this.ApplyIsEnabled);
            }
        }

        /// <summary>
        /// Text that does not parse is kept for display but leaves ParticipantEarnPoints at its
        /// last value; when editing, ValidateCreateCourseData later rejects such text. Any edit
        /// clears this field's submit error.
        /// </summary>
        public string ParticipantEarnPointsString {
            get { return participantEarnPointsString; }
            set {
                if (participantEarnPointsString != value)
                {
                    participantEarnPointsString = value;
                    float parsedValue;
                    if (float.TryParse(value, out parsedValue))
                    { 
                        ParticipantEarnPoints = parsedValue;
                    }
                    this.OnPropertyChanged(() => this.ParticipantEarnPointsString);
                    RemoveSubmitError(() => this.ParticipantEarnPointsString);
                }
            }
        }

        /// <summary>
        /// Stored rounded to two places with midpoints away from zero, for example 0.125 becomes
        /// 0.13 and 2.456 becomes 2.46. The change check compares the unrounded input, so writing
        /// 2.456 over a stored 2.46 still notifies and rebuilds the state.
        /// </summary>
        public float ParticipantEarnPoints {
            get { return participantEarnPoints; }
            set {
                if (participantEarnPoints != value) {
                    participantEarnPoints = value;
                    participantEarnPoints = (float) Math.Round(participantEarnPoints, 2, MidpointRounding.AwayFromZero);
                    this.OnPropertyChanged(() => this.ParticipantEarnPoints);
                    UpdateCurrentCourseState();
                }
            }
        }

        private const string PARTICIPANT_DROP_SELECTION_1_STRING = "100% of the questions";

        private const string PARTICIPANT_DROP_SELECTION_2_STRING = "all but one question";

        private const string PARTICIPANT_DROP_SELECTION_3_STRING = "at least 75% of the questions";

        private const string PARTICIPANT_DROP_SELECTION_4_STRING = "at least 50% of the questions";

        private const string PARTICIPANT_DROP_SELECTION_5_STRING = "at least one question";
      
        /// <summary>
        /// The getter and setter both pass 0 to 4 through unchanged and turn any other number into
        /// 0, so 7 or -1 becomes 0. A write only notifies and rebuilds when that result differs
        /// from the stored index.
        /// </summary>
        public int ParticipantDropSelection {
            get {
                switch (participantDropSelection)
                {
                    case 0:
                        return 0;
                    case 1:
                        return 1;
                    case 2:
                        return 2;
                    case 3:
                        return 3;
                    case 4:
                        return 4;
                }
                return 0;
            }
            set {
                int pvalue = 0;
                switch (value)
                {
                    case 0:
                        pvalue = 0;
                        break;
                    case 1:
                        pvalue = 1;
                        break;
                    case 2:
                        pvalue = 2;
                        break;
                    case 3:
                        pvalue = 3;
                        break;
                    case 4:
                        pvalue = 4;
                        break;
                }
                if (participantDropSelection != pvalue)
                {
                    participantDropSelection = pvalue;
                    this.OnPropertyChanged(() => this.ParticipantDropSelection);
                    UpdateCurrentCourseState();
                }
            }
        }

        /// <summary>
        /// InitializeCommands binds these to CreateCourse, ApplyChange and CopyClipboardLMSLink;
        /// the private setters keep them fixed after construction.
        /// </summary>
        public ReefUI.Utilities.RelayCommand OkCommand {
            get;
            private set;
        }
        public ReefUI.Utilities.RelayCommand ApplyChangeCommand
        {
            get;
            private set;
        }
        public ReefUI.Utilities.RelayCommand CopyClipboardLMSLinkCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Clears PointsRespondingString's error as well as its own, because the sum-over-1000
        /// check can put that error on either field.
        /// </summary>
        public string PointsCorrectResponseString {
            get { return pointsCorrectResponseString; }
            set {
                if (pointsCorrectResponseString != value)
                {
                    pointsCorrectResponseString = value;

                    float parsedValue;
                    if (float.TryParse(value, out parsedValue))
                    {
                        PointsCorrectResponse = parsedValue;
                    }
                    this.OnPropertyChanged(() => this.PointsCorrectResponseString);
                    RemoveSubmitError(() => this.PointsCorrectResponseString);
                    RemoveSubmitError(() => this.PointsRespondingString);
                }
            }
        }

        /// <summary>
        /// Rounded like ParticipantEarnPoints; also notifies TotalPossiblePoints, since that is the
        /// sum of this value and PointsResponding.
        /// </summary>
        public float PointsCorrectResponse {
            get { return pointsCorrectResponse; }
            set {
                if (pointsCorrectResponse != value) {
                    pointsCorrectResponse = value;
                    pointsCorrectResponse = (float)Math.Round(pointsCorrectResponse, 2, MidpointRounding.AwayFromZero);
                    this.OnPropertyChanged(() => this.PointsCorrectResponse);
                    this.OnPropertyChanged(() => this.TotalPossiblePoints);
                    UpdateCurrentCourseState();
                }
            }
        }

        /// <summary>
        /// Mirror of PointsCorrectResponseString: a parsed value goes to PointsResponding, and both
        /// fields' errors are cleared.
        /// </summary>
        public string PointsRespondingString {
            get { return pointsRespondingString; }
            set {
                if (pointsRespondingString != value) {
                    pointsRespondingString = value;
                    float parsedValue;
                    if (float.TryParse(value, out parsedValue))
                    {
                        PointsResponding = parsedValue;
                    }
                    this.OnPropertyChanged(() => this.PointsRespondingString);
                    RemoveSubmitError(() => this.PointsRespondingString);
                    RemoveSubmitError(() => this.PointsCorrectResponseString);
                }
            }
        }

        public float PointsResponding {
            get { return pointsResponding; }
            set {
                if (pointsResponding != value) {
                    pointsResponding = value;
                    pointsResponding = (float)Math.Round(pointsResponding, 2, MidpointRounding.AwayFromZero);
                    this.OnPropertyChanged(() => this.PointsResponding);
                    this.OnPropertyChanged(() => this.TotalPossiblePoints);
                    UpdateCurrentCourseState();
                }
            }
        }

        /// <summary>
        /// For example, 1.5 for a correct response plus 0.5 for responding gives 2; both setters
        /// renotify this sum.
        /// </summary>
        public float TotalPossiblePoints {
            get { return PointsCorrectResponse + PointsResponding; }
        }

        public string LMSLink {
            get { return lMSLink; }
            set
            {
                if (lMSLink != value)
                {
                    lMSLink = value;
                    this.OnPropertyChanged(() => this.LMSLink);
                }
            }
        }

        /// <summary>
        /// Set true by CopyClipboardLMSLink; nothing in this class sets it back to false.
        /// </summary>
        public bool CopyLMSLinkMessageIsVisible {
            get { return copyLMSLinkMessageIsVisible; }
            set
            {
                if (copyLMSLinkMessageIsVisible != value)
                {
                    copyLMSLinkMessageIsVisible = value;
                    this.OnPropertyChanged(() => this.CopyLMSLinkMessageIsVisible);
                }
            }
        }
        public bool NotifyStudentsWithInvalidToken
        {
            get { return notifyStudentsWithInvalidToken; }
            set
            {
                if (notifyStudentsWithInvalidToken != value)
                {
                    notifyStudentsWithInvalidToken = value;
                    this.OnPropertyChanged(() => this.NotifyStudentsWithInvalidToken);
                    UpdateCurrentCourseState();
                }
            }
        }

        public bool DoScreenCapture
        {
            get { return doScreenCapture; }
            set
            {
                if (doScreenCapture != value)
                {
                    doScreenCapture = value;
                    this.OnPropertyChanged(() => this.DoScreenCapture);
                    UpdateCurrentCourseState();
                }
            }
        }

        /// <summary>
        /// A changed code clears both debug flags and checks the matching radio flag:
        /// "SHOW_ON_QUESTION_START" sets Setting1, "SHOW_ON_QUESTION_END" sets Setting2 and
        /// "SHOW_NEVER" sets Setting3, while any other code sets none. The other flags are not
        /// cleared here. The flag setter writes the same code back into this property, which stops
        /// at the equality check.
        /// </summary>
        public string ScreenshotVisibility
        {
            get { return screenshotVisibility; }
            set
            {
                if (screenshotVisibility != value)
                {
                    screenshotVisibility = value;
                    debugShowScreenshotOnSessionEnd = false;
                    debugShowScreenshotNever = false;
                    if(screenshotVisibility == "SHOW_ON_QUESTION_START") {
                        ScreenshotVisibilitySetting1 = true;
                    } else if (screenshotVisibility == "SHOW_ON_QUESTION_END") {
                        ScreenshotVisibilitySetting2 = true;
                    } else if (screenshotVisibility == "SHOW_NEVER") {
                        ScreenshotVisibilitySetting3 = true;
                    }

                    this.OnPropertyChanged(() => this.ScreenshotVisibility);
                    this.OnPropertyChanged(() => this.DebugShowScreenshotOnSessionEnd);
                    this.OnPropertyChanged(() => this.DebugShowScreenshotNever);

                    UpdateCurrentCourseState();
                }
            }
        }

        /// <summary>
        /// Only a true write changes the code; a false write just stores the flag and notifies.
        /// Setting2 and Setting3 below follow the same rule with their own codes.
        /// </summary>
        public bool ScreenshotVisibilitySetting1
        {
            get { return screenshotVisibilitySetting1; }
            set
            {
                if (screenshotVisibilitySetting1 != value)
                {
                    screenshotVisibilitySetting1 = value;

                    if(screenshotVisibilitySetting1) {
                        ScreenshotVisibility = "SHOW_ON_QUESTION_START";
                    }

                    this.OnPropertyChanged(() => this.ScreenshotVisibilitySetting1);
                }
            }
        }

        public bool ScreenshotVisibilitySetting2
        {
            get { return screenshotVisibilitySetting2; }
            set
            {
                if (screenshotVisibilitySetting2 != value)
                {
                    screenshotVisibilitySetting2 = value;

                    if(screenshotVisibilitySetting2) {
                        ScreenshotVisibility = "SHOW_ON_QUESTION_END";
                    }

                    this.OnPropertyChanged(() => this.ScreenshotVisibilitySetting2);
                }
            }
        }

        public bool ScreenshotVisibilitySetting3
        {
            get { return screenshotVisibilitySetting3; }
            set
            {
                if (screenshotVisibilitySetting3 != value)
                {
					screenshotVisibilitySetting3 = value;

                    if(screenshotVisibilitySetting3) {
                        ScreenshotVisibility = "SHOW_NEVER";
                    }

                    this.OnPropertyChanged(() => this.ScreenshotVisibilitySetting3);
                }
            }
        }

        /// <summary>
        /// Same pattern as ScreenshotVisibility with two codes: "SHOW_ON_QUESTION_END" checks
        /// ResultsVisibilitySetting1 and "SHOW_NEVER" checks ResultsVisibilitySetting2; any other
        /// code checks neither.
        /// </summary>
        public string ResultsViewable
        {
            get { return resultsViewable; }
            set
            {
                if (resultsViewable != value)
                {
                    resultsViewable = value;
                    if(resultsViewable == "SHOW_ON_QUESTION_END") {
                        ResultsVisibilitySetting1 = true;
                    } else if (resultsViewable == "SHOW_NEVER") {
                        ResultsVisibilitySetting2 = true;
                    }
                    
                    this.OnPropertyChanged(() => this.ResultsViewable);

                    UpdateCurrentCourseState();
                }
            }
        }

        public bool ResultsVisibilitySetting1
        {
            get { return resultsVisibilitySetting1; }
            set
            {
                if (resultsVisibilitySetting1 != value)
                {
                    resultsVisibilitySetting1 = value;

                    if(resultsVisibilitySetting1) {
                        ResultsViewable = "SHOW_ON_QUESTION_END";
                    }

                    this.OnPropertyChanged(() => this.ResultsVisibilitySetting1);
                }
            }
        }

        public bool ResultsVisibilitySetting2
        {
            get { return resultsVisibilitySetting2; }
            set
            {
                if (resultsVisibilitySetting2 != value)
                {
                    resultsVisibilitySetting2 = value;

                    if(resultsVisibilitySetting2) {
                        ResultsViewable = "SHOW_NEVER";
                    }

                    this.OnPropertyChanged(() => this.ResultsVisibilitySetting2);
                }
            }
        }

        /// <summary>
        /// Polling settings can be edited only while no session is active; ScoringSettingsEnabled
        /// below uses the same rule.
        /// </summary>
        public bool PollingSettingsEnabled {
            get {
                return !IsSessionActive;
            }
        }

        /// <summary>
        /// Also notifies the three bool views so that the radio buttons follow the stored mode.
        /// </summary>
        public int BaseDisplayMode {
            get { return baseDisplayMode; }
            set
            {
                if (baseDisplayMode != value)
                {
                    baseDisplayMode = value;
                    this.OnPropertyChanged(() => this.BaseDisplayMode);
                    this.OnPropertyChanged(() => this.IsNoDisplayMode);
                    this.OnPropertyChanged(() => this.IsPercentDisplayMode);
                    this.OnPropertyChanged(() => this.IsNumberDisplayMode);

                    UpdateCurrentCourseState();
                }
            }
        }

        /// <summary>
        /// The setter ignores the value it is given: any write, false included, selects this mode.
        /// The percent and number properties behave the same way.
        /// </summary>
        public bool IsNoDisplayMode
        {
            get { return BaseDisplayMode == CourseSettingsV4.DISPLAY_MODE_NONE; }
            set { BaseDisplayMode = CourseSettingsV4.DISPLAY_MODE_NONE;}
        }

        public bool IsPercentDisplayMode
        {
            get { return BaseDisplayMode == CourseSettingsV4.DISPLAY_MODE_PERCENT; }
            set { BaseDisplayMode = CourseSettingsV4.DISPLAY_MODE_PERCENT; }

        }

        public bool IsNumberDisplayMode
        {
            get { return BaseDisplayMode == CourseSettingsV4.DISPLAY_MODE_NUMBER; }
            set { BaseDisplayMode = CourseSettingsV4.DISPLAY_MODE_NUMBER; }

        }

        /// <summary>
        /// Also renotifies the four letter flags for the first code so that exactly the matching
        /// one reads true.
        /// </summary>
        public string BaseFrequencyCode1
        {
            get { return baseFrequencyCode1; }
            set
            {
                if (baseFrequencyCode1 != value)
                {
                    baseFrequencyCode1 = value;
                    this.OnPropertyChanged(() => this.BaseFrequencyCode1);
                    this.OnPropertyChanged(() => this.FrequencyA1Checked);
                    this.OnPropertyChanged(() => this.FrequencyB1Checked);
                    this.OnPropertyChanged(() => this.FrequencyC1Checked);
                    this.OnPropertyChanged(() => this.FrequencyD1Checked);

                    UpdateCurrentCourseState();
                }
            }
        }

        /// <summary>
        /// Any write selects code A whatever the value; the B, C and D properties, and their
        /// counterparts for the second code, work the same way.
        /// </summary>
        public bool FrequencyA1Checked
        {
            get { return BaseFrequencyCode1 == "A"; }
            set { BaseFrequencyCode1 = "A"; }
        }

        public bool FrequencyB1Checked
        {
            get { return BaseFrequencyCode1 == "B"; }
            set { BaseFrequencyCode1 = "B"; }

        }

        public bool FrequencyC1Checked
        {
            get { return BaseFrequencyCode1 == "C"; }
            set { BaseFrequencyCode1 = "C"; }

        }

        public bool FrequencyD1Checked
        {
            get { return BaseFrequencyCode1 == "D"; }
            set { BaseFrequencyCode1 = "D"; }

        }

        public string BaseFrequencyCode2
        {
            get { return baseFrequencyCode2; }
            set
            {
                if (baseFrequencyCode2 != value)
                {
                    baseFrequencyCode2 = value;
                    this.OnPropertyChanged(() => this.BaseFrequencyCode2);
                    this.OnPropertyChanged(() => this.FrequencyA2Checked);
                    this.OnPropertyChanged(() => this.FrequencyB2Checked);
                    this.OnPropertyChanged(() => this.FrequencyC2Checked);
                    this.OnPropertyChanged(() => this.FrequencyD2Checked);

                    UpdateCurrentCourseState();
                }
            }
        }

        public bool FrequencyA2Checked
        {
            get { return BaseFrequencyCode2 == "A"; }
            set { BaseFrequencyCode2 = "A"; }
        }

        public bool FrequencyB2Checked
        {
            get { return BaseFrequencyCode2 == "B"; }
            set { BaseFrequencyCode2 = "B"; }

        }

        public bool FrequencyC2Checked
        {
            get { return BaseFrequencyCode2 == "C"; }
            set { BaseFrequencyCode2 = "C"; }

        }

        public bool FrequencyD2Checked
        {
            get { return BaseFrequencyCode2 == "D"; }
            set { BaseFrequencyCode2 = "D"; }

        }

        public bool ScoringSettingsEnabled {
            get
            {
                return !IsSessionActive;
            }
        }

        /// <summary>
        /// Frequency changes need a connected base station as well as no active session.
        /// </summary>
        public bool BaseFrequencySettingsEnabled
        {
            get
            {
                return BaseStationPluggedIn && !IsSessionActive;
            }
        }

        /// <summary>
        /// Becoming connected also fetches the firmware version from the gateway client;
        /// disconnecting keeps the last version read.
        /// </summary>
        public bool BaseStationPluggedIn {
            get { return baseStationPluggedIn; }
            set {
                if (baseStationPluggedIn != value)
                {
                    baseStationPluggedIn = value;
                    if (this.baseStationPluggedIn)
                    {
                        BaseStationFirmwareVersion = App.GatewayClient.getFirmwareVersion();
                    }
                    
                    this.OnPropertyChanged(() => this.BaseStationPluggedIn);
                    this.OnPropertyChanged(() => this.BaseFrequencySettingsEnabled);

                }

            }
        }

        public string BaseStationFirmwareVersion {
            get { return baseStationFirmwareVersion; }
            set
            {
                if (baseStationFirmwareVersion != value)
                {
                    baseStationFirmwareVersion = value;
                    this.OnPropertyChanged(() => this.BaseStationFirmwareVersion);
                    this.OnPropertyChanged(() => this.BaseStationFirmwareText);
                }
            }
        }

        /// <summary>
        /// With a null version this yields just the label.
        /// </summary>
        public string BaseStationFirmwareText {
            get { return "Base Station Firmware: " + BaseStationFirmwareVersion; }
        }

        /// <summary>
        /// Interlocked.Read and Exchange make each 64-bit read and write atomic, even where a plain
        /// long access could be split.
        /// </summary>
        private long LastAutoCompleteSearch
        {
            get
            {
                return Interlocked.Read(ref lastAutoCompleteSearch);
            }

            set
            {
                Interlocked.Exchange(ref lastAutoCompleteSearch, value);
            }
        }

        private long LastInstitutionRequest
        {
            get
            {
                return Interlocked.Read(ref lastInstitutionRequest);
            }

            set
            {
                Interlocked.Exchange(ref lastInstitutionRequest, value);
            }
        }

        /// <summary>
        /// Text that does not parse leaves PointsPerQuestion unchanged; IsPointsPerQuestionValid
        /// later rejects it at submit.
        /// </summary>
        public string PointsPerQuestionString {
            get { return pointsPerQuestionString; }
            set {
                if (pointsPerQuestionString != value)
                {
                    pointsPerQuestionString = value;
                    float parsedValue;
                    if (float.TryParse(pointsPerQuestionString, out parsedValue))
                    {
                        PointsPerQuestion = parsedValue;
                    }
                    this.OnPropertyChanged(() => this.PointsPerQuestionString);
                    this.RemoveSubmitError(() => this.PointsPerQuestionString);
                }
            }
        }

        private const float DEFAULT_POINTS_PER_QUESTION = 1.0f;

        /// <summary>
        /// Not rounded, unlike the scoring values; the 1 to 999 range is enforced only when the
        /// form is submitted.
        /// </summary>
        public float PointsPerQuestion {
            get { return pointsPerQuestion; }
            set {
                if (pointsPerQuestion != value) {
                    pointsPerQuestion = value;
                    this.OnPropertyChanged(() => this.PointsPerQuestion);
                    UpdateCurrentCourseState();
                }
            }
        }

        /// <summary>
        /// The countdown settings are locked while a question is running.
        /// </summary>
        public bool IsCountdownTimerSettingsEnabled {
            get {
                return !IsCurrentQuestionActive;
            }
        }

        /// <summary>
        /// Countdown bounds in seconds: 3599 is 59:59, the most that fits the minute and second
        /// parts that TimerCountdownValue carries.
        /// </summary>
        public const int DEFAULT_TIMER_COUNTDOWN_VALUE_SECONDS = 30;
        public const int MINIMUM_TIMER_COUNTDOWN_VALUE_SECONDS = 1;
        public const int MAXIMUM_TIMER_COUNTDOWN_VALUE_SECONDS = 3599;


        /// <summary>
        /// Returns today's date at 00:00:30; the countdown code only reads the Minute and Second of
        /// such values.
        /// </summary>
        public static DateTime DEFAULT_TIMER_COUNTDOWN_VALUE
        {
            get
            {
                DateTime now = DateTime.Now;
                return new DateTime(now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, DEFAULT_TIMER_COUNTDOWN_VALUE_SECONDS);
            }
        }
        public static DateTime MINIMUM_TIMER_COUNTDOWN_VALUE
        {
            get
            {
                DateTime now = DateTime.Now;
                return new DateTime(now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, MINIMUM_TIMER_COUNTDOWN_VALUE_SECONDS);
            }
        }
        /// <summary>
        /// Today's date at 00:59:59, matching MAXIMUM_TIMER_COUNTDOWN_VALUE_SECONDS.
        /// </summary>
        public static DateTime MAXIMUM_TIMER_COUNTDOWN_VALUE
        {
            get
            {
                DateTime now = DateTime.Now;
                return new DateTime(now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 59, 59);
            }
        }

        /// <summary>
        /// The picker step reuses the 30-second default.
        /// </summary>
        public static int COUNTDOWN_TIMER_UP_DOWN_PICKER_STEP
        {
            get
            {
                return DEFAULT_TIMER_COUNTDOWN_VALUE_SECONDS;
            }
        }

        /// <summary>
        /// Exactly "UP" selects count-up and resets the seconds to 30; any other value, null
        /// included, selects countdown. The radio setters write the same type back here, which
        /// stops at the equality check, and no change is raised for this property itself.
        /// </summary>
        public string PollingTimerType
        {
            get { return pollingTimerType; }
            set
            {
                if (pollingTimerType != value)
                {
                    pollingTimerType = value;

                    if (pollingTimerType == "UP")
                    {
                        TimerCountupSettingSelected = true;
                        TimerCountdownValueSeconds = DEFAULT_TIMER_COUNTDOWN_VALUE_SECONDS;
                    }
                    else
                    {
                        TimerCountdownSettingSelected = true;
                    }
                    UpdateCurrentCourseState();
                }
            }
        }

        public int TimerCountdownValueSeconds
        {
            get { return timerCountdownValueSeconds; }
            set
            {
                if (timerCountdownValueSeconds != value)
                {
                    timerCountdownValueSeconds = value;

                    // For example, 90 seconds gives secondsPart 30 and minutesPart 1.
                    int secondsPart = timerCountdownValueSeconds % 60;
                    int minutesPart = (int)Math.Floor(timerCountdownValueSeconds / 60.0);

                    DateTime now = DateTime.Now;
                    // The TimerCountdownValue setter recomputes 90 from this value, which stops at
                    // the equality check above, and writes "01:30" into the text. Values must stay
                    // between 0 and 3599: 3600 gives minute 60, which the DateTime constructor
                    // rejects with ArgumentOutOfRangeException.
                    TimerCountdownValue = new DateTime(now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, minutesPart, secondsPart);
                    UpdateCurrentCourseState();
                }
            }
        }

        /// <summary>
        /// A false write alone leaves the countdown flag and the type unchanged; only a true write
        /// switches the choice. Both radio setters renotify the countdown value and whether its
        /// dropdown is enabled.
        /// </summary>
        public bool TimerCountupSettingSelected
        {
            get { return timerCountupSettingSelected; }
            set
            {
                if (timerCountupSettingSelected != value)
                {
                    timerCountupSettingSelected = value;
                    if (value)
                    {
                        // The two radio buttons are one choice, kept in PollingTimerType.
                        TimerCountdownSettingSelected = false;
                        PollingTimerType = "UP";
                    }
                    this.OnPropertyChanged(() => this.TimerCountdownValue);
                    this.OnPropertyChanged(() => this.TimerCountdownDropdownEnabled);
                }
            }
        }

        public bool TimerCountdownSettingSelected
        {
            get { return timerCountdownSettingSelected; }
            set
            {
                if (timerCountdownSettingSelected != value)
                {
                    timerCountdownSettingSelected = value;
                    if (value)
                    {
                        // The two radio buttons are one choice, kept in PollingTimerType.
                        TimerCountupSettingSelected = false;
                        PollingTimerType = "DOWN";
                    }
                    this.OnPropertyChanged(() => this.TimerCountdownValue);
                    this.OnPropertyChanged(() => this.TimerCountdownDropdownEnabled);
                }
            }
        }

        /// <summary>
        /// The countdown dropdown is usable only while countdown is the chosen timer type.
        /// </summary>
        public bool TimerCountdownDropdownEnabled
        {
            get
            {
                return TimerCountdownSettingSelected;
            }
        }

        /// <summary>
        /// There is no equality check. Only Minute and Second are read, so the date and hour are
        /// dropped: a value of 01:02:03 gives 123 seconds and the text "02:03".
        /// </summary>
        public DateTime TimerCountdownValue
        {
            get { return timerCountdownValue; }
            set
            {
                timerCountdownValue = value;
                TimerCountdownValueSeconds = timerCountdownValue.Minute * 60 + timerCountdownValue.Second;
                TimerCountdownValueString = timerCountdownValue.ToString("mm:ss");
                this.OnPropertyChanged(() => this.TimerCountdownValue);
                this.OnPropertyChanged(() => this.TimerCountdownValueString);
            }
        }

        /// <summary>
        /// Only five-character text is parsed: two digits, any separator character, then two
        /// digits. For example "02:15" gives 135 seconds, while "00:75" gives 75 seconds, which
        /// turns into 01:15 and rewrites this text to "01:15" from inside the nested setters. Text
        /// of any other length is stored but leaves the seconds unchanged, and
        /// CreateCourseIsEnabled then reads false.
        /// </summary>
        public string TimerCountdownValueString
        {
            get { return timerCountdownValueString; }
            set
            {
                if (timerCountdownValueString != value)
                {
                    timerCountdownValueString = value;
                    // NumberStyles.None rejects signs and spaces, so "-1:30" or " 1:30" leave the
                    // seconds as they were.
                    if (value.Length == 5)
                    {
                        string minutesAsString = value.Substring(0, 2);
                        string secondsAsString = value.Substring(3, 2);
                        int minutes, seconds;
                        // Pasted text can hold other characters, or a time past 59:59 that the
                        // countdown value cannot hold; those keep the last valid seconds.
                        if (int.TryParse(minutesAsString, NumberStyles.None, null, out minutes) && int.TryParse(secondsAsString, NumberStyles.None, null, out seconds)
                            && minutes * 60 + seconds < 60 * 60)
                        {
                            TimerCountdownValueSeconds = (minutes * 60) + seconds;
                        }
                    }
                    this.OnPropertyChanged(() => this.TimerCountdownValueString);
                    this.OnPropertyChanged(() => this.CreateCourseIsEnabled);
                }
            }
        }

        #endregion

        #region Reef logic


        /// <summary>
        /// Each helper here raises its event through the base class's InvokeEvent, with the one
        /// argument wrapped in an object array.
        /// </summary>
        public event Action<CourseV7> CourseCreatedEvent;
        private void InvokeCourseCreatedEvent(CourseV7 arg) {
            InvokeEvent(CourseCreatedEvent, new object[] {arg});
        }


        /// <summary>
        /// Receives the institution names from each search, or an empty list when the search
        /// returns no collection.
        /// </summary>
        public event Action<List<string>> AutoCompleteListUpdatedEvent;
        private void InvokeAutoCompleteListUpdatedEvent(List<string> arg)
        {
            InvokeEvent(AutoCompleteListUpdatedEvent, new object[] { arg });
        }

        public event Action<string> PointsPerQuestionValidationErrorEvent;
        private void InvokePointsPerQuestionValidationErrorEvent(string arg)
        {
            InvokeEvent(PointsPerQuestionValidationErrorEvent, new object[] { arg });
        }

        public event Action<string> CopyLMSLinkToClipboardEvent;
        private void InvokeCopyLMSLinkInClipboardEvent(string arg)
        {
            InvokeEvent(CopyLMSLinkToClipboardEvent, new object[] { arg });
        }

        public event Action<string> CourseCreateValidationErrorEvent;
        private void InvokeCourseCreateValidationErrorEvent(string arg)
        {
            InvokeEvent(CourseCreateValidationErrorEvent, new object[] { arg });
        }

        #endregion

        #region commands

        private void InitializeCommands() {
            this.OkCommand = new ReefUI.Utilities.RelayCommand(this.CreateCourse);
            this.ApplyChangeCommand = new ReefUI.Utilities.RelayCommand(this.ApplyChange);
            this.CopyClipboardLMSLinkCommand = new ReefUI.Utilities.RelayCommand(this.CopyClipboardLMSLink);
        }

        #endregion

        #region instance methods

        private const double searchDelay = 250;    // time in milliseconds. Invokes search after this delay.

        /// <summary>
        /// Start may go no later than the day before the end and at most a year from today; end
        /// must fall after the start, no earlier than today and at most a year out. For example,
        /// with start today and end 180 days later, StartDateMax is day 179, EndDateMin is tomorrow
        /// and EndDateMax is a year from today.
        /// </summary>
        public void SetDateBounds() {
            this.StartDateMax = DateTime.Today.AddYears(1) > EndDate.AddDays(-1) ? EndDate.AddDays(-1) : DateTime.Today.AddYears(1);
            this.EndDateMin = StartDate.AddDays(1) > DateTime.Today ? StartDate.AddDays(1) : DateTime.Today;
            this.EndDateMax = DateTime.Today.AddYears(1);
        }

        /// <summary>
        /// Counts the ticked days, from 0 to 7; the times themselves are not looked at.
        /// </summary>
        public int NumCheckedMeetingTimes() {
            int numChecked = 0;

            if (this.MondayIsChecked) {
                numChecked++;
            }
            if (this.TuesdayIsChecked) {
                numChecked++;
            }
            if (this.WednesdayIsChecked) {
                numChecked++;
            }
            if (this.ThursdayIsChecked) {
                numChecked++;
            }
            if (this.FridayIsChecked) {
                numChecked++;
            }
            if (this.SaturdayIsChecked) {
                numChecked++;
            }
            if (this.SundayIsChecked) {
                numChecked++;
            }

            return numChecked;
        }

        /// <summary>
        /// Copies one time to every unchecked day. Each copy goes through that day's setter, which
        /// calls this method again with the same time; the inner calls only change days that do not
        /// hold it yet, so the recursion ends once all unchecked days match.
        /// </summary>
        private void UpdateAllDefaultTimes(DateTime time) {
            if (!this.MondayIsChecked) {
                MondayTime = time;
                this.OnPropertyChanged(() => this.MondayTime);
            }
            if (!this.TuesdayIsChecked) {
                TuesdayTime = time;
                this.OnPropertyChanged(() => this.TuesdayTime);
            }
            if (!this.WednesdayIsChecked) {
                WednesdayTime = time;
                this.OnPropertyChanged(() => this.WednesdayTime);
            }
            if (!this.ThursdayIsChecked) {
                ThursdayTime = time;
                this.OnPropertyChanged(() => this.ThursdayTime);
            }
            if (!this.FridayIsChecked) {
                FridayTime = time;
                this.OnPropertyChanged(() => this.FridayTime);
            }
            if (!this.SaturdayIsChecked) {
                SaturdayTime = time;
                this.OnPropertyChanged(() => this.SaturdayTime);
            }
            if (!this.SundayIsChecked) {
                SundayTime = time;
                this.OnPropertyChanged(() => this.SundayTime);
            }
        }
        
        /// <summary>
        /// MakeCourseObject writes into the existing CurrentCourseState and returns that same
        /// object, yet the setter still raises ChangesMadeToCourse and ApplyIsEnabled. On the first
        /// call, while the state is null, a fresh object is built instead.
        /// </summary>
        private void UpdateCurrentCourseState() {
            CurrentCourseState = MakeCourseObject(CurrentCourseState);
        }

        private CourseV7 MakeCourseObject() {
            return MakeCourseObject(null);
        }

        /// <summary>
        /// Without an old course, starts from a clone of CourseToUpdate, keeping fields this form
        /// does not edit, or from a new CourseV7 when creating. With an old course, writes into
        /// that object itself and returns it.
        /// </summary>
        private CourseV7 MakeCourseObject(CourseV7 oldCourse)
        {
            // create new course object
            CourseV7 newCourse = oldCourse;
            if (oldCourse == null)
            {
                if (CourseToUpdate != null)
                {
                    newCourse = CourseToUpdate.Clone();
                }
                else
                {
                    newCourse = new CourseV7();
                }
            }

            // build course object from current values
            if (this.AutoCompleteList != null && this.AutoCompleteList.Count > 0 && this.AutoCompleteList.ContainsKey(this.Institution))
            {
                // A name not in the list leaves InstitutionId as it was; the Count check above
                // also keeps a null Institution from reaching ContainsKey while the list is empty.
                newCourse.InstitutionId = this.AutoCompleteList[this.Institution];
            }
            newCourse.InstitutionName = this.Institution;
            newCourse.CourseName = this.CourseName;
            newCourse.CourseId = this.CourseId;
            newCourse.Term = this.Term;
            newCourse.StartDate = StartDate;
            newCourse.EndDate = EndDate;

            // Meeting times are rebuilt from scratch on each call, so unticked days drop out.
            newCourse.MeetingTimes.Clear();

            // Each ticked day becomes this base plus a day offset plus its hour and minute, with
            // seconds dropped: Sunday is 0 days, Monday 1 and so on up to Saturday 6. For example,
            // Wednesday at 10:15 becomes base plus 3 days, 10 hours and 15 minutes.
            DateTime baseTime = new DateTime(2009, 1, 4, 0, 0, 0, DateTimeKind.Local);  // 1/4/2009 is a Sunday

            if (this.MondayIsChecked) {
                newCourse.MeetingTimes.Add(baseTime.AddDays(1).AddHours(this.MondayTime.Hour).AddMinutes(this.MondayTime.Minute));
            }
            if (this.TuesdayIsChecked) {
                newCourse.MeetingTimes.Add(baseTime.AddDays(2).AddHours(this.TuesdayTime.Hour).AddMinutes(this.TuesdayTime.Minute));
            }
            if (this.WednesdayIsChecked) {
                newCourse.MeetingTimes.Add(baseTime.AddDays(3).AddHours(this.WednesdayTime.Hour).AddMinutes(this.WednesdayTime.Minute));
            }
            if (this.ThursdayIsChecked) {
                newCourse.MeetingTimes.Add(baseTime.AddDays(4).AddHours(this.ThursdayTime.Hour).AddMinutes(this.ThursdayTime.Minute));
            }
            if (this.FridayIsChecked) {
                newCourse.MeetingTimes.Add(baseTime.AddDays(5).AddHours(this.FridayTime.Hour).AddMinutes(this.FridayTime.Minute));
            }
            if (this.SaturdayIsChecked) {
                newCourse.MeetingTimes.Add(baseTime.AddDays(6).AddHours(this.SaturdayTime.Hour).AddMinutes(this.SaturdayTime.Minute));
            }
            if (this.SundayIsChecked) {
                newCourse.MeetingTimes.Add(baseTime.AddDays(0).AddHours(this.SundayTime.Hour).AddMinutes(this.SundayTime.Minute));
            }

            newCourse.Settings.DoScreenCapture = this.DoScreenCapture;
            newCourse.Settings.ScreenshotVisibility = this.ScreenshotVisibility;
            newCourse.Settings.BaseDisplayMode = this.BaseDisplayMode;
            newCourse.Settings.BaseFrequencyCode1 = this.BaseFrequencyCode1;
            newCourse.Settings.BaseFrequencyCode2 = this.BaseFrequencyCode2;
            newCourse.Settings.ResultsViewable = this.ResultsViewable;
            // The seconds are written even when the type is count-up.
            newCourse.Settings.PollingTimerSecs = TimerCountdownValueSeconds;
            newCourse.Settings.PollingTimerType = this.PollingTimerType;

            newCourse.MnvGatewayData.NotifyStudentsWithInvalidGRT = this.NotifyStudentsWithInvalidToken;

            newCourse.QuizzingSettings.PointsPerQuestions = this.PointsPerQuestion;
            newCourse.ScoringSettings.ParticipantEarnPoints = this.ParticipantEarnPoints;
            newCourse.ScoringSettings.ParticipantDropSelection = this.ParticipantDropSelection;
            newCourse.ScoringSettings.PointsCorrectResponse = this.PointsCorrectResponse;
            newCourse.ScoringSettings.PointsResponding = this.PointsResponding;

            return newCourse;
        }

        /// <summary>
        /// Validates, then makes both states fresh copies of the form's values, which clears
        /// ChangesMadeToCourse; no request is sent from here.
        /// </summary>
        private void ApplyChange(object ignore)
        {
            if (!IsPointsPerQuestionValid())
            {
                return;
            }

            if (!ValidateCreateCourseData())
            {
                return;
            }

            PrevCourseState = MakeCourseObject();
            CurrentCourseState = MakeCourseObject();
        }

        /// <summary>
        /// Checks that the text is not blank and parses, then range-checks PointsPerQuestion, the
        /// last parsed number: "0.5" fails, "999" passes and "999.5" fails. Each failure sets a
        /// submit error on the text field and raises PointsPerQuestionValidationErrorEvent with the
        /// current message.
        /// </summary>
        public bool IsPointsPerQuestionValid()
        {
            float parsedAmount;
            if (String.IsNullOrWhiteSpace(this.PointsPerQuestionString))
            {
                this.SetSubmitError(() => this.PointsPerQuestionString, "Points per question is required.");
                InvokePointsPerQuestionValidationErrorEvent(this.CurrentErrorMessage);
                return false;
            }
            if (!float.TryParse(this.PointsPerQuestionString, out parsedAmount))
            {
                this.SetSubmitError(() => this.PointsPerQuestionString, "Points per question is required.");
                InvokePointsPerQuestionValidationErrorEvent(this.CurrentErrorMessage);
                return false;
            }
            if (PointsPerQuestion < 1 || PointsPerQuestion > 999)
            {
                this.SetSubmitError(() => this.PointsPerQuestionString, "Points per question must be between 1 and 999.");

                InvokePointsPerQuestionValidationErrorEvent(this.CurrentErrorMessage);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Forwards each non-empty submit error to CourseCreateValidationErrorEvent; a cleared
        /// error raises nothing.
        /// </summary>
        public override void OnSubmitErrorChanged()
        {
            if (!string.IsNullOrEmpty(CurrentErrorMessage))
            {
                InvokeCourseCreateValidationErrorEvent(this.CurrentErrorMessage);
            }
        }

        /// <summary>
        /// The checks inside the first block run only when a course is loaded for editing, and the
        /// rest always run. The method returns at the first failure, with one submit error set.
        /// </summary>
        private bool ValidateCreateCourseData()
        {
            if (this.CourseToUpdate != null)
            {
                float parsedPointsPerQuestion;
                if (String.IsNullOrWhiteSpace(this.PointsPerQuestionString))
                {
                    this.SetSubmitError(() => this.PointsPerQuestionString, "Points per question is required.");
                    InvokePointsPerQuestionValidationErrorEvent(this.CurrentErrorMessage);
                    return false;
                }
                if (!float.TryParse(this.PointsPerQuestionString, out parsedPointsPerQuestion))
                {
                    this.SetSubmitError(() => this.PointsPerQuestionString, "Points per question is required.");
                    InvokePointsPerQuestionValidationErrorEvent(this.CurrentErrorMessage);
                    return false;
                }
                if (PointsPerQuestion < 1 || PointsPerQuestion > 999)
                {
                    this.SetSubmitError(() => this.PointsPerQuestionString, "Points per question must be between 1 and 999.");
                    InvokePointsPerQuestionValidationErrorEvent(this.CurrentErrorMessage);
                    return false;
                }

                float parsedPointsPerQuestionParticipationPointsString;
                // A null string passes; only text that exists and fails to parse is rejected. The
                // next two checks follow the same rule.
                if (!float.TryParse(this.ParticipantEarnPointsString, out parsedPointsPerQuestionParticipationPointsString) && this.ParticipantEarnPointsString != null)
                {
                    this.SetSubmitError(() => this.ParticipantEarnPointsString, "The point values you entered are invalid and cannot be applied. Please check them and try again.");
                    return false;
                }

                float parsedPointsCorrectResponse;
                if (!float.TryParse(this.PointsCorrectResponseString, out parsedPointsCorrectResponse) && this.PointsCorrectResponseString != null)
                {
                    this.SetSubmitError(() => this.PointsCorrectResponseString, "The point values you entered are invalid and cannot be applied. Please check them and try again.");
                    return false;
                }

                float parsedPointsResponding;
                if (!float.TryParse(this.PointsRespondingString, out parsedPointsResponding) && this.PointsRespondingString != null)
                {
                    this.SetSubmitError(() => this.PointsRespondingString, "The point values you entered are invalid and cannot be applied. Please check them and try again.");
                    return false;
                }
            }

            // Compared against 999.99, so 999.99 passes and 1000 fails; the stored values are
            // already rounded to two places.
            if (this.ParticipantEarnPoints > 999.99)
            {
                this.SetSubmitError(() => this.ParticipantEarnPointsString, "Participation points earned must be less than 1000.");
                return false;
            }
            // The error goes on the larger of the two parts, or on the correct-response field on a
            // tie: 600 plus 400 marks correct response, 300 plus 700 marks responding, and 500
            // plus 500 marks correct response.
            if (this.PointsCorrectResponse + this.PointsResponding > 999.99)
            {
                if (this.PointsCorrectResponse > this.PointsResponding)
                {
                    this.SetSubmitError(() => this.PointsCorrectResponseString, "Total possible points per question must be less than 1000.");
                }
                else if (this.PointsResponding > this.PointsCorrectResponse)
                {
                    this.SetSubmitError(() => this.PointsRespondingString, "Total possible points per question must be less than 1000.");
                }
                else
                {
                    this.SetSubmitError(() => this.PointsCorrectResponseString, "Total possible points per question must be less than 1000.");
                }
                return false;
            }

            // Dates are checked from the text boxes, parsed with the current culture, not from
            // StartDate and EndDate.
            DateTime parsedStartDate;
            if (!DateTime.TryParse(this.StartDateText, out parsedStartDate))
            {
                this.SetSubmitError(() => this.StartDate, "Start date must be a valid date.");
                return false;
            }
            DateTime parsedEndDate;
            if (!DateTime.TryParse(this.EndDateText, out parsedEndDate))
            {
                this.SetSubmitError(() => this.EndDate, "End date must be a valid date.");
                return false;
            }
           
            // The start must be at least one day before the end: a start on the 10th fails against
            // an end on the 10th and passes against an end on the 11th.
            if (parsedStartDate > parsedEndDate.AddDays(-1))
            {
                this.SetSubmitError(() => this.StartDate, "End date cannot be earlier than or equal to the start date.");
                return false;
            }
            // EndDateMax is one year from today, as set by SetDateBounds.
            if (parsedEndDate > this.EndDateMax)
            {
                this.SetSubmitError(() => this.EndDate, "End date must be within one year of today.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// The spinner doubles as a busy flag: while a search or create request is running, further
        /// clicks return at once.
        /// </summary>
        private void CreateCourse(object ignore) {
            if (SpinnerIsActive) {
                return;
            }

            if (!IsPointsPerQuestionValid())
            {
                return;
            }

            if (!ValidateCreateCourseData())
            {
                return;
            }

            // The institution search is rerun with the typed text first, with the spinner shown,
            // so the name is checked against fresh results. If the search fails, the callback
            // never runs and no course is sent.
            this.SetAutocompleteList(
                false,
                delegate
                {
                    Guid institutionId;
                    // Only names returned by that search are accepted; MakeCourseObject then
                    // copies the matching id from AutoCompleteList into the course.
                    if (AutoCompleteList != null && AutoCompleteList.ContainsKey(Institution))
                    {
                        institutionId = AutoCompleteList[Institution];
                    }
                    else
                    {
                        InvokeCourseCreateValidationErrorEvent("New institutions are not supported at this time. Please use an existing institution provided in the 'Your Institution' field.");
                        return;
                    }

                // A fresh object built from CourseToUpdate or from a new CourseV7;
                // CurrentCourseState itself is not the object sent.
                CourseV7 course = MakeCourseObject();
                this.SpinnerIsActive = true;
                
                // DebugApplyToAllSession is passed with the request and is not stored in the
                // course.
                DependencyResolver.Instance.CredentialedRestApi.CreateCourse(
                    course,
                    this.DebugApplyToAllSession,
                 
                (updatedCourse, err, eventPayload) =>
                    {
                        this.SpinnerIsActive = false;
                        if (err != null)
                            
                        {
                            // Status 422 gets its own message about the institution's region;
                            // other failures are logged with the method name as context and
                            // reported with a generic message.
                            if (eventPayload.Status == 422)
                            {
                                InvokeCourseCreateValidationErrorEvent("The selected institution must be in the same region as your existing course institution. Contact support@vendor.example for assistance.");
                            }
                            else
                            {
                                eventPayload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                                EventLogger.Logger.LogEventPayload(eventPayload);
                                InvokeCourseCreateValidationErrorEvent("Could not update course.");
                            }
                            return;
                        }

                        // A clone of the returned course becomes CourseToUpdate, which reloads
                        // every field from it, and both states are then rebuilt so no changes are
                        // pending. Subscribers receive the returned object, not the clone.
                        CourseToUpdate = updatedCourse.Clone();
                        PrevCourseState = MakeCourseObject();
                        CurrentCourseState = MakeCourseObject();
                        
                        InvokeCourseCreatedEvent(updatedCourse);
                    }
                );
            });

        }

        public delegate void AutoCompleteCallback();

        /// <summary>
        /// Requests up to 25 institutions that match Institution. Passing ignoreSpinner true, as
        /// the typing search does, leaves the spinner alone. On error the list is cleared, the
        /// error is shown and the callback is skipped; an empty reply clears the list, sends an
        /// empty name list and still runs the callback.
        /// </summary>
        private void SetAutocompleteList(bool ignoreSpinner, AutoCompleteCallback callback)
        {
            if (!ignoreSpinner)
            {
                this.SpinnerIsActive = true;
            }

            DependencyResolver.Instance.SearchRestApi.RequestAutoComplete(
                Institution,
                25,
                delegate(InstitutionCollection collection, Exception err, IReefEventLogNetworkErrorPayload eventPayload)
                {
                if (!ignoreSpinner)
                {
                        this.SpinnerIsActive = false;
                }

                if (err != null)
                {
                    this.AutoCompleteList = null;
                    this.OnPropertyChanged(() => this.AutoCompleteList);
                    ErrorMessage.Show(err);
                    return;
                }

                if (collection == null)
                {
                    this.AutoCompleteList = null;
                    this.OnPropertyChanged(() => this.AutoCompleteList);
                    InvokeAutoCompleteListUpdatedEvent(new List<string>());
                    if (callback != null)
                    {
                        callback();
                    }
                    return;
                }

                // A new dictionary replaces the old one as a whole; a name that repeats keeps the
                // last id seen.
                Dictionary<string, Guid> nextAutoCompleteList = new Dictionary<string, Guid>();
                foreach (ReefInstitution institution in collection.Institutions)
                {
                    nextAutoCompleteList[institution.Name] = institution.Id;
                }
                this.AutoCompleteList = nextAutoCompleteList;
                this.OnPropertyChanged(() => this.AutoCompleteList);
               
                InvokeAutoCompleteListUpdatedEvent(new List<string>(nextAutoCompleteList.Keys));

                if (callback != null)
                {
                    callback();
                }
            
            });
        }

        /// <summary>
        /// Needs CourseToUpdate to be set, because its Identifier is read before the request is
        /// sent. On failure the payload is logged with the course id and the link text shows a
        /// fixed message instead.
        /// </summary>
        public void LoadMNVCourseToolLink()
        {
            this.SpinnerIsActive = true;

            Guid currentUserId = DependencyResolver.Instance.CredentialsService.Credentials.UserId;
            DependencyResolver.Instance.CredentialedRestApi.RequestMNVGatewayCourseToolLink(
            CourseToUpdate.Identifier,
            currentUserId,
            delegate (MNVGatewayToolLaunchLink obj, Exception err, IReefEventLogNetworkErrorPayload eventPayload)
            {
                this.SpinnerIsActive = false;

                if (err != null)
                {
                    eventPayload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    eventPayload.CourseId = (CourseToUpdate == null ? "missing" : CourseToUpdate.Identifier.ToString());
                    EventLogger.Logger.LogEventPayload(eventPayload);
                    LMSLink = "No link available";
                    return;
                }

                LMSLink = obj.ToolLink;
            });
        }

        /// <summary>
        /// Only shows the copied message and passes the link on; the clipboard work is left to
        /// CopyLMSLinkToClipboardEvent subscribers.
        /// </summary>
        public void CopyClipboardLMSLink(object ignore)
        {
            CopyLMSLinkMessageIsVisible = true;
            InvokeCopyLMSLinkInClipboardEvent(LMSLink);
        }

        /// <summary>
        /// Only connect and disconnect change the flag; other gateway events are ignored.
        /// </summary>
        public void OnGatewayEvent(object source, GatewayEventArgs e)
        {
            if (e.GetInfo() == EventType.CONNECT)
           {
                BaseStationPluggedIn = true;
            }
            else if (e.GetInfo() == EventType.DISCONNECT)
            {
                BaseStationPluggedIn = false;
            }
                
        }

        /// <summary>
        /// Stops and drops the search timer so that no search fires after disposal.
        /// </summary>
        public override void Dispose()
        {
            killSearchTimer();
        }

        #endregion

        #region timer

        /// <summary>
        /// Null whenever no search is pending; resetSearchTimer creates it and killSearchTimer
        /// clears it.
        /// </summary>
        private System.Timers.Timer SearchTimer = null;

        /// <summary>
        /// Debounces the institution search: non-empty text that is not already a known name
        /// restarts the wait, so three letters typed within 250 ms of each other lead to one search
        /// after the last. Empty text or an exact known name cancels any pending search.
        /// </summary>
        public void autoCompletionBox_TextChanged(AutoCompleteBox box)
        {
            if (box.Text.Length > 0 && (this.AutoCompleteList == null || !this.AutoCompleteList.ContainsKey(box.Text)))
            {
                // this is a fresh search, set timer and wait..
                resetSearchTimer();
            }
            else
            {
                // this is a repeat autocomplete string, clear search timer and leave ..
                killSearchTimer();
            }
        }

        /// <summary>
        /// Setting Enabled starts a new timer; an existing timer is stopped and started again,
        /// which restarts its wait from zero.
        /// </summary>
        private void resetSearchTimer()
        {
            if (SearchTimer == null)
            {
                SearchTimer = new System.Timers.Timer();
                SearchTimer.Enabled = true;
                SearchTimer.Interval = searchDelay;
                SearchTimer.Elapsed += SearchEvent;
            }
            else
            {
                SearchTimer.Stop();
                SearchTimer.Start();
            }
        }

        /// <summary>
        /// Unhooks the handler before dropping the reference, so the dropped timer no longer calls
        /// SearchEvent.
        /// </summary>
        private void killSearchTimer()
        {
            if (SearchTimer != null)
            {
                SearchTimer.Stop();
                SearchTimer.Elapsed -= SearchEvent;
                SearchTimer = null;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the work goes through the
        /// base class's InvokeEvent. The timer is killed first, so each pause in typing gives one
        /// search, which skips the spinner and passes no callback.
        /// </summary>
        private void SearchEvent(Object sender, EventArgs e)
        {
            InvokeEvent(
                new Action(delegate
                {
                    killSearchTimer();
                    SetAutocompleteList(true, null);
                }), new object[0]);
        }
        #endregion
    }
}
