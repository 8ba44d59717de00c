/*
 * Runs one instructor polling session: it connects a facilitator socket, starts and ends questions
 * with a screenshot attached, tracks live participants, answers and attendance, and serves grading
 * and score edits to results windows. Socket handlers do their work inside Invoke and edit shared
 * dictionaries and lists in place. Those collections are then assigned back to their own
 * properties so that change notifications and the On...Changed hooks run again. Initialize must
 * follow the live constructor: the socket's first Open state loads score settings and attendance,
 * and later Open states refresh the question history. Two counters track in-flight requests for
 * the toolbar and the results views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Reef.Utilities;
using Reef;
using Reef.Services;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Windows.Threading;
using ReefUI.Utilities;
using ReefClientAPI;
using ReefClientAPI.Services.Implementations;

namespace Reef {
  public class PollingSessionViewModel : ViewModelBase, System.ComponentModel.INotifyPropertyChanged {

    private FacilitatorSessionSocket facilitatorSessionSocket;
    /// <summary>
    /// Set only after the first Open state has loaded score settings. Before that, any socket state
    /// other than Open or Connecting is reported as an initialization failure. Later Open states
    /// refresh the history instead of initializing again.
    /// </summary>
    public bool IsInitialized;
    private bool isSessionClosed;
    private Dictionary<Guid, PollingQuestionAnswerAdapter> questionAnswerDictionary;
    private List<Participant> participants;
    private DispatcherTimer pollingQuestionTimer;

    private bool endSessionRequestInProgress;
    private bool endSessionRequestFailed;
    private CourseV7 course;
    /// <summary>
    /// Every participant ever reported as joined, keyed by id. It is not pruned when someone
    /// leaves, so an answer from a participant who left can re-add them to the live list.
    /// </summary>
    private Dictionary<Guid, Participant> allKnownParticipantMap;
    private PollingSession session;
    private bool sessionResultsViewable;
    private bool sessionQuestionScreenshotsViewable;
    private bool isPastSession;
    private ScoreSettingsDataV1 scoreSettingsData;
    private bool isCourseSettingsWindowOpen;
    /// <summary>
    /// Mirrors EndSessionRequestInProgress through OnEndSessionRequestInProgressChanged, so it is
    /// true from the start of a close request until that request succeeds.
    /// </summary>
    private bool ignoreInstructorRemoteEvents;
    private List<QuestionV5> sortedQuestions;
    private RangeObservableCollection<PollingQuestionResultsListAdapter> sortedQuestionListAdapter;
    private Dictionary<Guid, BitmapImage> questionImageThumbDictionary;
    private Dictionary<Guid, BitmapImage> questionImageFullSizeDictionary;
    private Dictionary<Guid, string> questionFeedbackDictionary;
    /// <summary>
    /// Per-participant answer counts for the last question only. StartPolling clears it, and its
    /// entry count is the response total shown to the instructor.
    /// </summary>
    private Dictionary<Guid, int> currentQuestionParticipantProgress;
    private RangeObservableCollection<PollingParticipantsDataGridAdapter> pollingParticipantsTableAdapterList;
    private bool isReconnecting;
    private bool expanded;
    private int participantCount;
    private bool sessionIdWindowOpen;
    private bool pollingWindowOpen;
    private bool resultsWindowOpen;
    private bool participantsWindowOpen;
    private Func<BitmapSource> takeScreenshot;
    private uint selectedQuestionTypeIndex;
    private TimeSpan currentQuestionPollingTimeElapsed;
    /// <summary>
    /// Number of toolbar requests still in flight; while it is above zero, TogglePolling does
    /// nothing.
    /// </summary>
    private int pollingToolbarNetworkTaskCount;
    private Dictionary<Guid, ResultsWindowViewModel> resultModelDictionary;
    private bool deleteWindowOpen;
    private int networkActivityQuestionCount;
    private int resultsNetworkActivityCount;
    private ExportModel exportModel;
    /// <summary>
    /// Ids of participants checked in to the course's active attendance session; each id is added
    /// at most once.
    /// </summary>
    private List<Guid> attendingParticipantList;
    /// <summary>
    /// Checked-in count while an attendance session is known, or null when none is active so that
    /// ParticipantCount falls back to the connected participant list.
    /// </summary>
    private int? activeAttendanceParticipantCount;

    /// <summary>
    /// Opens a finished session for review. No socket is attached, so no socket-driven state ever
    /// changes, and the visibility flags come from the stored session rather than from the course
    /// settings. IsPastSession turns on export and session settings.
    /// </summary>
    public PollingSessionViewModel(PastSession pastSession, IFacilitatorSocketApi iSocketApi, CourseV7 course, ProfileV3 profile) : this() {
      Expanded = true;
      ISocketApi = iSocketApi;
      Session = new PollingSession(pastSession);
      SessionResultsViewable = pastSession.ResultsViewable;
      SessionQuestionScreenshotsViewable = pastSession.QuestionScreenshotsViewable;
      IsPastSession = true;
      foreach (ResultsWindowViewModel resultModel in ResultModelDictionary.Values) {
        resultModel.SlidePanelOpen = true;
      }
      this.Course = course;
      this.Profile = profile;
    }
    /// <summary>
    /// Builds the view model for a live session. The FacilitatorSessionSocket setter attaches the
    /// socket handlers, but nothing connects until Initialize is called.
    /// </summary>
    public PollingSessionViewModel(FacilitatorSessionSocket facilitatorSessionSocket, IFacilitatorSocketApi iSocketApi, CourseAttendanceInfoResponseDataV1 courseAttendanceInfo, PollingSession session, CourseV7 course, ProfileV3 profile) : this() {
      this.ISocketApi = iSocketApi;

      this.FacilitatorSessionSocket = facilitatorSessionSocket;

      this.Session = session;
      this.Course = course;
      this.Profile = profile;
      // a new session opens with the course's visibility settings
      SessionResultsViewable = course.Settings.ResultsViewable != CourseSettingsV4.RESULTS_VISIBILITY_NEVER;
      SessionQuestionScreenshotsViewable = course.Settings.ScreenshotVisibility != CourseSettingsV4.SCREENSHOT_VISIBILITY_NEVER;

      // Seeds the checked-in list from the attendance info; a null info leaves the count at 0
      // rather than null.
      OnLastCourseAttendanceInfoUpdated(courseAttendanceInfo);

      // When no attendance info was passed, Active defaults to false and AttendanceId to null, so
      // listeners see an inactive attendance session.
      CourseAttendanceSessionStatusV1 courseAttendanceSessionStatusV1 = new CourseAttendanceSessionStatusV1 {
        CourseId = course.Identifier,
        AttendanceId = courseAttendanceInfo?.Identifier,
        Active = courseAttendanceInfo?.Active ?? false,
      };

      InvokeEvent(CourseAttendanceInfoUpdatedEvent, courseAttendanceSessionStatusV1, courseAttendanceInfo);
    }
    /// <summary>
    /// Sets up the defaults shared by both constructors. The order matters because several
    /// collection setters below call RefreshSortedQuestionListAdapter or loop over
    /// ResultModelDictionary.
    /// </summary>
    public PollingSessionViewModel() {
      this.InitializeCommands();

      ExportModel = Reef.ExportModel.Instance;

      // Must exist before QuestionAnswerDictionary is assigned, because that setter loops over
      // every registered results model.
      ResultModelDictionary = new Dictionary<Guid, ResultsWindowViewModel>();
      AllKnownParticipantMap = new Dictionary<Guid, Participant>();
      Expanded = true;
      NextQuestionNumber = 1;
      ScoreSettingsData = new ScoreSettingsDataV1();
      SortedQuestionListAdapter = new RangeObservableCollection<PollingQuestionResultsListAdapter>();
      // This setter and the thumbnail one trigger a list refresh that returns at once while
      // SortedQuestions is still null. SortedQuestions' own refresh then returns because the
      // full-size dictionary is unset. Only the assignment on the full-size line runs the refresh,
      // over empty lists.
      QuestionAnswerDictionary = new Dictionary<Guid, PollingQuestionAnswerAdapter>();
      QuestionImageThumbDictionary = new Dictionary<Guid, BitmapImage>();
      SortedQuestions = new List<QuestionV5>();
      QuestionImageFullSizeDictionary = new Dictionary<Guid, BitmapImage>();
      PollingParticipantsTableAdapterList = new RangeObservableCollection<PollingParticipantsDataGridAdapter>();
      Participants = new List<Participant>();
      CurrentQuestionParticipantProgress = new Dictionary<Guid, int>();
      // Ticks once a second, and each tick moves the polling time up or down by one second.
      // StartPolling, EndPolling, RefreshQuestionHistory, the tick handler and the reconnect state
      // all start or stop it.
      PollingQuestionTimer = new DispatcherTimer();
      PollingQuestionTimer.Interval = new TimeSpan(0, 0, 1);
      AttendingParticipantList = new List<Guid>();
    }
    /// <summary>
    /// Session is cleared first so IsSessionEnded reports true and UpdateParticipantTable, reached
    /// through the Participants setter, returns early. Nulling the socket and the timer through
    /// their setters detaches every handler, stops the timer and disposes the socket.
    /// </summary>
    public override void Dispose() {
      InvokeEvent(() => {
        Session = null;
        if (FacilitatorSessionSocket != null) {
          FacilitatorSessionSocket.Disconnect();

          FacilitatorSessionSocket = null;
        }
        PollingQuestionTimer = null;

        // The setter raises ParticipantChangedEvent with null and recomputes ParticipantCount,
        // which becomes 0 unless an attendance count is set.
        Participants = null;

        // Only the full-size dictionary is checked for null. Both image dictionaries are then
        // frozen and emptied before a collection is forced and finalizers are awaited.
        if (QuestionImageFullSizeDictionary != null) {
          foreach (BitmapImage image in QuestionImageFullSizeDictionary.Values) {
            image.Freeze();
          }
          QuestionImageFullSizeDictionary.Clear();
          foreach (BitmapImage image in QuestionImageThumbDictionary.Values) {
            image.Freeze();
          }
          QuestionImageThumbDictionary.Clear();
          GC.Collect();
          GC.WaitForPendingFinalizers();
          GC.Collect();
        }
      });
    }

    #region INotifyPropertyChanged
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Every property notification passes through PropertyChangedNotificationInterceptor, which
    /// receives the property name and the actual raise as a callback.
    /// </summary>
    public virtual void OnPropertyChanged(string propertyName) {
      PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
    }

    public virtual void InnerOnPropertyChanged(string propertyName) {
      // Copied to a local so that a handler removed between the null check and the call cannot
      // cause a null invocation.
      System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null) {
        handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion

    #region Properties

    #region Session State
    private Dictionary<Guid, Participant> AllKnownParticipantMap {
      get {
        return allKnownParticipantMap;
      }
      set {
        allKnownParticipantMap = value;
        OnPropertyChanged("AllKnownParticipantMap");
      }
    }

    /// <summary>
    /// Swapping sockets first detaches all eight handlers from the old socket and disposes it, then
    /// attaches the same handlers to the new one. Assigning the same socket again does nothing, so
    /// handlers are never attached twice.
    /// </summary>
    private FacilitatorSessionSocket FacilitatorSessionSocket {
      get {
        return facilitatorSessionSocket;
      }
      set {
        if (facilitatorSessionSocket != value) {
          if (facilitatorSessionSocket != null) {
            facilitatorSessionSocket.StateChanged -= ReefSocket_StateChanged;
            facilitatorSessionSocket.SessionInitialized -= ReefSocket_SessionInitialized;
            facilitatorSessionSocket.Response -= ReefSocket_Response;
            facilitatorSessionSocket.ParticipantJoined -= ReefSocket_ParticipantJoined;
            facilitatorSessionSocket.ParticipantLeft -= ReefSocket_ParticipantLeft;
            facilitatorSessionSocket.AttendanceSessionCreated -= ReefSocket_AttendanceSessionCreated;
            facilitatorSessionSocket.AttendanceSessionCheckIn -= ReefSocket_AttendanceSessionCheckIn;
            facilitatorSessionSocket.AttendanceSessionEnded -= ReefSocket_AttendanceSessionEnded;
            facilitatorSessionSocket.Dispose();
          }
          facilitatorSessionSocket = value;
          OnPropertyChanged("FacilitatorSessionSocket");
          if (facilitatorSessionSocket != null) {
            facilitatorSessionSocket.StateChanged += ReefSocket_StateChanged;
            facilitatorSessionSocket.SessionInitialized += ReefSocket_SessionInitialized;
            facilitatorSessionSocket.Response += ReefSocket_Response;
            facilitatorSessionSocket.ParticipantJoined += ReefSocket_ParticipantJoined;
            facilitatorSessionSocket.ParticipantLeft += ReefSocket_ParticipantLeft;
            facilitatorSessionSocket.AttendanceSessionCreated += ReefSocket_AttendanceSessionCreated;
            facilitatorSessionSocket.AttendanceSessionCheckIn += ReefSocket_AttendanceSessionCheckIn;
            facilitatorSessionSocket.AttendanceSessionEnded += ReefSocket_AttendanceSessionEnded;
          }
        }
      }
    }

    private IFacilitatorSocketApi ISocketApi { get; set; }

    /// <summary>
    /// SessionName and SessionDate are computed from Session, so they are raised with it. Equals
    /// skips all three notifications when the same session is set again.
    /// </summary>
    public PollingSession Session {
      get {
        return session;
      }
      set {
        if (object.Equals(session, value))
          return;

        session = value;

        OnPropertyChanged("SessionName");
        OnPropertyChanged("SessionDate");
        OnPropertyChanged("Session");
      }
    }

    private ProfileV3 Profile { get; set; }

    public bool SessionResultsViewable {
      get {
        return sessionResultsViewable;
      }
      set {
        if (sessionResultsViewable == value) {
          return;
        }
        sessionResultsViewable = value;

        OnPropertyChanged("SessionResultsViewable");
      }
    }

    public bool SessionQuestionScreenshotsViewable {
      get {
        return sessionQuestionScreenshotsViewable;
      }
      set {
        if (sessionQuestionScreenshotsViewable == value) {
          return;
        }
        sessionQuestionScreenshotsViewable = value;

        OnPropertyChanged("SessionQuestionScreenshotsViewable");
      }
    }

    /// <summary>
    /// Changing this also sets IgnoreInstructorRemoteEvents to the same value, through
    /// OnEndSessionRequestInProgressChanged.
    /// </summary>
    public bool EndSessionRequestInProgress {
      get {
        return endSessionRequestInProgress;
      }
      set {
        if (endSessionRequestInProgress == value) {
          return;
        }
        endSessionRequestInProgress = value;

        OnEndSessionRequestInProgressChanged();
        OnPropertyChanged("EndSessionRequestInProgress");
      }
    }

    /// <summary>
    /// When this becomes true, OnEndSessionRequestFailedChanged keeps EndSessionRequestInProgress
    /// true, which keeps instructor remote events ignored after a failed close.
    /// </summary>
    public bool EndSessionRequestFailed {
      get {
        return endSessionRequestFailed;
      }
      set {
        if (endSessionRequestFailed == value) {
          return;
        }
        endSessionRequestFailed = value;

        OnEndSessionRequestFailedChanged();
        OnPropertyChanged("EndSessionRequestFailed");
      }
    }

    /// <summary>
    /// IsExportAvailable and IsSessionSettingsAvailable simply return this flag, so they are raised
    /// with it.
    /// </summary>
    public bool IsPastSession {
      get {
        return isPastSession;
      }
      set {
        if (isPastSession == value) {
          return;
        }
        isPastSession = value;
        OnPropertyChanged("IsExportAvailable");
        OnPropertyChanged("IsSessionSettingsAvailable");
        OnPropertyChanged("IsPastSession");
      }
    }

    /// <summary>
    /// IsCountDownTimerPickerEnabled reads the course's timer type, so it is raised whenever the
    /// course changes.
    /// </summary>
    public CourseV7 Course {
      get {
        return course;
      }
      set {
        if (object.Equals(course, value))
          return;

        course = value;
        
        //update any properties associated with the course that might have changed
        OnPropertyChanged("IsCountDownTimerPickerEnabled");

        OnPropertyChanged("Course");
      }
    }
    
    public ScoreSettingsDataV1 ScoreSettingsData {
      get {
        return scoreSettingsData;
      }
      set {
        if (object.Equals(scoreSettingsData, value))
          return;

        scoreSettingsData = value;

        OnPropertyChanged("ScoreSettingsData");
      }
    }

    /// <summary>
    /// SessionClosedEvent fires only on the change to true; setting true again, or setting false,
    /// raises no event.
    /// </summary>
    public bool IsSessionClosed {
      get {
        return isSessionClosed;
      }
      set {
        if (isSessionClosed != value) {
          isSessionClosed = value;
          OnPropertyChanged("IsSessionClosed");
          if (isSessionClosed) {
            InvokeEvent(SessionClosedEvent);
          }
        }
      }
    }

    /// <summary>
    /// The session is closed, or the view model was disposed without closing it.
    /// </summary>
    public bool IsSessionEnded {
      get {
        return IsSessionClosed || Session == null;
      }
    }

    public bool IsCourseSettingsWindowOpen {
      get {
        return isCourseSettingsWindowOpen;
      }
      set {
        if (isCourseSettingsWindowOpen == value) {
          return;
        }
        isCourseSettingsWindowOpen = value;

        OnPropertyChanged("IsCourseSettingsWindowOpen");
      }
    }
    public bool IgnoreInstructorRemoteEvents {
      get {
        return ignoreInstructorRemoteEvents;
      }
      set {
        if (ignoreInstructorRemoteEvents == value) {
          return;
        }
        ignoreInstructorRemoteEvents = value;

        OnPropertyChanged("IgnoreInstructorRemoteEvents");
      }
    }

    /// <summary>
    /// True only while the course timer type is exactly the string DOWN and the last question is
    /// still open. A null course, settings object or timer type gives false.
    /// </summary>
    public bool IsCountDownTimerPickerEnabled {
      get {
        return (Course != null && Course.Settings != null && Course.Settings.PollingTimerType != null &&
          (Course.Settings.PollingTimerType == "DOWN" && CurrentQuestionIsActive));
      }
    }

    /// <summary>
    /// A question counts as active while its EndDate is null, and only the last question in
    /// SortedQuestions is checked.
    /// </summary>
    public bool CurrentQuestionIsActive {
      get {
        if (SortedQuestions == null || MostRecentQuestion == null) {
          return false;
        }
        return (MostRecentQuestion.EndDate == null);
      }
    }
    /// <summary>
    /// There is no equality check. Callers edit the list in place and assign it back to itself,
    /// which reruns these notifications, rebuilds the feedback map and reconciles
    /// SortedQuestionListAdapter.
    /// </summary>
    public List<QuestionV5> SortedQuestions {
      get {
        return sortedQuestions;
      }
      set {
        this.sortedQuestions = value;
        OnPropertyChanged("CurrentQuestionIsActive");
        OnPropertyChanged("IsCountDownTimerPickerEnabled");
        OnPropertyChanged("SettingsAvailable");
        OnPropertyChanged("PollingActiveOrUploading");
        OnPropertyChanged("MostRecentQuestion");
        OnPropertyChanged("ResultsWindowAvailable");

        OnPropertyChanged("QuestionCount");
          
        OnPropertyChanged("SortedQuestionListAdapter");
        OnSortedQuestionsChanged();
        OnPropertyChanged("SortedQuestions");
      }
    }


    /// <summary>
    /// Returns the last entry of SortedQuestions, so it relies on the list being sorted with
    /// QuestionComparer after every insert.
    /// </summary>
    public QuestionV5 MostRecentQuestion {
      get {
        if (SortedQuestions != null && SortedQuestions.Count > 0) {
          return SortedQuestions.Last();
        } else {
          return null;
        }
      }
    }

    /// <summary>
    /// Number given to the next started question. It advances only after the server accepts a
    /// question, so a failed start reuses the same number.
    /// </summary>
    private int NextQuestionNumber { get; set; }

    public RangeObservableCollection<PollingQuestionResultsListAdapter> SortedQuestionListAdapter {
      get {
        return sortedQuestionListAdapter;
      }
      set {
        sortedQuestionListAdapter = value;
        OnPropertyChanged("SortedQuestionListAdapter");
      }
    }

    /// <summary>
    /// There is no equality check: assigning the dictionary back to itself is how callers publish
    /// in-place edits. After the notifications and the list refresh, the loop recomputes the
    /// target-question tallies for every open results window.
    /// </summary>
    public Dictionary<Guid, PollingQuestionAnswerAdapter> QuestionAnswerDictionary {
      get {
        return questionAnswerDictionary;
      }
      set {
        questionAnswerDictionary = value;
        OnPropertyChanged("AnyQuestionIsGraded");
        OnPropertyChanged("GradedQuestionCount");
        OnPropertyChanged("SortedQuestionListAdapter");
        OnQuestionAnswerDictionaryChanged();
        OnPropertyChanged("QuestionAnswerDictionary");

        List<TargetGradedAnswerDataV1> answers;
        int targetUngradedCount;
        int correctCount;
        int incorrectCount;
        int totalCount;
        // Tallies each target point of the selected question. Example: a graded group with 2
        // correct points and 1 incorrect point, plus an ungraded group of 2 points, gives correct
        // 2, incorrect 1, ungraded 2 and total 5.
        foreach (ResultsWindowViewModel rwvm in ResultModelDictionary.Values) {
          answers = rwvm.SelectedQuestionAnswerAdapter.TargetPoints;
          targetUngradedCount = 0;
          correctCount = 0;
          incorrectCount = 0;
          totalCount = 0;
          foreach (TargetGradedAnswerDataV1 grpData in answers) {
            if (grpData.AnswerGraded) {
              foreach (TargetGradedAnswerPointDataV1 ptData in grpData.AnswerLocations) {
                if (ptData.AnswerCorrect) {
                  correctCount += 1;
                } else {
                  incorrectCount += 1;
                }
                totalCount += 1;
              }
            } else {
              // An ungraded group adds its whole point count at once, both to the ungraded tally
              // and to the total.
              targetUngradedCount += grpData.AnswerLocations.Count;
              totalCount += grpData.AnswerLocations.Count;
            }
          }

          rwvm.SelectedQuestionAnswerAdapter = rwvm.SelectedQuestionAnswerAdapter;
          List<TargetGroupDataGridAdapter> gridAdapters = new List<TargetGroupDataGridAdapter>();
          // A graded question gets a Correct row and an Incorrect row, each measured against the
          // full total: 2 of 5 and 1 of 5 in the example. An ungraded question gets a single Total
          // row, 2 of 5.
          if (rwvm.SelectedQuestionIsGraded) {
            // A score stored under the row's key in QuestionScore overrides the session default.
            // Correct falls back to TotalPointsForCorrectResponse, while Incorrect and Ungraded
            // fall back to PointsResponding.
            float scoreCorrect = ScoreSettingsData.TotalPointsForCorrectResponse;
            if (rwvm.SelectedQuestionAnswerAdapter.QuestionScore.ContainsKey("Correct")) {
              scoreCorrect = rwvm.SelectedQuestionAnswerAdapter.QuestionScore["Correct"];
            }
            float scoreIncorrect = ScoreSettingsData.PointsResponding;
            if (rwvm.SelectedQuestionAnswerAdapter.QuestionScore.ContainsKey("Incorrect")) {
              scoreIncorrect = rwvm.SelectedQuestionAnswerAdapter.QuestionScore["Incorrect"];
            }

            gridAdapters.Add(new TargetGroupDataGridAdapter("Correct", correctCount, totalCount, scoreCorrect, "Correct"));
            gridAdapters.Add(new TargetGroupDataGridAdapter("Incorrect", incorrectCount, totalCount, scoreIncorrect, "Incorrect"));
          } else {
            float scoreUngraded = ScoreSettingsData.PointsResponding;
            if (rwvm.SelectedQuestionAnswerAdapter.QuestionScore.ContainsKey("Ungraded")) {
              scoreUngraded = rwvm.SelectedQuestionAnswerAdapter.QuestionScore["Ungraded"];
            }
            gridAdapters.Add(new TargetGroupDataGridAdapter("Total", targetUngradedCount, totalCount, scoreUngraded, "Ungraded"));
          }
          rwvm.SelectedQuestionTargetGroupDataGridAdapterList = gridAdapters;

          rwvm.SelectedQuestionAnswerAdapter = rwvm.SelectedQuestionAnswerAdapter;
        }
      }
    }

    /// <summary>
    /// Assigning this also refreshes the adapter list, so newly cached thumbnails reach the Image
    /// of each PollingQuestionResultsListAdapter.
    /// </summary>
    public Dictionary<Guid, BitmapImage> QuestionImageThumbDictionary {
      get {
        return questionImageThumbDictionary;
      }
      set {
        questionImageThumbDictionary = value;
        OnPropertyChanged("SortedQuestionListAdapter");
        OnQuestionImageThumbDictionaryChanged();
        OnPropertyChanged("QuestionImageThumbDictionary");
      }
    }

    public Dictionary<Guid, BitmapImage> QuestionImageFullSizeDictionary {
      get {
        return questionImageFullSizeDictionary;
      }
      set {
        questionImageFullSizeDictionary = value;
        OnQuestionImageFullSizeDictionaryChanged();
        OnPropertyChanged("QuestionImageFullSizeDictionary");
      }
    }

    /// <summary>
    /// Rebuilt from each question's InstructorFeedback whenever SortedQuestions is assigned.
    /// </summary>
    private Dictionary<Guid, string> QuestionFeedbackDictionary {
      get {
        return questionFeedbackDictionary;
      }
      set {
        questionFeedbackDictionary = value;
        OnPropertyChanged("QuestionFeedbackDictionary");
      }
    }

    /// <summary>
    /// Also raises ParticipantChangedEvent and recomputes the participant count and the answered
    /// flags, through OnParticipantsCollectionChanged.
    /// </summary>
    public List<Participant> Participants {
      get {
        return participants;
      }
      set {
        participants = value;
        OnPropertyChanged("Participants");
        OnParticipantsCollectionChanged();
      }
    }

    /// <summary>
    /// There is no equality check. StartPolling clears the dictionary and Response fills it in
    /// place, then each assigns it back to itself to raise CurrentQuestionResponseCount and the
    /// progress event.
    /// </summary>
    public Dictionary<Guid, int> CurrentQuestionParticipantProgress {
      get {
        return currentQuestionParticipantProgress;
      }
      set {
        currentQuestionParticipantProgress = value;
        OnPropertyChanged("CurrentQuestionResponseCount");
        OnCurrentQuestionParticipantProgressChanged();
        OnPropertyChanged("CurrentQuestionParticipantProgress");
      }
    }

    public RangeObservableCollection<PollingParticipantsDataGridAdapter> PollingParticipantsTableAdapterList {
      get {
        return pollingParticipantsTableAdapterList;
      }
      set {
        pollingParticipantsTableAdapterList = value;
        OnPropertyChanged("PollingParticipantsTableAdapterList");
      }
    }

    public bool IsReconnecting {
      get {
        return isReconnecting;
      }
      set {
        if (isReconnecting == value) {
          return;
        }

        isReconnecting = value;
        OnPropertyChanged("IsReconnecting");
      }
    }

    public bool Expanded {
      get {
        return expanded;
      }
      set {
        if (expanded == value) {
          return;
        }
        expanded = value;
        OnPropertyChanged("Expanded");
      }
    }

    /// <summary>
    /// Results can be shown once at least one question exists.
    /// </summary>
    public bool ResultsWindowAvailable {
      get {
        return (SortedQuestions != null && SortedQuestions.Count > 0);
      }
    }

    public int ParticipantCount {
      get {
        return participantCount;
      }
      set {
        if (participantCount == value) {
          return;
        }
        participantCount = value;

        OnPropertyChanged("ParticipantCount");
      }
    }

    /// <summary>
    /// Settings are available only while no question is being polled.
    /// </summary>
    public bool SettingsAvailable {
      get {
        return (!CurrentQuestionIsActive);
      }
    }

    public bool SessionIdWindowOpen {
      get {
        return sessionIdWindowOpen;
      }
      set {
        if (sessionIdWindowOpen == value) {
          return;
        }
        sessionIdWindowOpen = value;

        OnPropertyChanged("SessionIdWindowOpen");
      }
    }

    public bool PollingWindowOpen {
      get {
        return pollingWindowOpen;
      }
      set {
        if (pollingWindowOpen == value) {
          return;
        }
        pollingWindowOpen = value;

        OnPropertyChanged("PollingWindowOpen");
      }
    }

    public bool ResultsWindowOpen {
      get {
        return resultsWindowOpen;
      }
      set {
        if (resultsWindowOpen == value) {
          return;
        }
        resultsWindowOpen = value;

        OnPropertyChanged("ResultsWindowOpen");
      }
    }

    public bool ParticipantsWindowOpen {
      get {
        return participantsWindowOpen;
      }
      set {
        if (participantsWindowOpen == value) {
          return;
        }
        participantsWindowOpen = value;

        OnPropertyChanged("ParticipantsWindowOpen");
      }
    }
    #endregion

    #region Questions and Polling

    /// <summary>
    /// Upper limit for the count-up timer, also exposed as MAXIMUM_TIMER_COUNTDOWN_VALUE. Times are
    /// formatted as mm:ss, whose minutes field shows only 0 to 59, so one hour would display as
    /// 00:00.
    /// </summary>
    private static readonly TimeSpan MAX_POLLING_TIMESPAN = new TimeSpan(0, 59, 59);
    public static TimeSpan MAXIMUM_TIMER_COUNTDOWN_VALUE { get { return MAX_POLLING_TIMESPAN; } }
    /// <summary>
    /// Replacing the timer stops the old one and moves the Tick handler to the new one, so at most
    /// one timer drives PollingQuestionTimerTick. Dispose uses this by assigning null.
    /// </summary>
    private DispatcherTimer PollingQuestionTimer {
      get {
        return pollingQuestionTimer;
      }
      set {
        if (pollingQuestionTimer != value) {
          if (pollingQuestionTimer != null) {
            pollingQuestionTimer.Stop();
            pollingQuestionTimer.Tick -= PollingQuestionTimerTick;
          }
          pollingQuestionTimer = value;
          OnPropertyChanged("PollingQuestionTimer");
          if (pollingQuestionTimer != null) {
            pollingQuestionTimer.Tick += PollingQuestionTimerTick;
          }
        }
      }
    }

    /// <summary>
    /// Supplied by the view. StartPolling calls it to capture the screen for each new question, so
    /// it must be set before polling starts.
    /// </summary>
    public Func<BitmapSource> TakeScreenshot {
      get {
        return takeScreenshot;
      }
      set {
        if (object.Equals(takeScreenshot, value))
          return;

        takeScreenshot = value;

        OnPropertyChanged("TakeScreenshot");
      }
    }

    /// <summary>
    /// Counts participants that have a progress entry, not individual answers, capped for display:
    /// 12,000 entries would show 9999. Null progress gives 0.
    /// </summary>
    public int CurrentQuestionResponseCount {
      get {
        if (CurrentQuestionParticipantProgress != null) {
          return Math.Min(CurrentQuestionParticipantProgress.Count, 9999);
        } else {
          return 0;
        }
      }
    }

    /// <summary>
    /// Changing the index changes the derived question type and answer limit, so both are raised.
    /// </summary>
    public uint SelectedQuestionTypeIndex {
      get {
        return selectedQuestionTypeIndex;
      }
      set {
        if (selectedQuestionTypeIndex == value) {
          return;
        }
        selectedQuestionTypeIndex = value;

        OnPropertyChanged("SelectedQuestionType");
        OnPropertyChanged("SelectedQuestionAnswerLimit");
        OnPropertyChanged("SelectedQuestionTypeIndex");
      }
    }

    /// <summary>
    /// Maps the type picker index to a question type; any index above 3 yields 0.
    /// </summary>
    public UInt16 SelectedQuestionType {
      get {
        switch (SelectedQuestionTypeIndex) {
          case 0: return POLLING_QUESTION_TYPE.MULTIPLE_CHOICE;
          case 1: return POLLING_QUESTION_TYPE.SHORT_ANSWER;
          case 2: return POLLING_QUESTION_TYPE.NUMERIC;
          case 3: return POLLING_QUESTION_TYPE.TARGET;
          default: return 0;
        }
      }
    }

    /// <summary>
    /// Numeric questions allow 8 characters per answer, and every other type value allows 140.
    /// </summary>
    public UInt16 SelectedQuestionAnswerLimit {
      get {
        UInt16 selectedQuestionType = SelectedQuestionType;

        if (selectedQuestionType == POLLING_QUESTION_TYPE.NUMERIC) {
          return 8;
        } else {
          return 140;
        }
      }
    }
    /// <summary>
    /// True while a question runs or a start or end request is still pending.
    /// </summary>
    public bool PollingActiveOrUploading {
      get {
        return CurrentQuestionIsActive || PollingToolbarNetworkActivityInProgress;
      }
    }

    /// <summary>
    /// Holds the elapsed time when counting up and the remaining time when counting down.
    /// </summary>
    public TimeSpan CurrentQuestionPollingTimeElapsed {
      get {
        return currentQuestionPollingTimeElapsed;
      }
      set {
        if (EqualityComparer<TimeSpan>.Default.Equals(currentQuestionPollingTimeElapsed, value))
          return;

        currentQuestionPollingTimeElapsed = value;

        OnCurrentQuestionPollingTimeElapsedChanged();

        OnPropertyChanged("CurrentQuestionPollingTimeElapsed");
      }
    }
  #endregion

    #region Network Activity
    public bool PollingToolbarNetworkActivityInProgress {
      get {
        return PollingToolbarNetworkTaskCount > 0;
      }
    }

    /// <summary>
    /// Raised together with the two properties derived from it, since a change between 0 and 1
    /// flips both.
    /// </summary>
    public int PollingToolbarNetworkTaskCount {
      get {
        return pollingToolbarNetworkTaskCount;
      }
      set {
        if (pollingToolbarNetworkTaskCount == value) {
          return;
        }
        pollingToolbarNetworkTaskCount = value;

        OnPropertyChanged("PollingToolbarNetworkActivityInProgress");
        OnPropertyChanged("PollingActiveOrUploading");

        OnPropertyChanged("PollingToolbarNetworkTaskCount");
      }
    }
    #endregion


    #region Session
    public string SessionName {
      get {
        if (Session == null)
          return "";

        return Session.Name;
      }
    }

    /// <summary>
    /// With no session, this falls back to the current time.
    /// </summary>
    public DateTime SessionDate {
      get {
        if (Session == null)
          return DateTime.Now;

        return Session.StartDate;
      }
    }
    #endregion
    #endregion

    #region Results
    /// <summary>
    /// Open results windows, keyed by the id passed to RegisterResultsModel.
    /// </summary>
    public Dictionary<Guid, ResultsWindowViewModel> ResultModelDictionary {
      get {
        return resultModelDictionary;
      }
      set {
        if (object.Equals(resultModelDictionary, value)) {
          return;
        }

        resultModelDictionary = value;

        OnPropertyChanged("ResultModelDictionary");
      }
    }
    public bool DeleteWindowOpen {
      get {
        return deleteWindowOpen;
      }
      set {
        if (deleteWindowOpen == value) {
          return;
        }
        deleteWindowOpen = value;

        OnPropertyChanged("DeleteWindowOpen");
      }
    }

    #endregion

    #region Helpers
    /// <summary>
    /// True as soon as any answer adapter reports IsGraded; a null or empty dictionary gives false.
    /// </summary>
    public bool AnyQuestionIsGraded {
      get {
        if (QuestionAnswerDictionary == null || QuestionAnswerDictionary.Count == 0) {
          return false;
        }
        foreach (PollingQuestionAnswerAdapter item in QuestionAnswerDictionary.Values) {
          if (item.IsGraded) {
            return true;
          }
        }
        return false;
      }
    }

    public int QuestionCount {
      get {
        if (SortedQuestions == null) {
          return 0;
        }
        return SortedQuestions.Count;
      }
    }

    public int GradedQuestionCount {
      get {
        if (QuestionAnswerDictionary == null) {
          return 0;
        }
        int gradedQuestions = 0;

        foreach (PollingQuestionAnswerAdapter question in QuestionAnswerDictionary.Values) {
          if (question.IsGraded) {
            gradedQuestions += 1;
          }
        }

        return gradedQuestions;

      }
    }

    public bool QuestionCountNetworkActivityInProgress {
      get {
        return QuestionCountNetworkActivityCount > 0;
      }
    }

    /// <summary>
    /// Raised with QuestionCountNetworkActivityInProgress, because that flag is simply this count
    /// being above zero.
    /// </summary>
    public int QuestionCountNetworkActivityCount {
      get {
        return networkActivityQuestionCount;
      }
      set {
        if (networkActivityQuestionCount == value) {
          return;
        }
        networkActivityQuestionCount = value;

        OnPropertyChanged("QuestionCountNetworkActivityInProgress");
        OnPropertyChanged("QuestionCountNetworkActivityCount");
      }
    }

    /// <summary>
    /// Used to track the number of network requests used to populate the results window.
    /// </summary>
    private int ResultsNetworkActivityCount {
      get {
        return resultsNetworkActivityCount;
      }
      set {
        if (resultsNetworkActivityCount == value) {
          return;
        }
        resultsNetworkActivityCount = value;

        OnPropertyChanged("ResultsNetworkActivityInProgress");
        OnPropertyChanged("ResultsNetworkActivityCount");
      }
    }
      
    public bool ResultsNetworkActivityInProgress {
      get {
        return (ResultsNetworkActivityCount > 0);
      }
    }

    #region Export
    public ExportModel ExportModel {
      get {
        return exportModel;
      }
      set {
        if (object.Equals(exportModel, value)) {
          return;
        }

        exportModel = value;

        OnPropertyChanged("ExportModel");
      }
    }

    public bool IsExportAvailable {
      get {
        return IsPastSession;
      }
    }

    public bool IsSessionSettingsAvailable {
      get {
        return IsPastSession;
      }
    }

    #endregion
    /// <summary>
    /// Because of the equality check, in-place Clear and Add calls raise nothing here; only
    /// ActiveAttendanceParticipantCount publishes the change.
    /// </summary>
    private List<Guid> AttendingParticipantList {
      get {
        return attendingParticipantList;
      }
      set {
        if (object.Equals(attendingParticipantList, value)) {
          return;
        }
        attendingParticipantList = value;
        OnPropertyChanged("AttendingParticipantList");
      }
    }
    /// <summary>
    /// Nullable: null means no attendance session is active. Any change recomputes
    /// ParticipantCount.
    /// </summary>
    public int? ActiveAttendanceParticipantCount {
      get {
        return activeAttendanceParticipantCount;
      }
      set {
        if (activeAttendanceParticipantCount == value) {
          return;
        }
        activeAttendanceParticipantCount = value;
        OnActiveAttendanceParticipantCountChanged();
        OnPropertyChanged("ActiveAttendanceParticipantCount");
      }
    }
    #endregion


    #region Events
    #region Session State
    public event Action SessionInitializedEvent;
    public event Action<Exception> SessionInializationFailedEvent;
    public event Action LastQuestionDeletedEvent;
    public event Action SessionClosedEvent;
    public event Action OpenCourseSettingsEvent;
    public event Action<Exception> ActiveSessionErrorEvent;
    public event Action SessionReconnectErrorEvent;
    public event Action EndSessionRequestDidFail;
    public event Action EndSessionRequestDidStart;
    #endregion

    #region Questions and Polling
    public event Action TargetQuestionGradedEvent;
    #endregion

    #region Attendance
    public event Action<CourseAttendanceSessionStatusV1, CourseAttendanceInfoResponseDataV1> CourseAttendanceInfoUpdatedEvent;
    public event Action<List<AttendeesViewModel.AttendanceParticipantJoinEvent>> AttendanceParticipantJoinedEvent;
    #endregion

    public event Action<List<Participant>> ParticipantChangedEvent;
    public event Action<Dictionary<Guid, int>> CurrentQuestionParticipantProgressChangedEvent;
    #endregion

    #region Constructor
    private ReefUI.Utilities.RelayCommand toggleExpandedCommand;
    private ReefUI.Utilities.RelayCommand togglePollingCommand;
    private ReefUI.Utilities.RelayCommand settingsCommand;
    private ReefUI.Utilities.RelayCommand exportSessionCommand;
    #endregion
    #region init
    public ReefUI.Utilities.RelayCommand ToggleExpandedCommand {
      get {
        return toggleExpandedCommand;
      }
      private set {
        if (object.Equals(toggleExpandedCommand, value))
          return;
        toggleExpandedCommand = value;
        OnPropertyChanged("ToggleExpandedCommand");
      }
    }

    public ReefUI.Utilities.RelayCommand TogglePollingCommand {
      get {
        return togglePollingCommand;
      }
      private set {
        if (object.Equals(togglePollingCommand, value))
          return;
        togglePollingCommand = value;
        OnPropertyChanged("TogglePollingCommand");
      }
    }

    public ReefUI.Utilities.RelayCommand SettingsCommand {
      get {
        return settingsCommand;
      }
      private set {
        if (object.Equals(settingsCommand, value))
          return;
        settingsCommand = value;
        OnPropertyChanged("SettingsCommand");
      }
    }
    public ReefUI.Utilities.RelayCommand ExportSessionCommand {
      get {
        return exportSessionCommand;
      }
      private set {
        if (object.Equals(exportSessionCommand, value))
          return;
        exportSessionCommand = value;
        OnPropertyChanged("ExportSessionCommand");
      }
    }


    /// <summary>
    /// Wires the four toolbar commands to their handlers; each handler ignores the object argument
    /// it receives.
    /// </summary>
    protected void InitializeCommands() {
      ToggleExpandedCommand = new ReefUI.Utilities.RelayCommand(ToggleExpanded);
      TogglePollingCommand = new ReefUI.Utilities.RelayCommand(TogglePolling);
      SettingsCommand = new ReefUI.Utilities.RelayCommand(OpenCourseSettings);
      ExportSessionCommand = new ReefUI.Utilities.RelayCommand(ExportSession);
    }
    #endregion

    #region Event Handlers/Callbacks
    #region RelayCommand

    public void ToggleExpanded(object ignore) {
      Expanded = !Expanded;
    }
      
    /// <summary>
    /// Closes, then leaves the polling session
    /// </summary>
    public void CloseSession() {
      // While reconnecting, the socket is disconnected and the session marked closed first, and
      // the close request is still sent afterwards.
      if (IsReconnecting) {
        LeaveSession();
      }
      // Setting this also turns on IgnoreInstructorRemoteEvents until the request succeeds.
      EndSessionRequestInProgress = true;
      InvokeEvent(EndSessionRequestDidStart);
      ISocketApi.CloseSession(Session.Identifier, (string result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {
        // On failure, EndSessionRequestFailed keeps the request marked in progress.
        // EndSessionRequestDidFail fires only if the session is not already marked closed, and it
        // is already closed when it was left above during a reconnect.
        if (error != null) {
          EndSessionRequestFailed = true;
          if (!IsSessionClosed) {
            InvokeEvent(EndSessionRequestDidFail);
          }
        } else {
          // On success, the in-progress flag and remote-event ignoring are cleared before the
          // socket is disconnected and SessionClosedEvent fires.
          EndSessionRequestInProgress = false;
          LeaveSession();
        }
      });
    }
      
    /// <summary>
    /// Does nothing while a toolbar request is pending, so repeated clicks cannot send a second
    /// start or end. Otherwise it starts a new question when none is open and ends the open one.
    /// </summary>
    public void TogglePolling(object ignore) {
      if (PollingToolbarNetworkActivityInProgress) { return; }
      if (!CurrentQuestionIsActive) {
        StartPolling();
      } else {
        EndPolling();
      }
    }

    public void OpenCourseSettings(object ignore) {
      InvokeEvent(OpenCourseSettingsEvent);
    }

    public void ExportSession(object ignore) {
      //always export in the most verbose format (and the most commonly accepted formats)
      string[] formatsToExport = new string[] { "gradebooks", "reef", "lms" };
      // Exports only this session, labelled with its name and start date.
      List<Guid> sessionIdList = new List<Guid>() { Session.Identifier };
      ExportModel.GetSupportedFormatsAndExport(formatsToExport, Session.Name, Course.Identifier, sessionIdList, Session.StartDate);
    }
    #endregion
    //Functions needed by UI RelayCommand

    public void DeleteQuestion(Guid questionId) {
      // Deletion goes through the credentialed REST API rather than the session socket, and it is
      // counted in ResultsNetworkActivityCount.
      ResultsNetworkActivityCount += 1;
      DependencyResolver.Instance.CredentialedRestApi.DeleteQuestion(questionId, (object obj, Exception err, IReefEventLogNetworkErrorPayload payload) => {
        ResultsNetworkActivityCount -= 1;
        // Failures are only logged, and the question stays in the lists.
        if (err != null) {
          payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          payload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
          payload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
          payload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
          payload.QuestionId = questionId.ToString();
          EventLogger.Logger.LogEventPayload(payload);
        } else {
          // If the question is already missing locally, nothing changes and
          // LastQuestionDeletedEvent does not fire.
          QuestionV5 oldQuestion = SortedQuestions.FirstOrDefault(x => x.Identifier == questionId);
          if (oldQuestion != null) {
            SortedQuestions.Remove(oldQuestion);
            // Each results window is asked to reselect by its current question id. The list is
            // then assigned back to itself, which reruns the notifications and drops the deleted
            // question's list adapter.
            foreach (ResultsWindowViewModel resultModel in ResultModelDictionary.Values) {
              resultModel.TryReselectPreviousQuestion(resultModel.SelectedQuestionAnswerAdapter.QuestionId);
            }

            SortedQuestions = SortedQuestions;
            if (SortedQuestions.Count == 0) {
              InvokeEvent(LastQuestionDeletedEvent);
            }
          }
        }
      });
    }

    public void OnActiveAttendanceParticipantCountChanged() {
      UpdateParticipantCount();
    }

    #region UI Listeners
    /// <summary>
    /// Ends polling when the span's seconds component is negative, for example -00:00:02 gives -2;
    /// the tick handler itself decrements only while the span is above zero.
    /// </summary>
    public void OnCurrentQuestionPollingTimeElapsedChanged() {
      // Test for a negative number if you want to wait a few seconds before auto ending.
      if (CurrentQuestionPollingTimeElapsed.Seconds < 0) {
        EndPolling();
      }
    }

    /// <summary>
    /// Rebuilds the feedback map from scratch, so deleted questions leave no entries, then
    /// reconciles the results list.
    /// </summary>
    public void OnSortedQuestionsChanged() {
      var feedback = new Dictionary<Guid, string>();
      foreach (var question in SortedQuestions) {
        feedback[question.Identifier] = question.InstructorFeedback;
      }
      QuestionFeedbackDictionary = feedback;

      RefreshSortedQuestionListAdapter();
    }

    public void OnQuestionAnswerDictionaryChanged() {
      RefreshSortedQuestionListAdapter();
    }

    public void OnQuestionImageThumbDictionaryChanged() {
      RefreshSortedQuestionListAdapter();
    }

    public void OnQuestionImageFullSizeDictionaryChanged() {
      RefreshSortedQuestionListAdapter();
    }

    public void OnEndSessionRequestInProgressChanged() {
      IgnoreInstructorRemoteEvents = EndSessionRequestInProgress;
    }
    public void OnEndSessionRequestFailedChanged() {
      EndSessionRequestInProgress = EndSessionRequestFailed;
    }

    /// <summary>
    /// Listeners get the same dictionary instance that Response later edits in place and
    /// StartPolling clears.
    /// </summary>
    public void OnCurrentQuestionParticipantProgressChanged() {
      InvokeEvent(CurrentQuestionParticipantProgressChangedEvent, CurrentQuestionParticipantProgress);
      UpdateParticipantTable();
    }
    #endregion

    #region init
    /// <summary>
    /// Only the live constructor sets a socket. After Connect, ReefSocket_StateChanged drives
    /// initialization.
    /// </summary>
    public void Initialize() {
      this.FacilitatorSessionSocket.Connect();
    }

    /// <summary>
    /// Reconciles the bound list with SortedQuestions in place instead of replacing it. It returns
    /// while any source is still null, which happens during construction.
    /// </summary>
    private void RefreshSortedQuestionListAdapter() {
      if (SortedQuestions == null ||
        QuestionAnswerDictionary == null ||
        QuestionImageThumbDictionary == null ||
        QuestionImageFullSizeDictionary == null) {
        return;
      }
      List<PollingQuestionResultsListAdapter> itemsToRemove = new List<PollingQuestionResultsListAdapter>();

      // Adapters whose question is gone are collected for removal. The rest get fresh IsGraded and
      // thumbnail values, with the image null when it is not yet cached.
      foreach (PollingQuestionResultsListAdapter adapter in SortedQuestionListAdapter) {
        QuestionV5 question = SortedQuestions.FirstOrDefault(x => x.Identifier == adapter.QuestionId);
        if (question == null) {
          itemsToRemove.Add(adapter);
        } else {
          bool isGraded = false;
          BitmapImage image = null;

          if (QuestionAnswerDictionary.ContainsKey(adapter.QuestionId)) {
            PollingQuestionAnswerAdapter questionAnswer = QuestionAnswerDictionary[adapter.QuestionId];
            isGraded = questionAnswer.IsGraded;
          }

          if (QuestionImageThumbDictionary.ContainsKey(adapter.QuestionId)) {
            image = QuestionImageThumbDictionary[adapter.QuestionId];
          }

          adapter.IsGraded = isGraded;
          adapter.Image = image;
        }
      }

      foreach (PollingQuestionResultsListAdapter item in itemsToRemove) {
        SortedQuestionListAdapter.Remove(item);
      }

      // Each question without an adapter gets a new one. They are added in SortedQuestions order,
      // in one AddRange call after the existing adapters.
      List<QuestionV5> itemsToAdd = new List<QuestionV5>();
      foreach (QuestionV5 question in SortedQuestions) {
        PollingQuestionResultsListAdapter adapter = SortedQuestionListAdapter.FirstOrDefault(x => x.QuestionId == question.Identifier);
        if (adapter == null) {
          itemsToAdd.Add(question);
        }
      }
      List<PollingQuestionResultsListAdapter> adaptersToAdd = new List<PollingQuestionResultsListAdapter>();

      foreach (QuestionV5 question in itemsToAdd) {
        bool isGraded = false;
        BitmapImage image = null;
        if (QuestionAnswerDictionary.ContainsKey(question.Identifier)) {
          PollingQuestionAnswerAdapter questionAnswer = QuestionAnswerDictionary[question.Identifier];
          isGraded = questionAnswer.IsGraded;
        }

        if (QuestionImageThumbDictionary.ContainsKey(question.Identifier)) {
          image = QuestionImageThumbDictionary[question.Identifier];
        }

        PollingQuestionResultsListAdapter adapter = new PollingQuestionResultsListAdapter(question, isGraded, image);
        adaptersToAdd.Add(adapter);
      }

      SortedQuestionListAdapter.AddRange(adaptersToAdd);
    }

    /// <summary>
    /// registers the ResultsWindowViewModel instance with its window
    /// </summary>
    public ResultsWindowViewModel RegisterResultsModel(Guid modelId) {
      // Each window gets its own model bound to this view model; registering the same id again
      // replaces the earlier model.
      ResultsWindowViewModel model = new ResultsWindowViewModel(this);
      ResultModelDictionary[modelId] = model;
      return model;
    }

    /// <summary>
    /// unregisters the windows ResultsWindowViewModel after it's been closed 
    /// for garbage collection
    /// </summary>
    public void UnRegisterResultsModel(Guid modelId) {
      // Tolerates both a null dictionary and an unknown id.
      if (ResultModelDictionary != null) {
        ResultModelDictionary.Remove(modelId);
      }
    }
    #endregion

    #region Questions and Polling

    /// <summary>
    /// Starting a question is a chain of callbacks: cache the screenshot locally, create the
    /// question on the server, update local state and the gateway station, and finally upload the
    /// JPEG. A failure in caching, creating or uploading raises ActiveSessionErrorEvent, and a
    /// failure before the upload stops the chain.
    /// </summary>
    private void StartPolling() {
      // Refreshes the gateway's connected state when no station is reported connected; the same
      // flag is read again after the server accepts the question.
      if (!Gateway.Client.StationConnected) {
        App.GatewayClient.RefreshedConnectedState();
      }

      QuestionV5 question = new QuestionV5();
      question.QuestionNumber = NextQuestionNumber;
      question.QuestionType = SelectedQuestionType;
      question.AnswerLengthLimit = SelectedQuestionAnswerLimit;

      // The screenshot is frozen and encoded to JPEG bytes now, but the bytes are uploaded only
      // after the server has accepted the question.
      BitmapSource image = TakeScreenshot();
      image.Freeze();
      MemoryStream stream = new MemoryStream();
      BitmapEncoder encoder = new JpegBitmapEncoder();
      BitmapFrame bitmapFrame = BitmapFrame.Create(image);
      bitmapFrame.Freeze();
      encoder.Frames.Add(bitmapFrame);
      encoder.Save(stream);
      encoder = null;
      byte[] bytes = stream.ToArray();
      stream.Dispose();
      stream.Close();
      stream = null;
      // The full-size image is cached under the new question object's id before any network call;
      // if caching fails, the question is never sent.
      ImageCache.CreateFullSizeImage(question.Identifier, image, (Exception imageSaveError) => {
        if (imageSaveError != null) {
          InvokeEvent(ActiveSessionErrorEvent, new Exception("Unable to create image for question"));
        } else {
          // Counted from here until PutQuestion answers, which keeps TogglePolling blocked in the
          // meantime.
          PollingToolbarNetworkTaskCount += 1;

          ISocketApi.PutQuestion(Session.Identifier, question, (QuestionV5 result, Exception questionErr, IReefEventLogNetworkErrorPayload eventPayload) => {
            PollingToolbarNetworkTaskCount -= 1;

            if (questionErr != null) {
              eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
              eventPayload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
              eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
              eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;

              EventLogger.Logger.LogEventPayload(eventPayload);
              InvokeEvent(ActiveSessionErrorEvent, new Exception("Unable to start question"));
            } else {
              // From here on, the server's copy of the question replaces the local one.
              question = result;
              NextQuestionNumber += 1;

              // Count-up starts at zero. Countdown starts at the course's seconds split into
              // minutes and seconds: 90 s gives 1 min 30 s, and 125 s gives 2 min 5 s.
              CurrentQuestionPollingTimeElapsed = (Course.Settings.PollingTimerType == "UP") ? new TimeSpan(0, 0, 0) : new TimeSpan(0, (int) Math.Floor(Course.Settings.PollingTimerSecs / 60.0), (Course.Settings.PollingTimerSecs % 60));

              PollingQuestionTimer.Start();
              // The question is inserted, the list sorted, and the list assigned back so that
              // MostRecentQuestion, CurrentQuestionIsActive and the results list see the new
              // question.
              SortedQuestions.Add(question);
              SortedQuestions.Sort(new QuestionComparer());
              SortedQuestions = SortedQuestions;
              QuestionAnswerDictionary[question.Identifier] = new PollingQuestionAnswerAdapter(question, ScoreSettingsData);
              QuestionAnswerDictionary = QuestionAnswerDictionary;
              // Progress for the previous question is cleared, so the response count restarts at
              // 0.
              CurrentQuestionParticipantProgress.Clear();
              CurrentQuestionParticipantProgress = CurrentQuestionParticipantProgress;
              // Sends the start to the station, pauses the current thread for 50 ms, then pushes
              // an initial display with the response count and the timer as mm:ss.
              if (Gateway.Client.StationConnected) {
                App.GatewayClient.pollStart(Session, question);
                System.Threading.Thread.Sleep(50);
                App.GatewayClient.pollingUpdateDisplay(CurrentQuestionResponseCount, CurrentQuestionPollingTimeElapsed.ToString("mm\\:ss"), question, null);
              }

              // Images are read from the local image cache, and only those found are stored.
              BitmapImage thumb = ImageCache.GetThumbnail(MostRecentQuestion.Identifier);
              if (thumb != null) {
                QuestionImageThumbDictionary[MostRecentQuestion.Identifier] = thumb;
                QuestionImageThumbDictionary = QuestionImageThumbDictionary;
              }

              BitmapImage fullImage = ImageCache.GetFullSizeImage(MostRecentQuestion.Identifier);
              if (fullImage != null) {
                QuestionImageFullSizeDictionary[MostRecentQuestion.Identifier] = fullImage;
                QuestionImageFullSizeDictionary = QuestionImageFullSizeDictionary;
              }
              // Every open results window switches to the new question.
              foreach (ResultsWindowViewModel resultModel in ResultModelDictionary.Values) {
                resultModel.SelectedQuestionAnswerAdapter = QuestionAnswerDictionary[question.Identifier];
              }
              UploadImage(new ImageAttachment(bytes), question);
            }
          });
        }
      });
    }

    /// <summary>
    /// An upload failure only logs and raises ActiveSessionErrorEvent; the question keeps polling.
    /// </summary>
    private void UploadImage(Attachment attachment, QuestionV5 question) {
      ISocketApi.UploadAttachment(attachment, question, (byte[] obj, Exception err, IReefEventLogNetworkErrorPayload eventPayload) => {
        if (err != null) {
          eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          eventPayload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
          eventPayload.QuestionId = question == null ? "missing" : question.Identifier.ToString();
          eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
          eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
          EventLogger.Logger.LogEventPayload(eventPayload);
          InvokeEvent(ActiveSessionErrorEvent, new Exception("Failed to upload image"));
        }
      });
    }

    /// <summary>
    /// Stops the timer before the server confirms. On success the history is refetched, so the
    /// server's EndDate marks the question closed and the gateway client is told to stop.
    /// </summary>
    private void EndPolling() {
      QuestionV5 question = MostRecentQuestion;
      // Requires a last question to exist; TogglePolling and the tick handler call this only while
      // one is active.
      PollingToolbarNetworkTaskCount += 1;
      PollingQuestionTimer.Stop();
      ISocketApi.EndQuestion(question.Identifier, (string result, Exception err, IReefEventLogNetworkErrorPayload eventPayload) => {
        PollingToolbarNetworkTaskCount -= 1;
        if (err != null) {
          eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          eventPayload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
          eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
          eventPayload.QuestionId = question == null ? "missing" : question.Identifier.ToString();
          eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
          EventLogger.Logger.LogEventPayload(eventPayload);
          InvokeEvent(ActiveSessionErrorEvent, new Exception("Unable to end question"));
        } else {
          RefreshQuestionHistory(null);
        }
      });
    }

    /// <summary>
    /// Runs once a second. Count-up adds a second until 59:59 and then holds there. Countdown
    /// removes a second until zero: with 3 s left, the ticks show 2, 1 and 0, and the fourth tick
    /// stops the timer and ends the question if it is still open. Either way, the station display
    /// is refreshed.
    /// </summary>
    private void PollingQuestionTimerTick(object sender, EventArgs e) {
      if (Course.Settings.PollingTimerType == "UP") {

        if (CurrentQuestionPollingTimeElapsed < MAX_POLLING_TIMESPAN) {
          CurrentQuestionPollingTimeElapsed += new TimeSpan(0, 0, 1);
        }
      } else {

        //countdown behaviour
        if (CurrentQuestionPollingTimeElapsed > new TimeSpan(0, 0, 0)) {
          CurrentQuestionPollingTimeElapsed -= new TimeSpan(0, 0, 1);
        } else {

          if (PollingQuestionTimer != null) {
            PollingQuestionTimer.Stop();
          }
          if (CurrentQuestionIsActive) {
            EndPolling();
          }
        }
      }
      UpdateBaseStationDisplay();
    }

    /// <summary>
    /// An active attendance count takes precedence over the connected list: 25 checked in with 30
    /// connected shows 25, and with no attendance count it shows 30.
    /// </summary>
    private void UpdateParticipantCount() {
      if (ActiveAttendanceParticipantCount != null) {
        ParticipantCount = ActiveAttendanceParticipantCount.Value;
      } else {
        ParticipantCount = (Participants == null) ? 0 : Participants.Count;
      }
    }

    /// <summary>
    /// Sets HasAnswered on each table row. It is true when the participant has a progress count
    /// above 0 for the last question, and false otherwise, including for participants missing from
    /// the progress map.
    /// </summary>
    public void UpdateParticipantTable() {
      if (Session == null) {
        return;
      }

      foreach (PollingParticipantsDataGridAdapter adapter in PollingParticipantsTableAdapterList) {
        int answerCount = 0;
        //A participant might have registered but joined after 
        //the list was updated (but brfore its next update event)
        if (CurrentQuestionParticipantProgress.ContainsKey(adapter.UserId)) {
          answerCount = CurrentQuestionParticipantProgress[adapter.UserId];
        }
        adapter.HasAnswered = (answerCount > 0);
      }
    }


    /// <summary>
    /// Refetches every question of the session and rebuilds local state from the reply. It is
    /// counted against both toolbar and results activity, so both stay busy until the reply
    /// arrives, and the callback runs only on success.
    /// </summary>
    public void RefreshQuestionHistory(Action callback) {
      ResultsNetworkActivityCount += 1;
      PollingToolbarNetworkTaskCount += 1;

      ISocketApi.GetQuestionHistory(Session.Identifier, (QuestionListResponseDataV5 result, Exception err, IReefEventLogNetworkErrorPayload eventPayload) => {
        ResultsNetworkActivityCount -= 1;
        PollingToolbarNetworkTaskCount -= 1;

        if (err != null) {
          eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          eventPayload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
          eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
          eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
          EventLogger.Logger.LogEventPayload(eventPayload);
          InvokeEvent(ActiveSessionErrorEvent, new Exception("Unable to refresh question data."));
        } else {
          //update or insert each question
          foreach (QuestionV5 question in result.Questions) {
            // Each returned question gets a new answer adapter built from its buckets and the
            // current score settings. Entries for questions that were not returned stay in the
            // dictionary.
            Dictionary<string, int> answerDict = GetAnswersFromBuckets(question, question.QuestionAnswerBuckets.Values);
            QuestionAnswerDictionary[question.Identifier] = new PollingQuestionAnswerAdapter(question, ScoreSettingsData, answerDict);
          }

          result.Questions.Sort(new QuestionComparer());//sorting before assignment prevents multiple updates for each question
          SortedQuestions = result.Questions;
          QuestionAnswerDictionary = QuestionAnswerDictionary;

          // Reads QuestionAnswerDictionary for the last question, which the loop above has just
          // filled.
          UpdateBaseStationDisplay();

          // The timer and the gateway follow the server. An open last question restarts the timer
          // and sends the poll start again, while a closed one stops both. This is how a reconnect
          // resumes a running question.
          if (MostRecentQuestion != null) {
            if (MostRecentQuestion.EndDate == null) {
              if (PollingQuestionTimer != null) {
                PollingQuestionTimer.Start();
              }
              App.GatewayClient.pollStart(Session, MostRecentQuestion);
            } else {
              if (PollingQuestionTimer != null) {
                PollingQuestionTimer.Stop();
              }
              App.GatewayClient.pollStop(Session, MostRecentQuestion);
            }
          }
          if (callback != null) {
            callback();
          }
        }
      });
    }

    public void LoadImageThumbnail(Guid questionId) {
      LoadImageThumbnail(questionId, 0);
    }

    /// <summary>
    /// Loads both images for a question, trying memory first, then the local cache, then the
    /// server. ImageCache.RequestCache holds the ids whose download is in flight, so repeated calls
    /// do not download twice.
    /// </summary>
    protected void LoadImageThumbnail(Guid questionId, int retryCount) {
      if (QuestionImageThumbDictionary.ContainsKey(questionId)
        && QuestionImageFullSizeDictionary.ContainsKey(questionId)) {
        return;
      }

      // Both cached images must exist. A thumbnail without its full-size image, or the reverse,
      // triggers a download unless one is already in flight.
      BitmapImage thumb = ImageCache.GetThumbnail(questionId);
      BitmapImage fullSize = ImageCache.GetFullSizeImage(questionId);

      //make sure both images exist otherwise re-request both
      if (thumb != null && fullSize != null) {
        QuestionImageThumbDictionary[questionId] = thumb;
        QuestionImageThumbDictionary = QuestionImageThumbDictionary;
        QuestionImageFullSizeDictionary[questionId] = fullSize;
        QuestionImageFullSizeDictionary = QuestionImageFullSizeDictionary;
        return;
      }

      if (!ImageCache.RequestCache.Contains(questionId)) {
        ImageCache.RequestCache.Add(questionId);
        QuestionV5 question = SortedQuestions.FirstOrDefault(x => x.Identifier == questionId);
        ISocketApi.DownloadImage(question.ImageURL, (byte[] response, Exception err, IReefEventLogNetworkErrorPayload eventPayload) => {
          // A failed or empty download frees the id and retries after 2 s while retryCount is
          // below 3. Counts 0, 1 and 2 retry, so the server is asked up to four times before the
          // failure is logged and reported.
          if (err != null || response == null) {
            ImageCache.RequestCache.Remove(questionId);
            if (retryCount < 3) {
              //try again in 2s
              InvokeAfterDelay(2000, () => {
                LoadImageThumbnail(questionId, retryCount + 1);
              });
            } else {
              eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
              eventPayload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
              eventPayload.QuestionId = questionId.ToString();
              eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
              eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
              EventLogger.Logger.LogEventPayload(eventPayload);
              InvokeEvent(ActiveSessionErrorEvent, new Exception("Could not download the thumbnail for Question " + question.QuestionNumber));
            }
          } else {
            try {
              System.Drawing.Image image = System.Drawing.Image.FromStream(new System.IO.MemoryStream(response));
              // Both bitmaps are decoded from the same file written by the cache: the thumbnail at
              // 500 pixels wide and the full-size one at its own size. Each is frozen before it is
              // stored.
              ImageCache.CreateFullSizeImageAsync(questionId, image, imagePath => {
                BitmapImage thumbImage = new BitmapImage();
                thumbImage.BeginInit();
                thumbImage.UriSource = imagePath;
                thumbImage.DecodePixelWidth = 500;
                thumbImage.EndInit();
                thumbImage.Freeze();
                QuestionImageThumbDictionary[questionId] = thumbImage;
                QuestionImageThumbDictionary = QuestionImageThumbDictionary;

                BitmapImage fullSizeImage = new BitmapImage();
                fullSizeImage.BeginInit();
                fullSizeImage.UriSource = imagePath;
                fullSizeImage.EndInit();
                fullSizeImage.Freeze();
                QuestionImageFullSizeDictionary[questionId] = fullSizeImage;
                QuestionImageFullSizeDictionary = QuestionImageFullSizeDictionary;
              });
            } catch (Exception e) {
              // If the bytes cannot be read as an image, the exception is logged and the id is
              // freed inside Invoke so a later call can try again. The user is told the thumbnail
              // can't be shown, and no automatic retry follows.
              ReefEventLogExceptionPayload payload = new ReefEventLogExceptionPayload(e);
              EventLogger.Logger.LogEventPayload(payload);

              Console.WriteLine("Error converting attachment: " + e.GetType().Name + ": " + e.Message);
              Invoke(() => {
                ImageCache.RequestCache.Remove(questionId);
              });
              InvokeEvent(ActiveSessionErrorEvent, new Exception("The thumbnail for Question " + question.QuestionNumber + " can't be displayed"));
            }
          }
        });
      }
    }

    /// <summary>
    /// Loads a session's history in one pass. Score settings come first, because every answer
    /// adapter is built with them. Then come the adapters, the sorted list and image loading for
    /// each question, and finally every results window is pointed at the first question.
    /// </summary>
    public void InitializeSessionState(ScoreSettingsDataV1 scoreSettings, QuestionListResponseDataV5 history) {
      ScoreSettingsData = scoreSettings;
      foreach (QuestionV5 question in history.Questions) {
        Dictionary<string, int> answerDict = GetAnswersFromBuckets(question, question.QuestionAnswerBuckets.Values);
        QuestionAnswerDictionary[question.Identifier] = new PollingQuestionAnswerAdapter(question, ScoreSettingsData, answerDict);
      }
      history.Questions.Sort(new QuestionComparer());
      SortedQuestions = history.Questions;
      QuestionAnswerDictionary = QuestionAnswerDictionary;
      foreach (QuestionV5 q in SortedQuestions) {
        LoadImageThumbnail(q.Identifier);
      }
      // An empty history leaves the results windows untouched.
      if (SortedQuestions.Count > 0) {
        QuestionV5 firstQuestion = SortedQuestions.First();
        foreach (ResultsWindowViewModel resultModel in ResultModelDictionary.Values) {
          resultModel.SelectedQuestionAnswerAdapter = QuestionAnswerDictionary[firstQuestion.Identifier];
        }
      }
    }

    /// <summary>
    /// Sort the buckets to get all of the display text with their associated values
    /// </summary>
    private Dictionary<string, int> GetAnswersFromBuckets(QuestionV5 question, IEnumerable<QuestionAnswerBucket> buckets) {
      Dictionary<string, int> answers = new Dictionary<string, int>();
      // A null question yields an empty map without reading the buckets.
      if (question == null) {
        return answers;
      }
      bool isMultipleChoice = question.QuestionType == POLLING_QUESTION_TYPE.MULTIPLE_CHOICE;
      foreach (QuestionAnswerBucket bucket in buckets) {
        //Make answers lowercase for multilpe choice questions so all choice events are normalized (eg: a&B = a&b)
        string key = isMultipleChoice ? bucket.BucketLabel.ToLower() : bucket.BucketLabel;
        // Each key is overwritten, not summed: if buckets A with 3 and a with 2 both arrive for a
        // multiple-choice question, the result is a: 2.
        answers[key] = bucket.CountValue;
      }
      return answers;
    }
    #endregion

    #region Results
    /// <summary>
    /// Sends one correct location per geometry. On success, the server's correct regions and graded
    /// points replace the adapter's values. Reassigning the dictionary then recomputes the Correct
    /// and Incorrect rows in every results window before TargetQuestionGradedEvent fires. Errors go
    /// to the caller's callback.
    /// </summary>
    public void GradeTargetQuestionForSelectedQuestion(Action<Exception> resultsErrorCallback, Guid questionId, List<REEF_Geometry> geometryList) {
      TargetGradedRequest gradeReq = new TargetGradedRequest();
      foreach (REEF_Geometry geom in geometryList) {
        TargetGradeLocationData data = new TargetGradeLocationData();
        data.Geometry = geom;
        gradeReq.CorrectLocations.Add(data);
      }
      ResultsNetworkActivityCount += 1;
      ISocketApi.GradeTargetQuestion(questionId, gradeReq, (TargetGradedResultsData result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {
        ResultsNetworkActivityCount -= 1;
        if (error != null) {
          eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          eventPayload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
          eventPayload.QuestionId = questionId.ToString();
          eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
          eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
          EventLogger.Logger.LogEventPayload(eventPayload);

          InvokeEvent(resultsErrorCallback, new Exception("Could not grade question"));
        } else {
          List<REEF_Geometry> correctGeomCollection = new List<REEF_Geometry>();
          foreach (TargetGradeLocationData data in result.CorrectLocations) {
            correctGeomCollection.Add(data.Geometry);
          }
          QuestionAnswerDictionary[questionId].CorrectAnswerRegions = correctGeomCollection;
          QuestionAnswerDictionary[questionId].TargetPoints = result.GradedAnswers;
          QuestionAnswerDictionary = QuestionAnswerDictionary;
          InvokeEvent(TargetQuestionGradedEvent);
        }
      });
    }

    /// <summary>
    /// Flips the Other flag on the server, and the local adapter changes only after success. On
    /// error the dictionary is still reassigned, so bound views redraw from the unchanged values.
    /// </summary>
    public void ToggleOtherAnswerForSelectedQuestion(Action<Exception> resultsErrorCallback, Guid questionId) {
      bool otherSelected = !QuestionAnswerDictionary[questionId].OtherSelected;
      ResultsNetworkActivityCount += 1;
      ISocketApi.UpdateQuestion(questionId, null, null, otherSelected, (QuestionV5 result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {
        ResultsNetworkActivityCount -= 1;
        if (error != null) {
          eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          eventPayload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
          eventPayload.QuestionId = questionId.ToString();
          eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
          eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
          EventLogger.Logger.LogEventPayload(eventPayload);

          QuestionAnswerDictionary = QuestionAnswerDictionary;
          InvokeEvent(resultsErrorCallback, new Exception("Could not grade answer."));
        } else {
          QuestionAnswerDictionary[questionId].OtherSelected = otherSelected;
          QuestionAnswerDictionary = QuestionAnswerDictionary;
        }
      });
    }

    /// <summary>
    /// Works on copies of the correct answers and scores, so nothing local changes until the server
    /// agrees. Unmarking an answer resets its score to PointsResponding. Marking one sets
    /// PointsCorrectResponse plus PointsResponding, so with 2 and 1 the score becomes 3.
    /// </summary>
    public void ToggleCorrectAnswerForSelectedQuestion(Action<Exception> resultsErrorCallback, Guid questionId, string answer) {
      List<string> correctAnswers = new List<string>(QuestionAnswerDictionary[questionId].CorrectAnswers);
      Dictionary<string, float> scores = new Dictionary<string, float>(QuestionAnswerDictionary[questionId].QuestionScore);
      bool otherSelected = QuestionAnswerDictionary[questionId].OtherSelected;
      if (correctAnswers.Contains(answer)) {
        correctAnswers.Remove(answer);
        scores[answer] = ScoreSettingsData.PointsResponding;
      } else {
        correctAnswers.Add(answer);
        scores[answer] = ScoreSettingsData.PointsCorrectResponse + ScoreSettingsData.PointsResponding;
      }


      ResultsNetworkActivityCount += 1;
      ISocketApi.UpdateQuestion(questionId, correctAnswers, scores, otherSelected, (QuestionV5 result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {
        ResultsNetworkActivityCount -= 1;
        if (error != null) {
          eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          eventPayload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
          eventPayload.QuestionId = questionId.ToString();
          eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
          eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
          EventLogger.Logger.LogEventPayload(eventPayload);

          QuestionAnswerDictionary = QuestionAnswerDictionary;
          InvokeEvent(resultsErrorCallback, new Exception("Could not grade answer."));
        } else {
          QuestionAnswerDictionary[questionId].CorrectAnswers = correctAnswers;
          QuestionAnswerDictionary[questionId].QuestionScore = scores;
          QuestionAnswerDictionary[questionId].OtherSelected = otherSelected;
          QuestionAnswerDictionary = QuestionAnswerDictionary;
        }
      });
    }

    /// <summary>
    /// Clamps the score to the range -999.99 to 999.99, so 1500 becomes 999.99. It returns without
    /// a request when the answer already has that score, compared as decimals, and an answer with
    /// no score yet is always sent.
    /// </summary>
    public void SetScoreForSelectedQuestion(Action<Exception> resultsErrorCallback, Guid questionId, string answer, float score) {

      score = Math.Max(score, -999.99f);
      score = Math.Min(score, 999.99f);
      Dictionary<string, float> scores = new Dictionary<string, float>(QuestionAnswerDictionary[questionId].QuestionScore);

      if (scores.ContainsKey(answer) && (new decimal(score) == new decimal(scores[answer]))) {
        return;
      }
      scores[answer] = score;

      ResultsNetworkActivityCount += 1;
      ISocketApi.UpdateQuestion(questionId, null, scores, null, (QuestionV5 result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {
        ResultsNetworkActivityCount -= 1;
        if (error != null) {
          eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          eventPayload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
          eventPayload.QuestionId = questionId.ToString();
          eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
          eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
          EventLogger.Logger.LogEventPayload(eventPayload);

          QuestionAnswerDictionary = QuestionAnswerDictionary;
          InvokeEvent(resultsErrorCallback, new Exception("Could not change score."));
        } else {
          // The server's AnswerScoring overrides local values key by key, so server-adjusted
          // scores win; keys it omits keep the values that were sent.
          foreach (AnswerScoringData answerScoring in result.AnswerScoring) {
            scores[answerScoring.AnswerKey] = answerScoring.AnswerScore;
          }
          QuestionAnswerDictionary[result.Identifier].QuestionScore = scores;

          QuestionAnswerDictionary = QuestionAnswerDictionary;
        }
      });
    }

    #endregion
    #region Commands
    /// <summary>
    /// Closes the current Reef Connection (hub).
    /// </summary>
    public void LeaveSession() {
      // Marks the session closed after disconnecting, which raises SessionClosedEvent only if the
      // session was not already closed.
      this.FacilitatorSessionSocket.Disconnect();
      IsSessionClosed = true;
    }

    /// <summary>
    /// On success the new settings are kept and the history is refetched, so every answer adapter
    /// is rebuilt with them. updateExistingScores is passed to the server unchanged.
    /// </summary>
    public void SaveSettings(Action<Exception> resultsErrorCallback, bool updateExistingScores, ScoreSettingsDataV1 scoreSettings) {
      ResultsNetworkActivityCount += 1;
      DependencyResolver.Instance.CredentialedRestApi.UpdateSessionScoreSettings(Session.Identifier, scoreSettings, updateExistingScores, (object obj, Exception err, IReefEventLogNetworkErrorPayload payload) => {
        ResultsNetworkActivityCount -= 1;
        if (err != null) {
          payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          payload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
          payload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
          payload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
          EventLogger.Logger.LogEventPayload(payload);
          InvokeEvent(resultsErrorCallback, new Exception("Could not update session score settings."));
        } else {//success
          ScoreSettingsData = scoreSettings;
          RefreshQuestionHistory(null);
        }
      });
    }

    /// <summary>
    /// Sends the opposite of the current flag and flips the local flag only after success, so a
    /// failed call leaves the visible state unchanged.
    /// </summary>
    public void ToggleSessionResultsViewable(Action<Exception> resultsErrorCallback) {
      ResultsNetworkActivityCount += 1;
      DependencyResolver.Instance.CredentialedRestApi.UpdateSessionResultsViewable(Session.Identifier, !SessionResultsViewable, (object obj, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {

        ResultsNetworkActivityCount -= 1;
        if (error != null) {
          eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          eventPayload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
          eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
          eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
          EventLogger.Logger.LogEventPayload(eventPayload);
          InvokeEvent(resultsErrorCallback, new Exception("Could not change results settings."));
        } else {
          SessionResultsViewable = !SessionResultsViewable;
        }
      });
    }

    /// <summary>
    /// Same pattern as ToggleSessionResultsViewable, applied to the screenshot visibility flag.
    /// </summary>
    public void ToggleSessionQuestionScreenshotsViewable(Action<Exception> resultsErrorCallback) {
      ResultsNetworkActivityCount += 1;
      DependencyResolver.Instance.CredentialedRestApi.UpdateQuestionScreenshotsViewable(Session.Identifier, !SessionQuestionScreenshotsViewable, (object obj, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {

        ResultsNetworkActivityCount -= 1;
        if (error != null) {
          eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          eventPayload.CourseId = Course == null ? "missing" : Course.Identifier.ToString();
          eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
          eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_POLL;
          EventLogger.Logger.LogEventPayload(eventPayload);
          InvokeEvent(resultsErrorCallback, new Exception("Could not change results settings."));
        } else {
          SessionQuestionScreenshotsViewable = !SessionQuestionScreenshotsViewable;
        }
      });
    }
    /// <summary>
    /// Pushes the response count, the time and the last question's answer tallies to a connected
    /// station. It needs an answer adapter for the last question.
    /// </summary>
    private void UpdateBaseStationDisplay() {
      if (Gateway.Client.StationConnected && MostRecentQuestion != null) {
        PollingQuestionAnswerAdapter pollingQuestionAnswerAdapter = QuestionAnswerDictionary[MostRecentQuestion.Identifier];
        App.GatewayClient.pollingUpdateDisplay(CurrentQuestionResponseCount, CurrentQuestionPollingTimeElapsed.ToString("mm\\:ss"), MostRecentQuestion, pollingQuestionAnswerAdapter.QuestionAnswers);
      }
    }

    /// <summary>
    /// Adds the participants to the plain list and, in one AddRange, to the bound table, then
    /// raises the participant event and recounts once per batch. A null list is ignored.
    /// </summary>
    private void AddItemsToParticipantsCollection(List<Participant> added) {
      if (added != null) {
        Participants.AddRange(added);

        List<PollingParticipantsDataGridAdapter> adaptersToAdd = new List<PollingParticipantsDataGridAdapter>();
        foreach (Participant item in added) {
          adaptersToAdd.Add(new PollingParticipantsDataGridAdapter(item));
        }
        PollingParticipantsTableAdapterList.AddRange(adaptersToAdd);
        OnParticipantsCollectionChanged();
      }
    }

    /// <summary>
    /// Adapters are found by user id, and removal is batched into one RemoveRange followed by a
    /// single recount.
    /// </summary>
    private void RemoveItemsFromParticipantsCollection(List<Participant> removed) {
      if (removed != null && removed.Count > 0) {
        List<PollingParticipantsDataGridAdapter> adaptersToRemove = new List<PollingParticipantsDataGridAdapter>();
        foreach (Participant item in removed) {
          Participants.Remove(item);

          //Not enough info to construct a ParticipantsDataGridAdapter, so we have to resort to lookup
          adaptersToRemove.Add(PollingParticipantsTableAdapterList.FirstOrDefault(adapter => adapter.UserId == item.Identifier));
        }

        PollingParticipantsTableAdapterList.RemoveRange(adaptersToRemove);
        OnParticipantsCollectionChanged();
      }
    }

    /// <summary>
    /// Shared tail of every participant change: notify listeners, recompute ParticipantCount, then
    /// refresh the answered flags.
    /// </summary>
    private void OnParticipantsCollectionChanged() {
      InvokeEvent(ParticipantChangedEvent, Participants);
      UpdateParticipantCount();
      UpdateParticipantTable();
    }

    /// <summary>
    /// Runs after the first successful load of score settings. An active attendance session with an
    /// id triggers a second request for its details. Otherwise the checked-in list is cleared and
    /// the count set to null, so ParticipantCount falls back to connected participants. Errors are
    /// only logged and leave attendance state as it was.
    /// </summary>
    private void InitializeAttendanceState() {
      DependencyResolver.Instance.CredentialedRestApi.GetAttendanceStatusForCourse(Course.Identifier, (CourseAttendanceSessionStatusV1 courseAttendanceSessionStatusV1, Exception error, IReefEventLogNetworkErrorPayload payload) => {
        if (error != null) {
          payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
          EventLogger.Logger.LogEventPayload(payload);
          return;
        }
        if (courseAttendanceSessionStatusV1.Active && courseAttendanceSessionStatusV1.AttendanceId != null) {
          ISocketApi.GetAttendanceInfo((Guid) courseAttendanceSessionStatusV1.AttendanceId, (CourseAttendanceInfoResponseDataV1 courseAttendanceInfo, Exception error2, IReefEventLogNetworkErrorPayload payload2) => {
            if (error2 != null) {
              payload2.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
              EventLogger.Logger.LogEventPayload(payload2);
              return;
            }

            OnLastCourseAttendanceInfoUpdated(courseAttendanceInfo);
            InvokeEvent(CourseAttendanceInfoUpdatedEvent, courseAttendanceSessionStatusV1, courseAttendanceInfo);
          });

          return;
        }

        AttendingParticipantList.Clear();
        ActiveAttendanceParticipantCount = null;
        InvokeEvent(CourseAttendanceInfoUpdatedEvent, courseAttendanceSessionStatusV1, null);
      });
    }

    /// <summary>
    /// Rebuilds the checked-in list from scratch, counting only participants whose status is
    /// exactly Checked In: 3 participants with one checked in give 1. A null info gives 0.
    /// </summary>
    private void OnLastCourseAttendanceInfoUpdated(CourseAttendanceInfoResponseDataV1 courseAttendanceInfo) {
      AttendingParticipantList.Clear();
      if(courseAttendanceInfo != null) {
        foreach (var participant in courseAttendanceInfo.Participants) {
          if (participant.AttendanceStatus == "Checked In") {
            AttendingParticipantList.Add(participant.UserId);
          }
        }
      }
      ActiveAttendanceParticipantCount = AttendingParticipantList.Count;
    }
    #endregion

    #region FacilitatorSessionSocket Listeners
    private void ReefSocket_StateChanged(ReefSessionSocketState reefSessionSocketState) {
      Invoke(() => {
        // If the connection was invalid then we show an error window.
        if (!IsInitialized && reefSessionSocketState != ReefSessionSocketState.Open && reefSessionSocketState != ReefSessionSocketState.Connecting) {
          // Before initialization, every state other than Open or Connecting, including
          // Reconnecting and Closed, reports failure and skips the switch, so IsReconnecting is
          // not touched.
          InvokeEvent(SessionInializationFailedEvent, new Exception("Could not establish connection to the server"));
          return;
        }

        switch (reefSessionSocketState) {
          case ReefSessionSocketState.NotStarted:
            IsReconnecting = false;
            break;
          case ReefSessionSocketState.Closed:
            IsReconnecting = false;
            break;
          case ReefSessionSocketState.Open:
            IsReconnecting = false;
            // The first Open loads score settings before anything else. Only after they arrive is
            // the model marked initialized, the station told that a session started and attendance
            // loaded. A failure here raises SessionInializationFailedEvent, and IsInitialized
            // stays false.
            if (!IsInitialized) {
              DependencyResolver.Instance.CredentialedRestApi.GetSessionScoreSettings(Session.Identifier, (ScoreSettingsDataV1 scoreSettingsData, Exception error, IReefEventLogNetworkErrorPayload payload) => {
                if (error != null) {
                  InvokeEvent(SessionInializationFailedEvent, new Exception("Could not load session settings"));
                } else {
                  ScoreSettingsData = scoreSettingsData;

                  IsInitialized = true;

                  InvokeEvent(SessionInitializedEvent);
                  App.GatewayClient.PollingSessionStart(Session, Course, this.Profile.InstructorRemote);
                  InitializeAttendanceState();
                }
              });
            } else {
              // Later Open states follow a reconnect, so the history is refetched to catch up on
              // questions and to restart or stop the timer.
              RefreshQuestionHistory(null);
            }
            break;
          case ReefSessionSocketState.Error:
            IsReconnecting = false;
            InvokeEvent(SessionReconnectErrorEvent);
            break;
          case ReefSessionSocketState.Reconnecting:
            IsReconnecting = true;
            // The timer pauses while reconnecting; RefreshQuestionHistory restarts it on reopen if
            // the last question is still open.
            PollingQuestionTimer.Stop();
            break;
        }
      });
    }

    private void ReefSocket_SessionInitialized(Guid sessionId) {
      // The id is written into the existing Session object, so the Session setter and its
      // notifications do not run.
      Invoke(() => {
        // We don't need to hit the server for a sessionId.
        Session.Identifier = sessionId;
      });
    }

    /// <summary>
    /// Processes a batch of answer updates keyed by question id. Notifications are deferred: flags
    /// record what changed, and each collection is reassigned once at the end.
    /// </summary>
    private void ReefSocket_Response(Dictionary<Guid, AnswerUpdateBody> answerUpdateBodyMap) {
      Invoke(() => {

        bool participantProgressChanged = false;
        bool questionAnswerDictionaryChanged = false;
        foreach (Guid questionId in answerUpdateBodyMap.Keys) {
          //only process answers for the most reecently active question.
          QuestionV5 responseQuestion = SortedQuestions.FirstOrDefault(x => x.Identifier == questionId);
          // Updates for questions not in SortedQuestions are dropped.
          if (responseQuestion != null) {
            bool answeredQuestionIsRecentlyActive = true;
            if (responseQuestion.EndDate != null) {
              answeredQuestionIsRecentlyActive = false;
            }
            AnswerUpdateBody body = answerUpdateBodyMap[questionId];
            // Progress counts apply only when the body's question is the last question, whether
            // open or not. Bucket tallies apply only to questions whose EndDate is null.
            bool answeredQuestionIsCurrentlyActive = (MostRecentQuestion != null && MostRecentQuestion.Identifier == body.QuestionId);

            List<Participant> newParticipants = null;
            foreach (AnswerUpdateUser userAnswer in body.userAnswers) {
              //find any participants being added so we can update lists in bulk
              if (Participants.FirstOrDefault(p => p.Identifier == userAnswer.UserId) == null && AllKnownParticipantMap.ContainsKey(userAnswer.UserId)) {
                // A user who answers but is not in the live list is added only if a join for them
                // was seen earlier, through AllKnownParticipantMap; unknown ids are ignored.
                if (newParticipants == null) {
                  newParticipants = new List<Participant>();
                }
                newParticipants.Add(AllKnownParticipantMap[userAnswer.UserId]);
              }

              //snarf updated response counts
              if (answeredQuestionIsCurrentlyActive) {
                CurrentQuestionParticipantProgress[userAnswer.UserId] = userAnswer.UserAnswerCount;
                participantProgressChanged = true;

              }
            }
            //update participant list if there are new faces
            if (newParticipants != null) {
              // Participants are added per question before the next body is read, so a user
              // answering two questions in one batch is added once.
              AddItemsToParticipantsCollection(newParticipants);
            }

            //update target graded answers
            if (answeredQuestionIsRecentlyActive) {
              // For questions that have an adapter, bucket counts and graded points are replaced,
              // not merged.
              Dictionary<string, int> answers = GetAnswersFromBuckets(responseQuestion, body.QuestionAnswerBucket.Values);
              if (QuestionAnswerDictionary.ContainsKey(body.QuestionId)) {
                QuestionAnswerDictionary[body.QuestionId].QuestionAnswers = answers;
                QuestionAnswerDictionary[body.QuestionId].TargetPoints = body.TargetGradedAnswers;
                questionAnswerDictionaryChanged = true;
              }
            }
          }
        }

        if (participantProgressChanged) {
          CurrentQuestionParticipantProgress = CurrentQuestionParticipantProgress;
        }
        if (questionAnswerDictionaryChanged) {
          QuestionAnswerDictionary = QuestionAnswerDictionary;
        }
      });
    }

    /// <summary>
    /// Every reported participant is stored in AllKnownParticipantMap, replacing any earlier entry
    /// with the same id. Only those not already live are added, as one batch.
    /// </summary>
    private void ReefSocket_ParticipantJoined(List<Participant> participants) {
      Invoke(() => {
        List<Participant> newParticipants = new List<Participant>();
        foreach (Participant participant in participants) {
          if (Participants.FirstOrDefault(p => p.Identifier == participant.Identifier) == null) {
            //we'll add it to Participants later in bulk
            newParticipants.Add(participant);
          }
          AllKnownParticipantMap[participant.Identifier] = participant;
        }

        AllKnownParticipantMap = AllKnownParticipantMap;
        if (newParticipants != null) {
          AddItemsToParticipantsCollection(newParticipants);
        }
      });
    }

    /// <summary>
    /// Only participants found in the live list are removed, matched by id. AllKnownParticipantMap
    /// keeps them, so a later answer can bring them back.
    /// </summary>
    private void ReefSocket_ParticipantLeft(List<Participant> participants) {
      Invoke(() => {
        if (participants != null && participants.Count > 0) {
          List<Participant> particpantsToRemove = new List<Participant>();
          foreach (Participant participant in participants) {
            Participant removed = Participants.FirstOrDefault(p => p.Identifier == participant.Identifier);
            if (removed != null) {
              particpantsToRemove.Add(removed);

            }
          }
          RemoveItemsFromParticipantsCollection(particpantsToRemove);
        }
      });
    }

    /// <summary>
    /// Clearing the list and nulling the count makes ParticipantCount fall back to connected
    /// participants; listeners get an inactive status and no info.
    /// </summary>
    private void ReefSocket_AttendanceSessionEnded(Guid id) {
      Invoke(() => {
        AttendingParticipantList.Clear();
        ActiveAttendanceParticipantCount = null;
        var courseAttendanceSessionStatusV1 = new CourseAttendanceSessionStatusV1 {
          AttendanceId = id,
          Active = false,
          CourseId = Course.Identifier,
        };
        InvokeEvent(CourseAttendanceInfoUpdatedEvent, courseAttendanceSessionStatusV1, null);
      });
    }

    /// <summary>
    /// Each event is forwarded to listeners, but only attending users not yet listed are added, and
    /// an event with IsAttending false removes no one. The count is recomputed once per batch.
    /// </summary>
    private void ReefSocket_AttendanceSessionCheckIn(List<AttendanceSessionCheckInEvent> attendanceSessionCheckInEvents) {
      Invoke(() => {
        if (attendanceSessionCheckInEvents != null && attendanceSessionCheckInEvents.Count > 0) {
          var events = new List<AttendeesViewModel.AttendanceParticipantJoinEvent>();
          foreach (AttendanceSessionCheckInEvent eventData in attendanceSessionCheckInEvents) {

            if (!AttendingParticipantList.Contains(eventData.UserId) && eventData.IsAttending) {
              AttendingParticipantList.Add(eventData.UserId);
            }
            var formattedEvent = new AttendeesViewModel.AttendanceParticipantJoinEvent(
              Course.Identifier,
              eventData.AttendanceId,
              new AttendanceParticipantResponseV1(eventData));
            events.Add(formattedEvent);
          }
          ActiveAttendanceParticipantCount = AttendingParticipantList.Count;
          InvokeEvent(AttendanceParticipantJoinedEvent, events);
        }
      });
    }

    /// <summary>
    /// A new attendance session's details are fetched before the checked-in list is rebuilt and
    /// listeners are told it is active; a fetch error is only logged.
    /// </summary>
    private void ReefSocket_AttendanceSessionCreated(Guid id) {
      Invoke(() => {
        ISocketApi.GetAttendanceInfo(id, (CourseAttendanceInfoResponseDataV1 courseAttendanceInfo, Exception error, IReefEventLogNetworkErrorPayload payload) => {
          if (error != null) {
            payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
            EventLogger.Logger.LogEventPayload(payload);
            return;
          }

          OnLastCourseAttendanceInfoUpdated(courseAttendanceInfo);
          var courseAttendanceSessionStatusV1 = new CourseAttendanceSessionStatusV1 {
            AttendanceId = id,
            Active = true,
            CourseId = Course.Identifier,
          };
          InvokeEvent(CourseAttendanceInfoUpdatedEvent, courseAttendanceSessionStatusV1, courseAttendanceInfo);
        });
      });
    }
    #endregion

    #endregion
  }
}
