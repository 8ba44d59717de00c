/*
 * Drives a facilitator's quiz session, either live over a session socket or reopened from a saved
 * past session, and turns server data into bindable state for the quizzing, participants and
 * results windows. A live session starts with Initialize: it loads the full session state over
 * REST, fills the question and participant collections through SetupFromFullSessionState, and only
 * then connects the socket. Socket events are passed through Invoke and update the participant,
 * progress, submission and answer-bucket collections in place. Each collection is then reassigned
 * to itself so that its setter raises notifications and rebuilds the participant table. Grading
 * and feedback edits send copies of the data and apply them locally only when the call succeeds,
 * while the network counters keep the commands disabled until their calls return.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ReefClientAPI.Services.Implementations;
using ReefUI.Utilities;
using System.Reflection;

namespace Reef
{

    /// <summary>
    /// Setters here announce changes through the inherited OnPropertyChanged and InvokeEvent. Many
    /// setters skip the equality check, so the code can assign a collection to itself to push an
    /// in-place edit out to bindings and event subscribers.
    /// </summary>
    public class QuizzingSessionViewModel : Reef.Utilities.ObservableValidationObject
    {
        #region -- Properties ----------

        // Quizzing socket
        private FacilitatorSessionSocket facilitatorSessionSocket;
        /// <summary>
        /// Swapping the socket moves every handler registration from the old instance to the new
        /// one. Assigning the instance already held does nothing, and assigning null releases the
        /// old socket without attaching a new one. Dispose relies on that last case.
        /// </summary>
        private FacilitatorSessionSocket FacilitatorSessionSocket
        {
            get { return facilitatorSessionSocket; }
            set
            {
                if (facilitatorSessionSocket != value)
                {
                    if (facilitatorSessionSocket != null)
                    {
                        facilitatorSessionSocket.StateChanged -= ReefSocket_StateChanged;
                        facilitatorSessionSocket.SessionInitialized -= ReefSocket_SessionInitialized;
                        facilitatorSessionSocket.SubmitQuizEvent -= ReefSocket_SubmitQuizEvent;
                        facilitatorSessionSocket.Response -= ReefSocket_Response;
                        facilitatorSessionSocket.ParticipantJoined -= ReefSocket_ParticipantJoined;
                        facilitatorSessionSocket.ParticipantLeft -= ReefSocket_ParticipantLeft;
                        facilitatorSessionSocket.AttendanceSessionCreated -= ReefSocket_AttendanceSessionCreated;
                        facilitatorSessionSocket.AttendanceSessionCheckIn -= ReefSocket_AttendanceSessionCheckIn;
                        facilitatorSessionSocket.AttendanceSessionEnded -= ReefSocket_AttendanceSessionEnded;
                        // The outgoing socket is disposed only after all nine handlers are
                        // removed, so a late event from it can no longer reach this view model.
                        facilitatorSessionSocket.Dispose();
                    }
                    facilitatorSessionSocket = value;
                    if (facilitatorSessionSocket != null)
                    {
                        facilitatorSessionSocket.StateChanged += ReefSocket_StateChanged;
                        facilitatorSessionSocket.SessionInitialized += ReefSocket_SessionInitialized;
                        facilitatorSessionSocket.SubmitQuizEvent += ReefSocket_SubmitQuizEvent;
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
        /// <summary>
        /// Carries the socket-level calls: start, end and close of a quiz, grading updates,
        /// instructor feedback, the student feedback switch and attendance lookups. Session loading
        /// and question add or delete go through the REST service resolved from DependencyResolver.
        /// </summary>
        private IFacilitatorSocketApi ISocketApi { get; set; }

        /// <summary>
        /// Turns true on the first Open state from the socket and stays true afterwards.
        /// ReefSocket_StateChanged uses it to tell a failed first connection apart from later
        /// drops.
        /// </summary>
        public bool IsInitialized = false;

        /// <summary>
        /// Upper bound used by FeedbackCharacterCountRemainingText; the counter becomes visible
        /// once 900 of these characters are used.
        /// </summary>
        static public int MAX_FEEDBACK_CHARACTER_LIMIT = 1000;

        // == QUIZZING UI MODEL ====================================================

        // Descriptors
        private QuizzingSession session;
        /// <summary>
        /// No equality check, so assigning Session to itself still runs OnSessionChanged.
        /// ReefSocket_SessionInitialized uses this after it changes the identifier in place.
        /// </summary>
        public QuizzingSession Session
        {
            get { return session; }
            set
            {
                session = value;
                OnSessionChanged();
            }
        }

        ProfileV3 Profile { get; set; }


        public PastSession PastSession { get; set; }
        /// <summary>
        /// A session counts as saved exactly when the first constructor supplied a PastSession.
        /// That choice switches the title text, export, settings gating and which error event
        /// grading failures raise.
        /// </summary>
        public bool IsSavedSession { get { return !(PastSession == null); } }
        public CourseV7 CourseForSession { get; set; }

        private bool quizzingActive = false;
        /// <summary>
        /// Set true after a successful StartQuiz and false after a successful EndQuizConfirmed. It
        /// is one of the two flags that drive every "quiz started" dependent property and table
        /// row.
        /// </summary>
        public bool QuizzingActive
        {
            get { return quizzingActive; }
            set
            {
                if (quizzingActive != value)
                {
                    quizzingActive = value;
                    // Subscribers get true while a quiz is running or already finished, so the
                    // event tracks "started at least once" rather than this flag alone.
                    InvokeEvent(QuizzingStartedChangedEvent, (QuizzingActive || QuizzingComplete));
                    OnPropertyChanged(() => QuizzingActive);
                    OnPropertyChanged(() => SettingsAvailable);
                    OnPropertyChanged(() => ShowSubmittedQuizzes);
                    OnPropertyChanged(() => EndQuizAllowed);
                    OnPropertyChanged(() => QuestionEditToolbarEnabled);
                    OnPropertyChanged(() => IsSessionSettingsEnabled);

                    // Each table row carries a quiz-started flag, so the rows are rebuilt whenever
                    // the quiz phase changes.
                    UpdateParticipantV2Table();
                }
            }
        }

        private bool quizzingComplete;
        /// <summary>
        /// Set only by EndQuizConfirmed. Once true, StartQuizAllowed stays false and participants
        /// who leave are kept in AllJoinedParticipants.
        /// </summary>
        public bool QuizzingComplete
        {
            get { return quizzingComplete; }
            set
            {
                if (quizzingComplete != value)
                {
                    quizzingComplete = value;
                    InvokeEvent(QuizzingStartedChangedEvent, (QuizzingActive || QuizzingComplete));
                    OnPropertyChanged(() => QuizzingComplete);
                    OnPropertyChanged(() => ShowSubmittedQuizzes);
                    OnPropertyChanged(() => StartQuizAllowed);
                    OnPropertyChanged(() => QuestionEditToolbarEnabled);
                    OnPropertyChanged(() => IsSessionSettingsEnabled);

                    UpdateParticipantV2Table();
                }
            }
        }

        /// <summary>
        /// Holds the user ids currently checked in to the course attendance session, with no
        /// duplicates. Only its count is published, through ActiveAttendanceParticipantCount.
        /// </summary>
        private List<Guid> AttendingParticipantList { get; set; }
        private int? activeAttendanceParticipantCount = null;
        /// <summary>
        /// When not null, this count overrides the joined-participant count everywhere
        /// AllJoinedParticipantsCount is used. It is set back to null when no attendance session is
        /// active or one ends.
        /// </summary>
        public int? ActiveAttendanceParticipantCount
        {
            get { return activeAttendanceParticipantCount; }
            set
            {
                activeAttendanceParticipantCount = value;
                OnPropertyChanged(() => ActiveAttendanceParticipantCount);
                OnPropertyChanged(() => AllJoinedParticipantsCount);
            }
        }

        public int CurrentParticipantCount { get { return CurrentParticipants == null ? 0 : CurrentParticipants.Count; } }
        /// <summary>
        /// Example: with attendance active and 12 checked in, while 8 participants joined the quiz,
        /// this returns 12. Once attendance ends and the count is null, it returns 8.
        /// </summary>
        public int AllJoinedParticipantsCount
        {
            get
            {
                if (ActiveAttendanceParticipantCount != null)
                {
                    return (int)ActiveAttendanceParticipantCount;
                }
                else
                {
                    return AllJoinedParticipants == null ? 0 : AllJoinedParticipants.Count;
                }
            }
        }

        public int CurrentSubmittedQuizCount { get { return SubmittedParticipants == null ? 0 : SubmittedParticipants.Count; } }
        /// <summary>
        /// Example: 12 counted participants and 5 submitted give 7, the number passed to
        /// RequestEndQuizEvent when the end-quiz command runs.
        /// </summary>
        public int UnsubmittedQuizCount { get { return AllJoinedParticipantsCount - CurrentSubmittedQuizCount; } }

        private bool reconnecting;
        /// <summary>
        /// Raised as true on the socket's Reconnecting state and false on NotStarted, Closed, Error
        /// and Open. CancelReconnect acts only while this is true.
        /// </summary>
        public bool IsReconnecting
        {
            get { return reconnecting; }
            set
            {
                if (reconnecting != value)
                {
                    reconnecting = value;
                    InvokeEvent(ReconnectingWindowVisibleEvent, reconnecting);
                    OnPropertyChanged(() => IsReconnecting);
                }
            }
        }
        private bool IgnoreReconnectErrors { get; set; }

        private bool ignoreCloseEvents;
        /// <summary>
        /// Starts true in the constructor. ConfirmLeaveDanglingSession, CloseSessionConfirmed,
        /// CancelReconnect and the socket Error state clear it, and a rejected close sets it back
        /// to true.
        /// </summary>
        public bool IgnoreCloseEvents
        {
            get { return ignoreCloseEvents; }
            set
            {
                if (ignoreCloseEvents != value)
                {
                    ignoreCloseEvents = value;
                    OnPropertyChanged(() => IgnoreCloseEvents);
                }
            }
        }

        private bool ignoreInteraction;
        public bool IgnoreInteraction
        {
            get { return ignoreInteraction; }
            set
            {
                if (ignoreInteraction != value)
                {
                    ignoreInteraction = value;
                    OnPropertyChanged(() => IgnoreInteraction);
                }
            }
        }

        private bool expanded;
        public bool Expanded
        {
            get { return expanded; }
            set
            {
                if (expanded != value)
                {
                    expanded = value;
                    OnPropertyChanged(() => Expanded);
                }
            }
        }

        // windows pop up msg
        private bool quizzingOpen;
        /// <summary>
        /// The window-visibility flags all follow one pattern: notify bindings first, then raise
        /// the matching window event with the new value, and only when the value actually changes.
        /// </summary>
        public bool QuizzingOpen
        {
            get { return quizzingOpen; }
            set
            {
                if (quizzingOpen != value)
                {
                    quizzingOpen = value;
                    OnPropertyChanged(() => QuizzingOpen);
                    InvokeEvent(QuizzingWindowVisibleEvent, quizzingOpen);
                }
            }
        }

        private bool resultsOpen;
        public bool ResultsOpen
        {
            get { return resultsOpen; }
            set
            {
                if (resultsOpen != value)
                {
                    resultsOpen = value;
                    OnPropertyChanged(() => ResultsOpen);
                    InvokeEvent(ResultsWindowVisibleEvent, resultsOpen);
                }
            }
        }

        private bool participantsOpen;
        public bool ParticipantsOpen
        {
            get { return participantsOpen; }
            set
            {
                if (participantsOpen != value)
                {
                    participantsOpen = value;
                    OnPropertyChanged(() => ParticipantsOpen);
                    InvokeEvent(ParticipantsWindowVisibleEvent, participantsOpen);
                }
            }
        }

        private bool reconnectingWindowOpen;
        /// <summary>
        /// Raises the same ReconnectingWindowVisibleEvent that IsReconnecting raises, so either
        /// flag can open or close that window.
        /// </summary>
        public bool ReconnectingWindowOpen
        {
            get { return reconnectingWindowOpen; }
            set
            {
                if (reconnectingWindowOpen != value)
                {
                    reconnectingWindowOpen = value;
                    OnPropertyChanged(() => ReconnectingWindowOpen);
                    InvokeEvent(ReconnectingWindowVisibleEvent, reconnectingWindowOpen);
                }
            }
        }

        /// <summary>
        /// Settings are offered only while no quiz is running; unlike IsSessionSettingsEnabled it
        /// ignores network activity and completion.
        /// </summary>
        public bool SettingsAvailable { get { return !QuizzingActive; } }

        private TimeSpan pollingTime;
        private DispatcherTimer quizToolbarTimer;
        /// <summary>
        /// QuizToolbarTimer_Tick stops adding seconds once PollingTime reaches this cap.
        /// </summary>
        private static TimeSpan MAX_QUIZZING_TIME = new TimeSpan(0, 59, 59); // 59.59 mintes


        public string SessionName
        {
            // Returns a placeholder until a Session exists, so bindings have text before either
            // constructor assigns one.
            get { return Session == null ? "Session Name" : Session.Name; }
            set
            {
                // Changes are ignored while there is no Session. A real change re-notifies Session
                // and ResultsWindowTitleText too, because a saved session uses its name as the
                // results title.
                if ((Session != null) && (Session.Name != value))
                {
                    Session.Name = value;
                    OnPropertyChanged(() => Session);
                    OnPropertyChanged(() => SessionName);
                    OnPropertyChanged(() => ResultsWindowTitleText);
                }
            }
        }

        public bool ShowSubmittedQuizzes
        {
            get { return QuizzingComplete || QuizzingActive; }
        }

        public TimeSpan PollingTime
        {
            get { return pollingTime; }
            set
            {
                pollingTime = value;
                OnPropertyChanged(() => PollingTime);
                OnPropertyChanged(() => PollingTimeText);
            }
        }

        /// <summary>
        /// The minute digit count follows the value: 3 minutes 7 seconds shows "3:07", and 12
        /// minutes 5 seconds shows "12:05". The timer cap of 59:59 keeps hours out of the display.
        /// </summary>
        public string PollingTimeText
        {
            get
            {
                if (PollingTime.Minutes > 9)
                    return PollingTime.ToString(@"mm\:ss");
                else
                    return PollingTime.ToString(@"m\:ss");
            }
        }

        /// <summary>
        /// Replacing the timer stops the old one and moves the Tick handler to the new one; Dispose
        /// sets it to null to detach it.
        /// </summary>
        private DispatcherTimer QuizToolbarTimer
        {
            get { return quizToolbarTimer; }
            set
            {
                if (quizToolbarTimer != value)
                {
                    if (quizToolbarTimer != null)
                    {
                        quizToolbarTimer.Stop();
                        quizToolbarTimer.Tick -= QuizToolbarTimer_Tick;
                    }
                    quizToolbarTimer = value;
                    if (quizToolbarTimer != null)
                    {
                        quizToolbarTimer.Tick += QuizToolbarTimer_Tick;
                    }
                }
            }
        }

        /// <summary>
        /// True while a start-quiz or end-quiz call is outstanding; StartQuiz and EndQuizConfirmed
        /// raise the counter before the call and lower it in the callback.
        /// </summary>
        public bool QuizzingToolbarNetworkActivityInProgress { get { return QuizzingToolbarNetworkTaskCount > 0; } }

        private int quizzingToolbarNetworkTaskCount = 0;
        /// <summary>
        /// Every property that gates a toolbar or question-edit action is re-notified, so buttons
        /// disable as soon as a call begins and enable again when its callback lowers the count.
        /// </summary>
        public int QuizzingToolbarNetworkTaskCount
        {
            get { return quizzingToolbarNetworkTaskCount; }
            set
            {
                if (quizzingToolbarNetworkTaskCount != value)
                {
                    quizzingToolbarNetworkTaskCount = value;
                    OnPropertyChanged(() => QuizzingToolbarNetworkTaskCount);
                    OnPropertyChanged(() => StartQuizAllowed);
                    OnPropertyChanged(() => EndQuizAllowed);
                    OnPropertyChanged(() => QuizzingToolbarNetworkActivityInProgress);
                    OnPropertyChanged(() => CanAddQuestion);
                    OnPropertyChanged(() => CanDeleteSelectedQuestion);
                    OnPropertyChanged(() => IsSessionSettingsEnabled);
                }
            }
        }

        public bool StartQuizAllowed
        {
            // Starting needs no outstanding toolbar or question add/delete call and a quiz that
            // has not finished. A quiz that is already running does not by itself block this
            // property.
            get { return ((QuizzingToolbarNetworkTaskCount == 0) && (!QuizzingComplete) && !QuestionCountNetworkActivityInProgress); }
        }

        public bool EndQuizAllowed
        {
            // Ending needs a running quiz and no outstanding toolbar or question add/delete call.
            get { return ((QuizzingToolbarNetworkTaskCount == 0) && (QuizzingActive) && !QuestionCountNetworkActivityInProgress); }
        }

        private List<Guid> submittedParticipants;
        /// <summary>
        /// No equality check, so callers add ids in place and then assign the same list back to
        /// publish the counts and rebuild the table.
        /// </summary>
        public List<Guid> SubmittedParticipants
        {
            get { return submittedParticipants; }
            set
            {
                submittedParticipants = value;
                // Subscribers receive a snapshot built from an array, not the live list, so later
                // in-place edits do not change what they were handed; null becomes an empty
                // collection.
                InvokeEvent(SubmittedParticipantsUpdatedEvent, submittedParticipants != null ? new Collection<Guid>(submittedParticipants.ToArray()) : new Collection<Guid>());
                OnPropertyChanged(() => SubmittedParticipants);
                OnPropertyChanged(() => CurrentSubmittedQuizCount);
                OnPropertyChanged(() => UnsubmittedQuizCount);
                UpdateParticipantV2Table();
            }
        }

        private Dictionary<Guid, VoteProgress> currentParticipantProgress;
        /// <summary>
        /// Keyed by participant id, holding the answer count and whether the answers come from a
        /// clicker. UpdateParticipantV2Table reads it for both row progress and the weighted total.
        /// </summary>
        public Dictionary<Guid, VoteProgress> CurrentParticipantProgress
        {
            get { return currentParticipantProgress; }
            set
            {
                currentParticipantProgress = value;
                InvokeEvent(ParticipantProgressUpdatedEvent, currentParticipantProgress);
                OnPropertyChanged(() => CurrentParticipantProgress);
                UpdateParticipantV2Table();
            }
        }

        private Dictionary<Guid, Participant> currentParticipants;
        /// <summary>
        /// Participants present in the socket session right now, as opposed to everyone who joined.
        /// UpdateParticipantV2Table uses membership here for each row's in-session flag.
        /// </summary>
        public Dictionary<Guid, Participant> CurrentParticipants
        {
            get { return currentParticipants; }
            set
            {
                currentParticipants = value;
                InvokeEvent(ParticipantsUpdatedEvent, currentParticipants != null ? new Collection<Participant>(currentParticipants.Values.ToArray()) : new Collection<Participant>());
                OnPropertyChanged(() => CurrentParticipants);
                OnPropertyChanged(() => CurrentParticipantCount);
                UpdateParticipantV2Table();
            }
        }

        private Dictionary<Guid, Participant> allJoinedParticipants;
        /// <summary>
        /// Everyone who joined this session; entries are removed only before the quiz starts. Its
        /// count feeds AllJoinedParticipantsCount whenever no attendance count is set.
        /// </summary>
        public Dictionary<Guid, Participant> AllJoinedParticipants
        {
            get { return allJoinedParticipants; }
            set
            {
                allJoinedParticipants = value;
                InvokeEvent(AllParticipantsUpdatedEvent, allJoinedParticipants != null ? new Collection<Participant>(allJoinedParticipants.Values.ToArray()) : new Collection<Participant>());
                OnPropertyChanged(() => AllJoinedParticipants);
                OnPropertyChanged(() => AllJoinedParticipantsCount);
                OnPropertyChanged(() => UnsubmittedQuizCount);
                UpdateParticipantV2Table();
            }
        }

        public List<QuizzingParticipantsDataGridAdapter> allJoinedParticipantsV2TableAdapterList;
        /// <summary>
        /// The incoming list is sorted in place by participant name, ascending, before bindings are
        /// told, so assigning the same list again also re-sorts it.
        /// </summary>
        public List<QuizzingParticipantsDataGridAdapter> AllJoinedParticipantsV2TableAdapterList
        {
            get { return allJoinedParticipantsV2TableAdapterList; }
            set
            {
                allJoinedParticipantsV2TableAdapterList = value;
                allJoinedParticipantsV2TableAdapterList.Sort(new ParticipantNameComparerGeneric(ListSortDirection.Ascending));
                OnPropertyChanged(() => AllJoinedParticipantsV2TableAdapterList);
            }
        }


        private bool resultsWindowSlidePanelOpen = false;

        public string ResultsWindowTitleText
        {
            get
            {
                // A saved session shows its own name as the results title, while a live session
                // uses fixed text.
                if (IsSavedSession)
                {
                    return SessionName;
                }
                else
                {
                    return "Answers & Results";
                }
            }
        }

        /// <summary>
        /// Starts as the shared ExportModel instance; OpenExportSaveDialog calls that shared
        /// instance directly rather than this field.
        /// </summary>
        private ExportModel exportModel = Reef.ExportModel.Instance;
        public ExportModel ExportModel
        {
            get { return exportModel; }
            set { exportModel = value; }
        }
        public bool IsExportEnabled
        {
            get
            {
                return IsSavedSession;
            }
        }

        /// <summary>
        /// A saved session only waits for outstanding toolbar and question-count calls. A live
        /// session also locks settings once a quiz has started or finished.
        /// </summary>
        public bool IsSessionSettingsEnabled
        {
            get
            {
                return IsSavedSession ?
                    (!QuizzingToolbarNetworkActivityInProgress && !QuestionCountNetworkActivityInProgress) :
                    (!QuizzingActive && !QuizzingComplete && !QuizzingToolbarNetworkActivityInProgress && !QuestionCountNetworkActivityInProgress);
            }
        }

        public bool ResultsWindowSlidePanelOpen
        {
            get { return resultsWindowSlidePanelOpen; }
            set
            {
                if (resultsWindowSlidePanelOpen != value)
                {
                    resultsWindowSlidePanelOpen = value;
                    OnPropertyChanged(() => ResultsWindowSlidePanelOpen);
                    // This event carries no value; subscribers read ResultsWindowSlidePanelOpen
                    // for the new state.
                    InvokeEvent(ResultsWindowSlidePanelOpenChangedEvent);
                }
            }
        }

        // Results
        public string TotalQuestionString { get { return (AllQuestions == null) ? "Total Questions: ?" : "Total Questions: " + AllQuestions.Count; } }

        private Dictionary<Guid, QuizzingQuestionAnswerGraphAdapter> questionAnswerDictionary;
        /// <summary>
        /// Keyed by question id, one graph adapter per question holding correct answers, scores and
        /// answer counts. With no equality check, self-assignment is the way callers re-notify all
        /// grading-dependent properties after changing an adapter.
        /// </summary>
        private Dictionary<Guid, QuizzingQuestionAnswerGraphAdapter> QuestionAnswerDictionary
        {
            get { return questionAnswerDictionary; }
            set
            {
                questionAnswerDictionary = value;
                OnPropertyChanged(() => QuestionAnswerDictionary);
                OnPropertyChanged(() => SortedQuestionAdapterList);
                OnPropertyChanged(() => SelectedQuestionIsGraded);
                OnPropertyChanged(() => SelectedQuestionAnswerGraphAdapter);
                OnPropertyChanged(() => AnyQuestionIsGraded);
                OnPropertyChanged(() => AllQuestionsGraded);
                OnPropertyChanged(() => StudentFeedbackIsEnabled);
            }
        }
        private Dictionary<Guid, string> questionFeedbackDictionary;
        /// <summary>
        /// Mirrors each question's InstructorFeedback by id and is rebuilt on every SortedQuestions
        /// assignment; only AnyQuestionHasFeedback reads it.
        /// </summary>
        private Dictionary<Guid, string> QuestionFeedbackDictionary
        {
            get { return questionFeedbackDictionary; }
            set
            {
                questionFeedbackDictionary = value;
                OnPropertyChanged(() => QuestionFeedbackDictionary);
                OnPropertyChanged(() => AnyQuestionHasFeedback);
            }
        }

        private Dictionary<Guid, QuestionV5> allQuestions;
        /// <summary>
        /// Callers always pass a new dictionary, because the setter runs only when the reference
        /// changes; editing the existing dictionary in place would publish nothing.
        /// </summary>
        public Dictionary<Guid, QuestionV5> AllQuestions
        {
            get { return allQuestions; }
            set
            {
                // The selection is captured by id before replacement because the new dictionary
                // usually holds new QuestionV5 objects, so the old instance would no longer match.
                if (allQuestions != value)
                {
                    // keep track of old selection
                    Guid? prevSelectedQuestionId = null;
                    if (SelectedQuestion != null)
                    {
                        prevSelectedQuestionId = SelectedQuestion.Identifier;
                    }

                    allQuestions = value;

                    List<QuestionV5> sortedQuestions = new List<QuestionV5>();
                    if (allQuestions != null)
                    {
                        sortedQuestions = new List<QuestionV5>(allQuestions.Values);
                        sortedQuestions.Sort(new QuestionComparer());
                        SortedQuestions = sortedQuestions;

                        TryReselectPreviousQuestion(prevSelectedQuestionId);
                    }
                    else
                    {
                        // With no questions the selection is cleared, while SortedQuestions and
                        // the feedback mirror keep their previous contents.
                        SelectedQuestion = null;
                    }
                    OnPropertyChanged(() => AllQuestions);
                    OnPropertyChanged(() => SelectedQuestionFeedbackText);
                    OnPropertyChanged(() => TotalQuestionString);
                    OnPropertyChanged(() => CanDeleteSelectedQuestion);
                }
            }
        }
        // Grab/refresh the sorted version of AllQuestions, doesn't need a special setter/getter
        private List<QuestionV5> sortedQuestions;
        /// <summary>
        /// Expects a non-null list. Each assignment also rebuilds QuestionFeedbackDictionary from
        /// the questions it contains.
        /// </summary>
        public List<QuestionV5> SortedQuestions
        {
            get { return sortedQuestions; }
            set
            {
                sortedQuestions = value;

                // get question feedback, too
                Dictionary<Guid, string> questionFeedback = new Dictionary<Guid, string>();
                // A later question with a duplicate identifier would overwrite the earlier entry,
                // because the dictionary is written by key.
                foreach (var q in sortedQuestions)
                {
                    questionFeedback[q.Identifier] = q.InstructorFeedback;
                }
                QuestionFeedbackDictionary = questionFeedback;

                OnPropertyChanged(() => SortedQuestions);
                OnPropertyChanged(() => PrevQuestionSelectable);
                OnPropertyChanged(() => NextQuestionSelectable);
                OnPropertyChanged(() => SortedQuestionAdapterList);
            }
        }
        /// <summary>
        /// Computed fresh on each read from SortedQuestions and QuestionAnswerDictionary, so it is
        /// re-notified whenever either of them changes.
        /// </summary>
        public List<QuizzingQuestionResultsListAdapter> SortedQuestionAdapterList
        {
            get
            {
                // save off old selection if its set
                Guid? prevSelectedQuestionId = null;
                if(SelectedQuestion != null)
                {
                    prevSelectedQuestionId = SelectedQuestion.Identifier;
                }

                List<QuizzingQuestionResultsListAdapter> sortedQuestionAdapterList = new List<QuizzingQuestionResultsListAdapter>();
                foreach (var q in SortedQuestions)
                {
                    bool graded = false;
                    // A question with no graph adapter is shown as ungraded rather than skipped.
                    if (QuestionAnswerDictionary.ContainsKey(q.Identifier))
                    {
                        var ad = QuestionAnswerDictionary[q.Identifier];
                        graded = ad.IsGraded;
                    }

                    QuizzingQuestionResultsListAdapter adapter = new QuizzingQuestionResultsListAdapter(q, graded);
                    sortedQuestionAdapterList.Add(adapter);
                }

                // Rebuilding the list can make the bound list control lose its selection, so
                // re-selection by id is queued through Invoke instead of run inline.
                Invoke(new Action(() =>
                {
                    TryReselectPreviousQuestion(prevSelectedQuestionId);
                }));

                return sortedQuestionAdapterList;
            }
        }
        private QuestionV5 selectedQuestion;
        /// <summary>
        /// Only a different instance counts as a change. The handler updates SelectedQuestionIndex,
        /// and that update sets the same instance back, so it stops there.
        /// </summary>
        public QuestionV5 SelectedQuestion
        {
            get { return selectedQuestion; }
            set
            {
                if (selectedQuestion != value)
                {
                    selectedQuestion = value;
                    OnSelectedQuestionChanged();
                }
            }
        }
        private int selectedQuestionIndex;
        /// <summary>
        /// Two-way link with the bound list: a valid index from the view selects the question at
        /// that position in SortedQuestions. A -1, such as IndexOf returns for a question not in
        /// the list, updates the index but leaves SelectedQuestion as it is.
        /// </summary>
        public int SelectedQuestionIndex
        {
            get { return selectedQuestionIndex; }
            set
            {
                // This is set to -1 if no question is selected (on new session)
                if (selectedQuestionIndex != value)
                {
                    selectedQuestionIndex = value;
                    OnPropertyChanged(() => SelectedQuestionIndex);
                }
                // The range check keeps an out-of-range index from the view from throwing when it
                // reaches the SortedQuestions indexer.
                if ((selectedQuestionIndex >= 0) && (selectedQuestionIndex < SortedQuestions.Count))
                {
                    SelectedQuestion = SortedQuestions[selectedQuestionIndex];
                }
            }
        }
        public bool SelectedQuestionIsGraded
        {
            get
            {
                // False whenever nothing is selected or the selected question has no adapter, so
                // the results view treats it as ungraded.
                return ((SelectedQuestion != null) && (QuestionAnswerDictionary != null) && (QuestionAnswerDictionary.ContainsKey(SelectedQuestion.Identifier)) && (QuestionAnswerDictionary[SelectedQuestion.Identifier].IsGraded));
            }
        }

        /// <summary>
        /// An empty or missing adapter dictionary counts as "no question graded".
        /// </summary>
        public bool AnyQuestionIsGraded
        {
            get
            {
                if (QuestionAnswerDictionary == null || QuestionAnswerDictionary.Count == 0)
                    return false;

                foreach (var qa in QuestionAnswerDictionary.Values)
                {
                    if (qa.IsGraded)
                        return true;
                }
                return false;
            }
        }

        public bool AnyQuestionHasFeedback
        {
            get
            {
                if (QuestionFeedbackDictionary != null)
                {
                    foreach (var fb in QuestionFeedbackDictionary.Values)
                    {
                        if (!string.IsNullOrWhiteSpace(fb))
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// An empty dictionary gives false, not true, so with zero questions
        /// StudentFeedbackIsEnabled stays off.
        /// </summary>
        public bool AllQuestionsGraded
        {
            get
            {
                if (QuestionAnswerDictionary == null || QuestionAnswerDictionary.Count == 0)
                    return false;

                bool allGraded = true;
                foreach (var qa in QuestionAnswerDictionary.Values)
                {
                    if (!qa.IsGraded)
                    {
                        allGraded = false;
                        break;
                    }
                }
                return allGraded;
            }
        }

        /// <summary>
        /// One shared placeholder built with null arguments, returned instead of null so graph
        /// bindings always have an adapter object.
        /// </summary>
        private static readonly QuizzingQuestionAnswerGraphAdapter EmptyQuestionAnswerAdapter = new QuizzingQuestionAnswerGraphAdapter(null, null);

        /// <summary>
        /// Falls back to the shared empty adapter when nothing is selected or the selected id has
        /// no entry.
        /// </summary>
        public QuizzingQuestionAnswerGraphAdapter SelectedQuestionAnswerGraphAdapter
        {
            get
            {
                if (SelectedQuestion != null && QuestionAnswerDictionary != null && QuestionAnswerDictionary.ContainsKey(SelectedQuestion.Identifier))
                    return QuestionAnswerDictionary[SelectedQuestion.Identifier];
                return EmptyQuestionAnswerAdapter;
            }
        }

        private int questionCountNetworkActivityCount = 0;

        /// <summary>
        /// Grading controls are disabled while a question add or delete is outstanding, because
        /// that call rebuilds every adapter.
        /// </summary>
        public bool GradingIsEnabled
        {
            get { return !QuestionCountNetworkActivityInProgress; }
        }

        /// <summary>
        /// Needs at least two questions and a selection that is not first. A selection missing from
        /// SortedQuestions gives IndexOf -1, which also returns false.
        /// </summary>
        public bool PrevQuestionSelectable
        {
            get
            {
                if (SelectedQuestion == null)
                    return false;
                if (SortedQuestions == null || SortedQuestions.Count <= 1)
                    return false;
                int selectedQuestionIndex = SortedQuestions.IndexOf(SelectedQuestion);
                return selectedQuestionIndex > 0;
            }
        }

        /// <summary>
        /// Example: with 4 sorted questions, the selection at index 3 gives false and index 2 gives
        /// true.
        /// </summary>
        public bool NextQuestionSelectable
        {
            get
            {
                if (SelectedQuestion == null)
                    return false;
                if (SortedQuestions == null || SortedQuestions.Count <= 1)
                    return false;
                int selectedQuestionIndex = SortedQuestions.IndexOf(SelectedQuestion);
                return selectedQuestionIndex < (SortedQuestions.Count - 1);
            }
        }

        public bool QuestionCountNetworkActivityInProgress { get { return QuestionCountNetworkActivityCount > 0; } }
        /// <summary>
        /// Raised by AddQuestion and DeleteSelectedQuestion for the duration of their REST calls.
        /// It blocks starting, ending, grading, settings and further question edits.
        /// </summary>
        public int QuestionCountNetworkActivityCount
        {
            get { return questionCountNetworkActivityCount; }
            set
            {
                if (questionCountNetworkActivityCount != value)
                {
                    questionCountNetworkActivityCount = value;
                    OnPropertyChanged(() => QuestionCountNetworkActivityCount);
                    OnPropertyChanged(() => QuestionCountNetworkActivityInProgress);
                    OnPropertyChanged(() => CanAddQuestion);
                    OnPropertyChanged(() => CanDeleteSelectedQuestion);
                    OnPropertyChanged(() => StartQuizAllowed);
                    OnPropertyChanged(() => EndQuizAllowed);
                    OnPropertyChanged(() => IsSessionSettingsEnabled);
                    OnPropertyChanged(() => GradingIsEnabled);
                }
            }
        }

        /// <summary>
        /// Adding inserts relative to the selected question, so a selection is required as well as
        /// idle network counters.
        /// </summary>
        public bool CanAddQuestion
        {
            get { return SelectedQuestion != null && !QuizzingToolbarNetworkActivityInProgress && !QuestionCountNetworkActivityInProgress; }
        }

        /// <summary>
        /// Deleting is refused while only one question remains, so this path never removes the last
        /// question.
        /// </summary>
        public bool CanDeleteSelectedQuestion
        {
            get { return AllQuestions != null && AllQuestions.Count > 1 && SelectedQuestion != null && !QuizzingToolbarNetworkActivityInProgress && !QuestionCountNetworkActivityInProgress; }
        }

        /// <summary>
        /// Questions can only be edited in a live session before any quiz has started.
        /// </summary>
        public bool QuestionEditToolbarEnabled
        {
            get { return !IsSavedSession && !QuizzingActive && !QuizzingComplete; }
        }

        private bool screenShareWarningIsShowing = false;

        /// <summary>
        /// Cleared by DismissScreenShareWarning, which also saves the never-warn choice to the user
        /// settings when that flag is set.
        /// </summary>
        public bool ScreenShareWarningIsShowing
        {
            get { return screenShareWarningIsShowing; }
            set
            {
                if (screenShareWarningIsShowing != value)
                {
                    screenShareWarningIsShowing = value;
                    OnPropertyChanged(() => ScreenShareWarningIsShowing);
                }
            }
        }

        // a stored value designated by the user, whether he wanted to be warned again or not
        public bool NeverWarnScreenShareAgain { get; set; }

        private bool studentsGetFeedbackAfterQuiz = false;
        /// <summary>
        /// No equality check, so restoring the old value after a failed toggle still notifies the
        /// bound control and resets it.
        /// </summary>
        public bool StudentsGetFeedbackAfterQuiz
        {
            get { return studentsGetFeedbackAfterQuiz; }
            set
            {
                studentsGetFeedbackAfterQuiz = value;
                OnPropertyChanged(() => StudentsGetFeedbackAfterQuiz);
            }
        }

        /// <summary>
        /// Students can be offered graded feedback only when every question is graded and no
        /// grading call is outstanding.
        /// </summary>
        public bool StudentFeedbackIsEnabled
        {
            get
            {
                return AllQuestionsGraded && !ResultsNetworkActivityInProgress;
            }
        }

        /// <summary>
        /// Example: at 899 characters the counter is hidden; at 900 it appears and reads "100
        /// characters left".
        /// </summary>
        public bool FeedbackCharacterCountIsVisible
        {
            get
            {
                return FeedbackCurrentCharacterCount >= 900;
            }
        }

        private int feedbackCurrentCharacterCount = 0;

        /// <summary>
        /// Kept in step with the selected question's stored feedback by OnSelectedQuestionChanged;
        /// the view may also set it while the user is typing.
        /// </summary>
        public int FeedbackCurrentCharacterCount
        {
            get { return feedbackCurrentCharacterCount; }
            set
            {
                if (feedbackCurrentCharacterCount != value)
                {
                    feedbackCurrentCharacterCount = value;
                    OnPropertyChanged(() => FeedbackCurrentCharacterCount);
                    OnPropertyChanged(() => FeedbackCharacterCountRemainingText);
                    OnPropertyChanged(() => FeedbackCharacterCountIsVisible);
                }
            }
        }

        /// <summary>
        /// Example: 999 used gives "1 character left" and 950 gives "50 characters left". Counts
        /// above the limit produce negative numbers.
        /// </summary>
        public string FeedbackCharacterCountRemainingText
        {
            get
            {
                int remaining = MAX_FEEDBACK_CHARACTER_LIMIT - FeedbackCurrentCharacterCount;
                if (remaining == 1)
                    return remaining + " character left";
                return remaining + " characters left";
            }
        }

        /// <summary>
        /// Reads the feedback from AllQuestions by id, not from the SelectedQuestion object, so it
        /// shows the server's copy once SetInstructorFeedback replaces that entry.
        /// </summary>
        public string SelectedQuestionFeedbackText
        {
            get
            {
                if (SelectedQuestion != null && AllQuestions != null && AllQuestions.ContainsKey(SelectedQuestion.Identifier))
                {
                    if (AllQuestions[SelectedQuestion.Identifier].InstructorFeedback != null)
                        return AllQuestions[SelectedQuestion.Identifier].InstructorFeedback;
                }
                return "";
            }
        }

        private int resultsNetworkActivityCount = 0;

        /// <summary>
        /// Counts outstanding grading, feedback and feedback-toggle calls; while above zero,
        /// StudentFeedbackIsEnabled is false.
        /// </summary>
        private int ResultsNetworkActivityCount
        {
            get { return resultsNetworkActivityCount; }
            set
            {
                if (resultsNetworkActivityCount != value)
                {
                    resultsNetworkActivityCount = value;
                    OnPropertyChanged(() => ResultsNetworkActivityCount);
                    OnPropertyChanged(() => ResultsNetworkActivityInProgress);
                    OnPropertyChanged(() => StudentFeedbackIsEnabled);
                }
            }
        }

        public bool ResultsNetworkActivityInProgress { get { return ResultsNetworkActivityCount > 0; } }
        #endregion

        #region -- Events ----------

        /// <summary>
        /// Raised once, on the first Open state from the socket, after IsInitialized has been set.
        /// </summary>
        public event Action SessionInitializedEvent;

        /// <summary>
        /// Raised when loading the session state fails in Initialize, or when the socket reports a
        /// state other than Open or Connecting before the first Open.
        /// </summary>
        public event Action<Exception> SessionInializationFailedEvent;

        public event Action OpenSettingsAction;
        public event Action OpenQuizSettingsAction;

        public event Action<Exception> ErrorEvent;
        public event Action<Exception> SavedSessionErrorEvent;

        /// <summary>
        /// Arguments are the unsubmitted quiz count and whether nobody is counted as joined.
        /// Raising it does not end the quiz; EndQuizConfirmed does that.
        /// </summary>
        public event Action<int, bool> RequestEndQuizEvent;
        public event Action RequestCloseSessionEvent;
        public event Action CloseSessionFailedEvent;

        public event Action ReconnectFailedEvent;

        /// <summary>
        /// Arguments are the weighted progress so far and the weighted total from
        /// UpdateParticipantV2Table; the receiver turns them into a percentage.
        /// </summary>
        public event Action<int, int> ParticipantsProgressPercentUpdatedEvent;

        public event Action<bool> QuizzingWindowVisibleEvent;

        public event Action<bool> ResultsWindowVisibleEvent;

        public event Action<bool> ParticipantsWindowVisibleEvent;

        public event Action<bool> ReconnectingWindowVisibleEvent;

        public event Action ResultsWindowSlidePanelOpenChangedEvent;

        public event Action ShowClickerWarningDialogEvent;

        /// <summary>
        /// The second argument is null whenever no attendance session is active or the one that was
        /// active has ended.
        /// </summary>
        public event Action<CourseAttendanceSessionStatusV1, CourseAttendanceInfoResponseDataV1> CourseAttendanceInfoUpdatedEvent;
        public event Action<List<AttendeesViewModel.AttendanceParticipantJoinEvent>> AttendanceParticipantJoinedEvent;

        /// <summary>
        /// These three events carry snapshots copied from the collections at the time they were
        /// raised.
        /// </summary>
        public event Action<ICollection<Participant>> ParticipantsUpdatedEvent;
        public event Action<Collection<Participant>> AllParticipantsUpdatedEvent;
        public event Action<Collection<Guid>> SubmittedParticipantsUpdatedEvent;
        public event Action<Dictionary<Guid, VoteProgress>> ParticipantProgressUpdatedEvent;

        /// <summary>
        /// Carries true while a quiz is active or complete, from both quiz-phase setters.
        /// </summary>
        public event Action<bool> QuizzingStartedChangedEvent;
        public event Action<int> TotalQuizQuestionCountChangedEvent;

        #endregion


        #region -- Constructors ------------

        /// <summary>
        /// Reopens a saved session. No socket is attached here, so only REST and socket-API calls
        /// made through ISocketApi are available, and IsSavedSession is true.
        /// </summary>
        public QuizzingSessionViewModel(PastSession p, IFacilitatorSocketApi iSocketApi, CourseV7 course, ProfileV3 profile) : this()
        {
            this.PastSession = p;
            ISocketApi = iSocketApi;
            // The session keeps the saved session's identifier, which every grading, export and
            // question call sends to the server.
            Session = new QuizzingSession(PastSession.Identifier);
            Session.Name = p.Name;
            CourseForSession = course;
            Profile = profile;
        }

        /// <summary>
        /// Builds a live session around an already created socket. Initialize must still be called
        /// to load state and connect it.
        /// </summary>
        public QuizzingSessionViewModel(FacilitatorSessionSocket facilitatorSessionSocket, IFacilitatorSocketApi iSocketApi,
                                        CourseAttendanceInfoResponseDataV1 courseAttendanceInfo, QuizzingSession quizzingSession,
                                        CourseV7 course, ProfileV3 profile)
            : this()
        {
            ISocketApi = iSocketApi;
            // Assigning through the property subscribes all socket handlers before any state is
            // loaded.
            FacilitatorSessionSocket = facilitatorSessionSocket;
            Session = quizzingSession;
            CourseForSession = course;
            Profile = profile;

            // Seeds the checked-in list from the attendance data passed in. A null argument still
            // sets ActiveAttendanceParticipantCount, to 0.
            OnLastCourseAttendanceInfoUpdated(courseAttendanceInfo);
        }

        /// <summary>
        /// The constructors above run this one first, so commands, flags, timer and empty
        /// collections exist before they assign sessions or sockets.
        /// </summary>
        public QuizzingSessionViewModel()
        {
            // Commands are created first because the later property assignments raise
            // notifications that views may bind against.
            InitializeCommands();

            // initialize state
            IsReconnecting = false;
            Expanded = true;
            ResultsWindowSlidePanelOpen = true;
            IgnoreCloseEvents = true;
            ScreenShareWarningIsShowing = false;

            // Polling time starts at zero; the one-second timer created next is only started by a
            // successful StartQuiz.
            PollingTime = new TimeSpan(0, 0, 0);

            // Quiz pollingTime toolbar
            QuizToolbarTimer = new DispatcherTimer() { Interval = new TimeSpan(0, 0, 1) };

            // initialize 'sets' to empty ones
            // dont update the observables here
            CurrentParticipants = new Dictionary<Guid, Participant>();
            // While Session is still null, each of these assignments reaches
            // UpdateParticipantV2Table and returns at its guard.
            AllJoinedParticipants = new Dictionary<Guid, Participant>();
            SubmittedParticipants = new List<Guid>();
            CurrentParticipantProgress = new Dictionary<Guid, VoteProgress>();
            QuestionAnswerDictionary = new Dictionary<Guid, QuizzingQuestionAnswerGraphAdapter>();
            QuestionFeedbackDictionary = new Dictionary<Guid, string>();

            // Results
            AllQuestions = new Dictionary<Guid, QuestionV5>();
            // Assigned last in the constructor, which is fine because no setter above reads the
            // attendance list.
            AttendingParticipantList = new List<Guid>();
        }
        #endregion

        #region --- Commands ---------------
        public RelayCommand ToggleExpandedCommand { get; private set; }
        public RelayCommand StartQuizCommand { get; private set; }
        public RelayCommand EndQuizCommand { get; private set; }
        public RelayCommand SettingsCommand { get; private set; }
        public RelayCommand DismissScreenShareWarningCommand { get; private set; }
        public RelayCommand SelectPrevQuestionCommand { get; private set; }
        public RelayCommand SelectNextQuestionCommand { get; private set; }
        public RelayCommand ToggleStudentGradedFeedbackCommand { get; private set; }
        public RelayCommand OpenExportSaveDialogCommand { get; private set; }
        public RelayCommand OpenQuizSettingsCommand { get; private set; }
        public RelayCommand ShowPromptOrAddQuestionCommand { get; private set; }
        public RelayCommand DeleteSelectedQuestionCommand { get; private set; }

        // Initialize the commands
        protected void InitializeCommands()
        {
            // Each command has only an execute action, so the methods guard themselves with the
            // matching Allowed or Selectable properties where needed.
            ToggleExpandedCommand = new RelayCommand(ToggleExpanded);
            StartQuizCommand = new RelayCommand(StartQuiz);
            EndQuizCommand = new RelayCommand(EndQuizRequested);
            SettingsCommand = new RelayCommand(SettingsPressed);
            DismissScreenShareWarningCommand = new RelayCommand(DismissScreenShareWarning);
            SelectPrevQuestionCommand = new RelayCommand(SelectPrevQuestion);
            SelectNextQuestionCommand = new RelayCommand(SelectNextQuestion);
            ToggleStudentGradedFeedbackCommand = new RelayCommand(ToggleStudentGradedFeedback);
            OpenExportSaveDialogCommand = new RelayCommand(OpenExportSaveDialog);
            OpenQuizSettingsCommand = new RelayCommand(OpenQuizSettings);
            ShowPromptOrAddQuestionCommand = new RelayCommand(ShowPromptOrAddQuestion);
            DeleteSelectedQuestionCommand = new RelayCommand(DeleteSelectedQuestion);
        }

        private void ToggleExpanded(object param)
        {
            Expanded = !Expanded;
        }

        /// <summary>
        /// Tells the server to start the quiz for this session. Only after it succeeds does the
        /// local state switch to active and the polling clock restart.
        /// </summary>
        private void StartQuiz(object ignore)
        {
            // Raising the counter before the call disables start and end until the callback lowers
            // it, whether or not the call succeeded.
            QuizzingToolbarNetworkTaskCount++;

            ISocketApi.StartQuiz(Session.Identifier, (result, error, eventPayload) =>
            {
                QuizzingToolbarNetworkTaskCount--;

                // On failure the flags and timer are left untouched, so the quiz still appears not
                // started.
                if (error != null)
                {
                    eventPayload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    eventPayload.CourseId = CourseForSession == null ? "missing" : CourseForSession.Identifier.ToString();
                    eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
                    eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    EventLogger.Logger.LogEventPayload(eventPayload);
                    InvokeEvent(ErrorEvent, new Exception("Could not start quiz."));
                    return;
                }

                // quiz started

                // update gateway
                // need to sleep here briefly so the samples for both input types have a chance to get sent off and processed,
                // before showing up inside of quizzingUpdateDisplay (enables graphs to show up for fast double-taps)
                if (Reef.Gateway.Client.StationConnected)
                {
                    // The question count is narrowed to ushort for the gateway;
                    // ShowPromptOrAddQuestion warns before a quiz grows past 99 questions while it
                    // is connected.
                    App.GatewayClient.QuizStart(Session, (ushort)AllQuestions.Count);
                    System.Threading.Thread.Sleep(50);
                    App.GatewayClient.quizzingUpdateDisplay();
                }

                // The order here is: raise QuizzingActive (which also rebuilds the table), reset
                // the clock to 0:00, then start it ticking.
                QuizzingActive = true;
                PollingTime = new TimeSpan(0, 0, 0);
                QuizToolbarTimer.Start();

            });
        }

        /// <summary>
        /// Only raises the request, with the unsubmitted count and whether nobody is counted; the
        /// actual end call is in EndQuizConfirmed.
        /// </summary>
        private void EndQuizRequested(object ignore)
        {
            InvokeEvent(RequestEndQuizEvent, UnsubmittedQuizCount, AllJoinedParticipantsCount == 0);
        }

        public void SettingsPressed(object param)
        {
            InvokeEvent(OpenSettingsAction);
        }

        /// <summary>
        /// The never-warn choice is written into the local settings before the server call, and the
        /// spinner covers the time until the callback returns.
        /// </summary>
        public void DismissScreenShareWarning(object ignore)
        {
            ScreenShareWarningIsShowing = false;
            if (NeverWarnScreenShareAgain == true)
            {
                // The whole settings object is sent, so any other pending local changes to it go
                // to the server too.
                UserAccountData.Instance.Settings.ResultsWarningMessageHidden = true;
                SpinnerIsActive = true;
                NetworkRequestCallback<object> callback = (obj, err, payload) =>
                {
                    SpinnerIsActive = false;
                    if (err != null)
                    {
                        payload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                        payload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
                        payload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                        payload.CourseId = CourseForSession == null ? "missing" : CourseForSession.Identifier.ToString();
                        EventLogger.Logger.LogEventPayload(payload);
                        InvokeEvent(ErrorEvent, new Exception("Could not update user setting."));
                    }
                };
                Reef.Services.DependencyResolver.Instance.CredentialedRestApi.UpdateSettings(UserAccountData.Instance.Settings, callback);
            }
        }

        /// <summary>
        /// Moves one step back in SortedQuestions order; the guard returns early when there is no
        /// selection, fewer than two questions, or the first question is selected.
        /// </summary>
        public void SelectPrevQuestion(object ignore)
        {
            if (PrevQuestionSelectable == false)
                return;

            int index = SortedQuestions.IndexOf(SelectedQuestion);
            SelectedQuestion = SortedQuestions[index - 1];
        }

        public void SelectNextQuestion(object ignore)
        {
            if (NextQuestionSelectable == false)
                return;

            int index = SortedQuestions.IndexOf(SelectedQuestion);
            SelectedQuestion = SortedQuestions[index + 1];
        }

        /// <summary>
        /// Exports only this session, in the three named formats. It uses the quiz's name, course
        /// and end date when the session has a quiz.
        /// </summary>
        public void OpenExportSaveDialog(object ignore)
        {
            var supportedFormats = new[] { "gradebooks", "reef", "lms" };
            var sessionIds = new List<Guid> { Session.Identifier };

            // Without a quiz the course id is the empty Guid, the title falls back to the session
            // name, and the date is the current time.
            var courseId = Session.Quiz == null ? new Guid() : Session.Quiz.CourseId;

            Reef.ExportModel.Instance.GetSupportedFormatsAndExport(supportedFormats, Session.Quiz == null ? Session.Name : Session.Quiz.Name, courseId, sessionIds, Session.Quiz?.EndDate ?? DateTime.Now);
        }

        public void OpenQuizSettings(object ignore)
        {
            InvokeEvent(OpenQuizSettingsAction);
        }


        #endregion

        #region --- Close/Cleanup ----------
        /// <summary>
        /// Disconnects the socket first, then releases it through the property, which removes its
        /// handlers and disposes it; dropping the timer stops it and detaches Tick.
        /// </summary>
        public override void Dispose()
        {
            if (FacilitatorSessionSocket != null)
            {
                FacilitatorSessionSocket.Disconnect();
                FacilitatorSessionSocket = null;
            }
            // Setting the timer to null stops ticking even if a quiz is still running.
            QuizToolbarTimer = null;
        }
        #endregion

        #region ------- V2 Table ---------

        /// <summary>
        /// Rebuilds one row per joined participant and raises the weighted progress pair. It runs
        /// after almost every participant, submission, progress or phase change.
        /// </summary>
        public void UpdateParticipantV2Table()
        {
            // Rows and totals need the question count from Session.Quiz, so nothing is built until
            // SetupFromFullSessionState has created the quiz.
            if ((Session == null) || (Session.Quiz == null) || (CurrentParticipants == null) || (AllJoinedParticipants == null) || (SubmittedParticipants == null) || (CurrentParticipantProgress == null))
                return;

            var allJoinedParticipantsAdapter_Tmp = new List<QuizzingParticipantsDataGridAdapter>();

            // calculate some weighted percentage based on clickers vs everyone else
            int clientParticipantCount = 0, clickerParticipantCount = 0;
            // App participants get one extra unit for the submit step, while clickers only answer
            // questions, so the two kinds are counted separately.
            foreach (var participantProgress in CurrentParticipantProgress.Values)
            {
                if (participantProgress.IsVoteFromClicker)
                    clickerParticipantCount++;
                else
                    clientParticipantCount++;
            }

            // very last bit of progress is waiting on users who are joined, but havent voted yet
            clientParticipantCount += AllJoinedParticipants.Count - CurrentParticipantProgress.Count;

            // Example with 5 questions: 2 app voters, 1 clicker voter and 1 joined participant
            // with no votes give 3 client units and 1 clicker, so the total is 6*3 + 5*1 = 23.
            int totalProgress = ((Session.Quiz.NumberOfQuestions + 1) * clientParticipantCount) + (Session.Quiz.NumberOfQuestions * clickerParticipantCount);

           

            var participants = AllJoinedParticipants.Values;
            int progress = 0;
            
            // quizStarted does not change between rows, but it is read for each row and passed to
            // that row's adapter.
            foreach (var participant in participants)
            {
                bool quizStarted = (QuizzingActive || QuizzingComplete);
                bool submitted = SubmittedParticipants.Contains(participant.Identifier);
                int progressCounter = 0;
                bool isClicker = false;
                if (CurrentParticipantProgress.ContainsKey(participant.Identifier))
                {
                    VoteProgress vp = CurrentParticipantProgress[participant.Identifier];
                    progressCounter = vp.Votes;
                    isClicker = vp.IsVoteFromClicker;
                }
                bool inReefSessionList = CurrentParticipants.ContainsKey(participant.Identifier);
                if (isClicker && progressCounter == Session.Quiz.NumberOfQuestions)
                {
                    //Clickers don't have to opt to submit the quiz after answering all questions.
                    //Therefore, they do not get deleted from Current Participant list after they are done
                    //and we have to manually handle that ourselves here.
                    inReefSessionList = false; 
                }
                
                var participantAnswerAdapter = new QuizzingParticipantsDataGridAdapter(participant, quizStarted, submitted, isClicker, progressCounter,
                    Session.Quiz.NumberOfQuestions, inReefSessionList, OnParticipantProgressChanged);

                allJoinedParticipantsAdapter_Tmp.Add(participantAnswerAdapter);

                // Continuing the example, a submitted app user adds 6, an app user with 3 answers
                // adds 3, a clicker with 2 answers adds 2 and the silent joiner adds 0, giving 11
                // of 23.
                if (submitted)
                {
                    progress += Session.Quiz.NumberOfQuestions + 1;
                }
                else
                {
                    progress += progressCounter;
                }
            }

            AllJoinedParticipantsV2TableAdapterList = allJoinedParticipantsAdapter_Tmp;

            // The rows are replaced, and sorted by name, before subscribers get the new progress
            // pair.
            InvokeEvent(ParticipantsProgressPercentUpdatedEvent, progress, totalProgress);
        }

        #endregion

        #region Reset/Close Session/Cancel

        /// <summary>
        /// Tells the server to end the quiz. On success it stops the gateway quiz, switches the
        /// phase flags and freezes the polling clock at its last value.
        /// </summary>
        public void EndQuizConfirmed()
        {
            QuizzingToolbarNetworkTaskCount++;

            ISocketApi.EndQuiz(Session.Identifier, (result, error, eventPayload) =>
            {
                QuizzingToolbarNetworkTaskCount--;

                if (error != null)
                {
                    eventPayload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    eventPayload.CourseId = CourseForSession == null ? "missing" : CourseForSession.Identifier.ToString();
                    eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
                    eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    EventLogger.Logger.LogEventPayload(eventPayload);
                    InvokeEvent(ErrorEvent, new Exception("Could not end quiz."));
                    return;
                }

                App.GatewayClient.QuizStop(Session);

                // Active is cleared before Complete is set, so QuizzingStartedChangedEvent fires
                // false and then true during this step.
                QuizzingActive = false;
                QuizzingComplete = true;

                QuizToolbarTimer.Stop();
            });
        }

        /// <summary>
        /// Disconnects without asking the server to close the session, after clearing
        /// IgnoreCloseEvents.
        /// </summary>
        public void ConfirmLeaveDanglingSession()
        {
            // Allow socket close and go to offline mode
            IgnoreCloseEvents = false;
            FacilitatorSessionSocket.Disconnect();
        }

        /// <summary>
        /// Asks the server to close the session and disconnects only once it agrees. The socket's
        /// Closed state then raises RequestCloseSessionEvent.
        /// </summary>
        public void CloseSessionConfirmed()
        {
            IgnoreCloseEvents = false;

            ISocketApi.CloseSession(Session.Identifier, (result, error, eventPayload) =>
            {
                if (error != null)
                {
                    eventPayload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    eventPayload.CourseId = CourseForSession == null ? "missing" : CourseForSession.Identifier.ToString();
                    eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
                    eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    EventLogger.Logger.LogEventPayload(eventPayload);
                    // A rejected close puts IgnoreCloseEvents back to true and leaves the socket
                    // connected.
                    IgnoreCloseEvents = true;
                    InvokeEvent(CloseSessionFailedEvent);
                    return;
                }

                FacilitatorSessionSocket.Disconnect();
            });
        }

        /// <summary>
        /// Does nothing unless a reconnect is in progress. Otherwise it raises the close request,
        /// and the handler of that event is left to close the session.
        /// </summary>
        public void CancelReconnect()
        {
            if (IsReconnecting)
            {
                IgnoreCloseEvents = false;

                // need to remove websocket event handlers before sending request to close the session
                InvokeEvent(RequestCloseSessionEvent);
            }
        }
        #endregion

        #region --- Results grading ---------

        /// <summary>
        /// With a previous id: select the question that now carries that id, else the first sorted
        /// question, else nothing. Without a previous id the selection is left alone.
        /// </summary>
        private void TryReselectPreviousQuestion(Guid? prevSelectedQuestionId)
        {
            // Re-select 
            // There might be updated models, so grab some things again (and select the existing question if exists)
            if (prevSelectedQuestionId != null)
            {
                if (allQuestions.ContainsKey(prevSelectedQuestionId.Value))
                {
                    this.SelectedQuestion = allQuestions[prevSelectedQuestionId.Value];
                    this.SelectedQuestionIndex = SortedQuestions.IndexOf(SelectedQuestion);
                }
                else if (sortedQuestions.Count > 0)
                {
                    // The previously selected question no longer exists, so the selection falls
                    // back to the first one in sorted order.
                    this.SelectedQuestion = sortedQuestions.ElementAt(0);
                }
                else
                {
                    this.SelectedQuestion = null;
                }
            }
        }

        /// <summary>
        /// Toggles one answer as correct for the selected question and keeps its score in step. The
        /// adapter changes only after the server accepts the update.
        /// </summary>
        public void ToggleCorrectAnswerForSelectedQuestion(string answer)
        {
            // Passed from the view's question-answer button, marking/un-marking something as the answer to a question
            var q = SelectedQuestion;

            // Working copies let a rejected update leave the adapter exactly as it was; a selected
            // question without an adapter entry throws KeyNotFoundException here.
            var correctAnswers = new List<string>(QuestionAnswerDictionary[q.Identifier].CorrectAnswers);
            var scores = new Dictionary<string, float>(QuestionAnswerDictionary[q.Identifier].QuestionScore);

            if (correctAnswers.Contains(answer))
            {
                correctAnswers.Remove(answer);
                // Example with PointsPerQuestions 10: un-marking an answer scored 10 resets it to
                // 0, while a hand-set score such as 4 is kept.
                if (scores.ContainsKey(answer) && scores[answer] == Session.Quiz.PointsPerQuestions)
                {
                    scores[answer] = 0;
                }
            }
            else
            {
                correctAnswers.Add(answer);
                // Marking an answer correct gives it the default points only if it had no score or
                // 0, so a hand-set score of 4 survives.
                if (!scores.ContainsKey(answer) || scores[answer] == 0)
                {
                    scores[answer] = Session.Quiz.PointsPerQuestions;
                }
            }


            ResultsNetworkActivityCount++;

            ISocketApi.UpdateQuestion(q.Identifier, correctAnswers, scores, null, (result, error, eventPayload) =>
            {
                ResultsNetworkActivityCount--;

                if (error != null)
                {
                    eventPayload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    eventPayload.CourseId = CourseForSession == null ? "missing" : CourseForSession.Identifier.ToString();
                    eventPayload.QuestionId = q == null ? "missing" : q.Identifier.ToString();
                    eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
                    eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    EventLogger.Logger.LogEventPayload(eventPayload);
                    // On failure, update the UI to reflect the answer having not been changed
                    QuestionAnswerDictionary = QuestionAnswerDictionary;
                    if (IsSavedSession)
                        InvokeEvent(SavedSessionErrorEvent, new Exception("Could not change answer."));
                    else
                        InvokeEvent(ErrorEvent, new Exception("Could not change answer."));
                    return;
                }
                // The captured question is updated even if the selection moved meanwhile, then the
                // dictionary is reassigned to itself to refresh every grading binding.
                QuestionAnswerDictionary[q.Identifier].CorrectAnswers = correctAnswers;
                QuestionAnswerDictionary[q.Identifier].QuestionScore = scores;
                QuestionAnswerDictionary = QuestionAnswerDictionary;
            });
        }

        /// <summary>
        /// Returns the stored score for one answer of the selected question; an answer with no
        /// score entry throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        public float GetScoreForSelectedQuestion(string answer)
        {
            var score = new Dictionary<string, float>(QuestionAnswerDictionary[SelectedQuestion.Identifier].QuestionScore);
            return score[answer];
        }

        /// <summary>
        /// Sets one answer's score for the selected question and sends the whole score map, keeping
        /// the correct-answer list unchanged.
        /// </summary>
        public void SetScoreForSelectedQuestion(string answer, float score)
        {
            // The score is clamped to 0..999 before sending: -5 becomes 0 and 1200 becomes 999.
            score = Math.Max(score, 0);
            score = Math.Min(score, 999);
            var q = SelectedQuestion;
            var scores = new Dictionary<string, float>(QuestionAnswerDictionary[q.Identifier].QuestionScore);
            scores[answer] = score;
            ResultsNetworkActivityCount++;
            // Null is passed for the correct answers because only scores change here.
            ISocketApi.UpdateQuestion(q.Identifier, null, scores, null, (result, error, eventPayload) =>
            {
                ResultsNetworkActivityCount--;

                if (error != null)
                {
                    eventPayload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    eventPayload.CourseId = CourseForSession == null ? "missing" : CourseForSession.Identifier.ToString();
                    eventPayload.QuestionId = q == null ? "missing" : q.Identifier.ToString();
                    eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
                    eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    EventLogger.Logger.LogEventPayload(eventPayload);

                    // On failure, update the UI to reflect the answer having not been changed
                    QuestionAnswerDictionary = QuestionAnswerDictionary;

                    if (IsSavedSession)
                        InvokeEvent(SavedSessionErrorEvent, new Exception("Could not change answer."));
                    else
                        InvokeEvent(ErrorEvent, new Exception("Could not change answer."));
                    return;
                }
                QuestionAnswerDictionary[q.Identifier].QuestionScore = scores;
                QuestionAnswerDictionary = QuestionAnswerDictionary;
            });

        }

        /// <summary>
        /// Saves the instructor's feedback text for the selected question and replaces that
        /// question with the server's returned copy. Null text is ignored without a call.
        /// </summary>
        public void SetInstructorFeedback(string feedback)
        {
            if (feedback == null)
            {
                return;
            }

            ResultsNetworkActivityCount++;
            // The id is captured now because the selection can change before the callback runs.
            var selectedQuestionId = SelectedQuestion.Identifier;

            ISocketApi.SetInstructorFeedback(feedback, SelectedQuestion, (obj, error, eventPayload) =>
            {
                ResultsNetworkActivityCount--;
                if (error != null)
                {
                    eventPayload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    eventPayload.CourseId = CourseForSession == null ? "missing" : CourseForSession.Identifier.ToString();
                    eventPayload.QuestionId = selectedQuestionId.ToString();
                    eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
                    eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    EventLogger.Logger.LogEventPayload(eventPayload);

                    // reset all questions, so that the textbox gets forced to update to the last value
                    AllQuestions = new Dictionary<Guid, QuestionV5>(AllQuestions);
                    if (IsSavedSession)
                    { InvokeEvent(SavedSessionErrorEvent, new Exception("Could not set feedback.")); }
                    else
                    { InvokeEvent(ErrorEvent, new Exception("Could not set feedback.")); }
                    return;
                }

                // A new dictionary is required because the AllQuestions setter only reacts to a
                // new reference; it then re-sorts, rebuilds the feedback mirror and reselects by
                // id.
                var allQuestionsResponse = new Dictionary<Guid, QuestionV5>(AllQuestions);
                allQuestionsResponse[selectedQuestionId] = obj;

                // reset all questions
                AllQuestions = allQuestionsResponse;
            });
        }

        /// <summary>
        /// Checks CanAddQuestion, then, if the gateway reports a connection, asks for confirmation
        /// instead of adding once the quiz would pass 99 questions (99 existing gives 100).
        /// </summary>
        public void ShowPromptOrAddQuestion(object ignore)
        {
            if (!CanAddQuestion)
            {
                return;
            }

            // if not connected, just add the question
            if (App.GatewayClient.RefreshedConnectedState() && (AllQuestions.Count + 1 > 99))
            {
                InvokeEvent(ShowClickerWarningDialogEvent);
                return;
            }

            AddQuestion();
        }

        /// <summary>
        /// Needs a selected question, which CanAddQuestion guarantees when entered through
        /// ShowPromptOrAddQuestion. The server returns the full new session state, which replaces
        /// every collection.
        /// </summary>
        public void AddQuestion()
        {
            // The number is read before the call because SetupFromFullSessionState below moves the
            // selection to the first question.
            int previousSelectedQuestionNumber = SelectedQuestion.QuestionNumber;

            QuestionCountNetworkActivityCount++;
            var prevSelectedQuestion = this.SelectedQuestion;

            this.SpinnerIsActive = true;

            Reef.Services.DependencyResolver.Instance.CredentialedRestApi.AddQuestions(SelectedQuestion, Session.Identifier, (obj, err, payload) =>
            {
                this.SpinnerIsActive = false;

                QuestionCountNetworkActivityCount--;
                if (err != null)
                {
                    payload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    payload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
                    payload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    payload.CourseId = CourseForSession == null ? "missing" : CourseForSession.Identifier.ToString();
                    payload.QuestionId = prevSelectedQuestion == null ? "missing" : prevSelectedQuestion.Identifier.ToString();
                    EventLogger.Logger.LogEventPayload(payload);
                    InvokeEvent(ErrorEvent, new Exception("Could not add question."));
                    return;
                }

                FullSessionState fullSessionState = obj;
                // update the session
                SetupFromFullSessionState(fullSessionState);

                QuestionV5 foundQuestion = null;
                // Selects the question numbered one past the previous selection, for example 3
                // leads to 4. If none exists, the selection stays on the first question chosen by
                // the setup.
                foreach (var fsQuestion in fullSessionState.Questions)
                {
                    if (fsQuestion.QuestionNumber == previousSelectedQuestionNumber + 1)
                    {
                        foundQuestion = fsQuestion;
                        break;
                    }
                }

                if (foundQuestion != null)
                {
                    SelectedQuestion = foundQuestion;
                    return;
                }
            });
        }

        /// <summary>
        /// Deletes the selected question, reloads the session state returned by the server and
        /// keeps the selection near where it was.
        /// </summary>
        public void DeleteSelectedQuestion(object ignore)
        {
            if (!CanDeleteSelectedQuestion)
            {
                return;
            }

            int previousSelectedQuestionNumber = SelectedQuestion.QuestionNumber;

            QuestionCountNetworkActivityCount++;
            var prevSelectedQuestion = this.SelectedQuestion;

            this.SpinnerIsActive = true;
            Reef.Services.DependencyResolver.Instance.CredentialedRestApi.DeleteQuizQuestion(SelectedQuestion, Session.Identifier, (obj, err, payload) =>
            {
                this.SpinnerIsActive = false;
                QuestionCountNetworkActivityCount--;
                if (err != null)
                {
                    payload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    payload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
                    payload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    payload.CourseId = CourseForSession == null ? "missing" : CourseForSession.Identifier.ToString();
                    payload.QuestionId = prevSelectedQuestion == null ? "missing" : prevSelectedQuestion.Identifier.ToString();
                    EventLogger.Logger.LogEventPayload(payload);
                    InvokeEvent(ErrorEvent, new Exception("Could not delete question."));
                    return;
                }

                FullSessionState newState = obj;
                SetupFromFullSessionState(newState);

                QuestionV5 foundQuestion = null;
                // The question that now has the deleted question's number is selected, so deleting
                // 3 of 5 selects the new question 3.
                foreach (var fsQuestion in newState.Questions)
                {
                    if (fsQuestion.QuestionNumber == previousSelectedQuestionNumber)
                    {
                        foundQuestion = fsQuestion;
                        break;
                    }
                }

                if (foundQuestion != null)
                {
                    SelectedQuestion = foundQuestion;
                }
                else if (newState.Questions.Count > 0)
                {
                    // When no question has that number, as when the last of 5 is deleted, the last
                    // entry of the returned list is selected.
                    SelectedQuestion = newState.Questions[newState.Questions.Count - 1];
                }

            });
        }

        /// <summary>
        /// Flips whether students see graded feedback after the quiz. The flag changes locally only
        /// once the server confirms it.
        /// </summary>
        public void ToggleStudentGradedFeedback(object ignore)
        {
            var feedbackEnabled = StudentsGetFeedbackAfterQuiz;

            ResultsNetworkActivityCount++;

            ISocketApi.SetStudentFeedbackEnabled(Session.Identifier, !feedbackEnabled, (result, err, eventPayload) =>
            {
                ResultsNetworkActivityCount--;
                if (err != null)
                {
                    eventPayload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    eventPayload.CourseId = CourseForSession == null ? "missing" : CourseForSession.Identifier.ToString();
                    eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
                    eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    EventLogger.Logger.LogEventPayload(eventPayload);
                    // The captured value is reassigned on failure; because that setter always
                    // notifies, a toggle control that flipped ahead of the server is put back.
                    StudentsGetFeedbackAfterQuiz = feedbackEnabled;
                    if (IsSavedSession)
                        InvokeEvent(SavedSessionErrorEvent, new Exception("Could not update student feedback preference."));
                    else
                        InvokeEvent(ErrorEvent, new Exception("Could not update student feedback preference."));
                    return;
                }
                StudentsGetFeedbackAfterQuiz = !feedbackEnabled;
            });
        }

        #endregion

        #region --- instance methods ---------
        /// <summary>
        /// Needs the socket from the live constructor. The socket is connected only inside the
        /// success callback, so socket events never arrive before the questions and quiz exist.
        /// </summary>
        public void Initialize()
        {
            this.SpinnerIsActive = true;

            // Get session's state first, before connecting
            Reef.Services.DependencyResolver.Instance.CredentialedRestApi.LoadFullSessionState(Session.Identifier, (obj, error, eventPayload) =>
            {
                this.SpinnerIsActive = false;

                if (error != null)
                {
                    eventPayload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    eventPayload.CourseId = CourseForSession == null ? "missing" : CourseForSession.Identifier.ToString();
                    eventPayload.SessionId = Session == null ? "missing" : Session.Identifier.ToString();
                    eventPayload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    EventLogger.Logger.LogEventPayload(eventPayload);
                    InvokeEvent(SessionInializationFailedEvent, new Exception("Could not load session settings"));

                    return;
                }

                SetupFromFullSessionState(obj);

                // Only open session socket if state loaded successfully
                FacilitatorSessionSocket.Connect();
            });
        }

        /// <summary>
        /// The order matters: questions and adapters first, then participants, then the feedback
        /// flag and the default selection, and Session.Quiz last, so the final OnSessionChanged
        /// builds the table with the new question count.
        /// </summary>
        public void SetupFromFullSessionState(FullSessionState state)
        {
            SetupFromSessionStateQuestions(state.Questions);
            SetupFromSessionStateParticipants(state.Participants);



            StudentsGetFeedbackAfterQuiz = state.SessionInfo.ResultsViewable;

            // Picks the first entry in dictionary order, not in sorted order, as the default
            // selection.
            SelectedQuestion = AllQuestions.Values.FirstOrDefault();

            // update session name and quiz forthcoming info

            if (Session != null)
            {
                // Replaces the quiz built from the previous state, and reports its question count
                // to subscribers.
                Session.Quiz = ReefQuiz.ReefQuizFromSessionState(state);
                InvokeEvent(TotalQuizQuestionCountChangedEvent, Session.Quiz.NumberOfQuestions);
            }

            // Runs even when Session is null; the table rebuild inside it then returns early.
            OnSessionChanged();
        }

        /// <summary>
        /// Builds fresh question and adapter dictionaries and swaps them in, so the AllQuestions
        /// setter always sees a new reference and republishes.
        /// </summary>
        private void SetupFromSessionStateQuestions(List<QuestionV5> stateQuestions)
        {
            // Construct new question and response sets based on the session state

            // loading questions stuff
            var newQuestionsDictionary = new Dictionary<Guid, QuestionV5>();
            var newQuestionsAnswerAdapterDictionary = new Dictionary<Guid, QuizzingQuestionAnswerGraphAdapter>();

            // rebuild these from scratch anyway
            foreach (var q in stateQuestions)
            {
                newQuestionsDictionary[q.Identifier] = q;

                // The adapter gets OnQuestionAnswerChanged as its callback, which republishes the
                // whole adapter dictionary whenever one adapter reports a change.
                newQuestionsAnswerAdapterDictionary[q.Identifier] = new QuizzingQuestionAnswerGraphAdapter(q, OnQuestionAnswerChanged);

                // set correct answers
                newQuestionsAnswerAdapterDictionary[q.Identifier].CorrectAnswers = q.CorrectAnswerData;
                // Questions without scoring or answer buckets keep whatever defaults the adapter
                // constructor sets.
                if (q.AnswerScoring != null)
                {
                    var scoreDict = new Dictionary<string, float>();
                    foreach (var scoring in q.AnswerScoring)
                    {
                        scoreDict[scoring.AnswerKey] = scoring.AnswerScore;
                    }
                    newQuestionsAnswerAdapterDictionary[q.Identifier].QuestionScore = scoreDict;
                }

                // set question answers
                if (q.QuestionAnswerBuckets != null)
                {
                    var answerDict = new Dictionary<string, int>();
                    foreach (var bucket in q.QuestionAnswerBuckets.Values)
                    {
                        answerDict[bucket.BucketLabel] = bucket.CountValue;
                    }
                    newQuestionsAnswerAdapterDictionary[q.Identifier].QuestionAnswers = answerDict;
                }
            }

            // replace properties to fire events
            AllQuestions = newQuestionsDictionary;
            // Questions are swapped in before adapters, so for a moment the adapter dictionary
            // still holds the previous adapters.
            QuestionAnswerDictionary = newQuestionsAnswerAdapterDictionary;
        }

        /// <summary>
        /// Merges participant progress and submissions from the server state into the existing
        /// collections; entries for participants not listed are kept.
        /// </summary>
        private void SetupFromSessionStateParticipants(List<SessionStateParticipant> stateParticipants)
        {
            // loading participant stuff
            // rebuild these from scratch anyway
            foreach (var p in stateParticipants)
            {
                // State data has no clicker flag, so every loaded participant counts as an app
                // participant until a socket response says otherwise.
                CurrentParticipantProgress[p.Identifier] = new VoteProgress(p.QuestionsAnswered, false);
                CurrentParticipantProgress = CurrentParticipantProgress;
                // The Contains check keeps a submitted id from being listed twice when the state
                // is loaded again.
                if (p.QuizSubmitted && !SubmittedParticipants.Contains(p.Identifier))
                {
                    SubmittedParticipants.Add(p.Identifier);
                    SubmittedParticipants = SubmittedParticipants;
                }
            }
        }

        /// <summary>
        /// Keeps the index, the feedback counter and every selection-dependent property in step
        /// with the new selection.
        /// </summary>
        public void OnSelectedQuestionChanged()
        {
            // Setting the index writes the same question object back into SelectedQuestion, which
            // returns at its equality check, so the cycle stops.
            SelectedQuestionIndex = SortedQuestions.IndexOf(selectedQuestion);

            if (SelectedQuestion != null && SelectedQuestion.InstructorFeedback != null)
            {
                FeedbackCurrentCharacterCount = SelectedQuestion.InstructorFeedback.Length;
            }
            else
            {
                FeedbackCurrentCharacterCount = 0;
            }

            OnPropertyChanged(() => SelectedQuestion);
            OnPropertyChanged(() => PrevQuestionSelectable);
            OnPropertyChanged(() => NextQuestionSelectable);
            OnPropertyChanged(() => QuestionHeaderString);
            OnPropertyChanged(() => SelectedQuestionIsGraded);
            OnPropertyChanged(() => SelectedQuestionFeedbackText);
            OnPropertyChanged(() => SelectedQuestionAnswerGraphAdapter);
            OnPropertyChanged(() => CanAddQuestion);
            OnPropertyChanged(() => CanDeleteSelectedQuestion);
        }

        /// <summary>
        /// Empty when nothing is selected; otherwise it uses the question's own number, for example
        /// "Question 4".
        /// </summary>
        public string QuestionHeaderString
        {
            get { return ((SelectedQuestion == null) ? "" : "Question " + SelectedQuestion.QuestionNumber); }
        }

        /// <summary>
        /// Self-assignment makes the setter re-notify all grading and graph properties.
        /// </summary>
        public void OnQuestionAnswerChanged()
        {
            QuestionAnswerDictionary = QuestionAnswerDictionary;
        }
        /// <summary>
        /// Self-assignment re-sorts the rows by name and re-notifies the table binding.
        /// </summary>
        public void OnParticipantProgressChanged()
        {
            AllJoinedParticipantsV2TableAdapterList = AllJoinedParticipantsV2TableAdapterList;
        }

        #endregion

        #region --- Events --------

        /// <summary>
        /// The table rebuild is here because the session's quiz supplies the question count that
        /// every row and total depends on.
        /// </summary>
        private void OnSessionChanged()
        {
            OnPropertyChanged(() => Session);
            OnPropertyChanged(() => SessionName);
            OnPropertyChanged(() => ResultsWindowTitleText);

            UpdateParticipantV2Table();
        }


        #region Attendance
        /// <summary>
        /// Runs once, after the first socket Open. It asks for the course's attendance status and,
        /// if a session is active, loads its participants. Failures are only logged.
        /// </summary>
        private void InitializeAttendanceState()
        {
            Reef.Services.DependencyResolver.Instance.CredentialedRestApi.GetAttendanceStatusForCourse(CourseForSession.Identifier, (courseAttendanceSessionStatusV1, error, payload) =>
            {
                if (error != null)
                {
                    payload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    EventLogger.Logger.LogEventPayload(payload);
                    return;
                }

                // An active attendance session without an id is treated the same as no session.
                if (courseAttendanceSessionStatusV1.Active && courseAttendanceSessionStatusV1.AttendanceId != null)
                {
                    ISocketApi.GetAttendanceInfo((Guid)courseAttendanceSessionStatusV1.AttendanceId, (courseAttendanceInfo, error2, payload2) =>
                    {
                        if (error2 != null)
                        {
                            payload2.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                            EventLogger.Logger.LogEventPayload(payload2);
                            return;
                        }

                        OnLastCourseAttendanceInfoUpdated(courseAttendanceInfo);
                        InvokeEvent(CourseAttendanceInfoUpdatedEvent, courseAttendanceSessionStatusV1, courseAttendanceInfo);
                    });
                }
                else
                {
                    // No active attendance: the list is emptied and the override count set to
                    // null, so the joined-participant count is used again.
                    AttendingParticipantList.Clear();
                    ActiveAttendanceParticipantCount = null;
                    InvokeEvent(CourseAttendanceInfoUpdatedEvent, courseAttendanceSessionStatusV1, null);
                }
            });
        }

        /// <summary>
        /// Rebuilds the checked-in list from a full attendance snapshot and publishes its size; a
        /// null snapshot yields a count of 0, not null.
        /// </summary>
        private void OnLastCourseAttendanceInfoUpdated(CourseAttendanceInfoResponseDataV1 courseAttendanceInfo)
        {
            AttendingParticipantList.Clear();

            if (courseAttendanceInfo != null)
            {
                foreach (var participant in courseAttendanceInfo.Participants)
                {
                    // Only the exact status text "Checked In" counts; any other status is left out
                    // of the list.
                    if ((participant.AttendanceStatus == "Checked In"))
                    {
                        AttendingParticipantList.Add(participant.UserId);
                    }
                }
            }

            // Let subscribers know
            ActiveAttendanceParticipantCount = AttendingParticipantList.Count;
        }

        #endregion

        #endregion

        #region Quiz toolbar timer

        /// <summary>
        /// Runs once per second while the quiz is active; the cap stops it from adding past 59:59,
        /// so the display never needs an hour field.
        /// </summary>
        private void QuizToolbarTimer_Tick(object sender, EventArgs e)
        {
            if (PollingTime < MAX_QUIZZING_TIME)
                PollingTime += new TimeSpan(0, 0, 1);
        }

        #endregion


        #region -- Quizzing Socket Events --

        /// <summary>
        /// Maps socket states onto the reconnect flags and the session lifecycle. Before the first
        /// Open, any state other than Open or Connecting counts as a failed start.
        /// </summary>
        private void ReefSocket_StateChanged(ReefSessionSocketState reefSessionSocketState)
        {
            Invoke(new Action(() =>
            {
                // start quizzing
                if (!IsInitialized && (
                    reefSessionSocketState != ReefSessionSocketState.Open &&
                    reefSessionSocketState != ReefSessionSocketState.Connecting
                ))
                {
                    InvokeEvent(SessionInializationFailedEvent, new Exception("Could not establish connection to the server"));
                    return;
                }

                switch (reefSessionSocketState)
                {
                    case ReefSessionSocketState.NotStarted:
                        IsReconnecting = false;
                        break;

                    case ReefSessionSocketState.Reconnecting:
                        IsReconnecting = true;
                        break;

                    // A close after initialization is turned into a request to close the whole
                    // session.
                    case ReefSessionSocketState.Closed:
                        IsReconnecting = false;

                        // If the socket closes after initializing, request closing the session
                        InvokeEvent(RequestCloseSessionEvent);
                        break;

                    // A failed reconnect clears IgnoreCloseEvents and reports the failure; it is
                    // not reported as a failed start once the session has been initialized.
                    case ReefSessionSocketState.Error:
                        IsReconnecting = false;
                        IgnoreCloseEvents = false;
                        InvokeEvent(ReconnectFailedEvent);
                        break;

                    // The first Open does the one-time work in order: mark initialized, notify,
                    // start the gateway session with the instructor remote from Profile, show the
                    // table, then load attendance.
                    case ReefSessionSocketState.Open:
                        if (!IsInitialized)
                        {
                            IsInitialized = true;
                            InvokeEvent(SessionInitializedEvent);

                            App.GatewayClient.QuizzingSessionStart(Session, CourseForSession, Profile.InstructorRemote);

                            // show participants with no data in it yet
                            // and now data on all earlier users
                            UpdateParticipantV2Table();

                            InitializeAttendanceState();
                        }
                        IsReconnecting = false;
                        break;
                }

            }));
        }

        /// <summary>
        /// The server may assign the session id when the socket session is set up; it is written
        /// into the existing Session, which is then reassigned to itself to notify dependents.
        /// </summary>
        private void ReefSocket_SessionInitialized(Guid sessionId)
        {
            Invoke(new Action(() =>
            {
                // Load session ID
                Session.Identifier = sessionId;
                Session = Session; //replace in viewmodel
            }));
        }

        /// <summary>
        /// Adds newly submitted participants without duplicates, then reassigns the list so the
        /// counts and table update once for the whole batch.
        /// </summary>
        private void ReefSocket_SubmitQuizEvent(List<Participant> participants)
        {
            Invoke(new Action(() =>
            {
                if ((participants != null) && (participants.Count > 0))
                {
                    foreach (var participant in participants)
                    {
                        if (!SubmittedParticipants.Contains(participant.Identifier))
                        {
                            SubmittedParticipants.Add(participant.Identifier);
                        }
                    }

                    // replace
                    SubmittedParticipants = SubmittedParticipants;
                }
            }));
        }

        /// <summary>
        /// Applies a batch of answer updates keyed by question. Each collection is republished at
        /// most once at the end, so the table is rebuilt up to three times per batch rather than
        /// once per answer.
        /// </summary>
        private void ReefSocket_Response(Dictionary<Guid, AnswerUpdateBody> answerUpdateBodyMap)
        {
            Invoke(new Action(() =>
            {
                bool replaceParticipants = false;
                bool replaceParticipantProgress = false;
                bool replaceQuestionAnswerDictionary = false;
                bool replaceSubmittedParticipantAnswerAdapter = false;

                foreach (var questionId in answerUpdateBodyMap.Keys)
                {
                    var answerUpdateBody = answerUpdateBodyMap[questionId];

                    foreach (var response in answerUpdateBody.userAnswers)
                    {
                        // no new participants, because earlier in the list is better to image the order of joining,
                        // than who has the highest amount answered questions
                        if (!CurrentParticipants.ContainsKey(response.UserId) && AllJoinedParticipants.ContainsKey(response.UserId))
                        {
                            // A joined participant who answers but is missing from the current
                            // list is restored to it; ids never seen joining are not added.
                            CurrentParticipants[response.UserId] = AllJoinedParticipants[response.UserId];
                            replaceParticipants = true;
                        }
                        // Progress is overwritten with the latest count, so a later update for the
                        // same user replaces the earlier one.
                        CurrentParticipantProgress[response.UserId] = new VoteProgress(response.UserAnswerCount, response.IsClicker);
                        replaceParticipantProgress = true;


                        // Clickers have no submit step, so answering every question counts as
                        // submitting. For example, a clicker with 5 of 5 answers is added.
                        if (response.IsClicker && response.UserAnswerCount == AllQuestions.Count &&
                            !SubmittedParticipants.Contains(response.UserId))
                        {
                            SubmittedParticipants.Add(response.UserId);
                            replaceSubmittedParticipantAnswerAdapter = true;
                        }
                        // A participant reported with fewer answers than there are questions is
                        // removed from the submitted list, for example a report of 4 of 5.
                        if (response.UserAnswerCount < AllQuestions.Count && SubmittedParticipants.Contains(response.UserId))
                        {
                            SubmittedParticipants.Remove(response.UserId);
                            replaceSubmittedParticipantAnswerAdapter = true;
                        }
                    }

                    var bucket = new Dictionary<string, int>();
                    foreach (var b in answerUpdateBody.QuestionAnswerBucket.Values)
                    {
                        bucket[b.BucketLabel] = b.CountValue;
                    }
                    // The answer counts for the question replace the adapter's previous ones; a
                    // question id with no adapter throws KeyNotFoundException.
                    QuestionAnswerDictionary[answerUpdateBody.QuestionId].QuestionAnswers = bucket;
                    replaceQuestionAnswerDictionary = true;
                }

                // Each flag records that its collection changed in place, so only those
                // collections are reassigned and republished.
                if (replaceParticipants)
                {
                    CurrentParticipants = CurrentParticipants;
                }
                if (replaceParticipantProgress)
                {
                    CurrentParticipantProgress = CurrentParticipantProgress;
                }
                if (replaceSubmittedParticipantAnswerAdapter)
                {
                    SubmittedParticipants = SubmittedParticipants;
                }
                if (replaceQuestionAnswerDictionary)
                {
                    QuestionAnswerDictionary = QuestionAnswerDictionary;
                }
            }));
        }

        /// <summary>
        /// A participant who joins again replaces their earlier entry under the same id in both
        /// collections, so nobody is counted twice.
        /// </summary>
        private void ReefSocket_ParticipantJoined(List<Participant> participants)
        {
            Invoke(new Action(() =>
            {


                // Add users to the observable list
                foreach (var participant in participants)
                {
                    CurrentParticipants[participant.Identifier] = participant;
                    AllJoinedParticipants[participant.Identifier] = participant;
                }

                CurrentParticipants = CurrentParticipants;
                AllJoinedParticipants = AllJoinedParticipants;
            }));
        }

        /// <summary>
        /// Removes leaving participants from the current list. Before a quiz starts they are also
        /// dropped from the joined list; afterwards they stay, so their results rows and counts
        /// remain.
        /// </summary>
        private void ReefSocket_ParticipantLeft(List<Participant> participants)
        {
            Invoke(new Action(() =>
            {

                if ((participants != null) && (participants.Count > 0))
                {
                    bool removedCurrentParticipants = false, removedAllJoinedParticipants = false;

                    foreach (var participant in participants)
                    {
                        if (CurrentParticipants.ContainsKey(participant.Identifier))
                        {
                            CurrentParticipants.Remove(participant.Identifier);
                            removedCurrentParticipants = true;
                        }

                        // Hide the results window if no more are joining, and not doing anything
                        if (!QuizzingActive && !QuizzingComplete && AllJoinedParticipants.ContainsKey(participant.Identifier))
                        {
                            // The joined list only shrinks before any quiz has started.
                            AllJoinedParticipants.Remove(participant.Identifier);
                            removedAllJoinedParticipants = true;
                        }
                    }

                    if (removedCurrentParticipants)
                    {
                        CurrentParticipants = CurrentParticipants;
                    }
                    if (removedAllJoinedParticipants)
                    {
                        AllJoinedParticipants = AllJoinedParticipants;
                    }
                }
            }));
        }


        /// <summary>
        /// An ended attendance session clears the checked-in list and the override count, and then
        /// reports an inactive status built from the ended id.
        /// </summary>
        private void ReefSocket_AttendanceSessionEnded(Guid id)
        {
            Invoke(new Action(() =>
            {
                AttendingParticipantList.Clear();
                ActiveAttendanceParticipantCount = null;

                var courseAttendanceSessionStatusV1 = new CourseAttendanceSessionStatusV1();
                courseAttendanceSessionStatusV1.AttendanceId = id;
                courseAttendanceSessionStatusV1.Active = false;
                courseAttendanceSessionStatusV1.CourseId = CourseForSession.Identifier;

                InvokeEvent(CourseAttendanceInfoUpdatedEvent, courseAttendanceSessionStatusV1, null);
            }));
        }

        /// <summary>
        /// Adds attending users to the checked-in list without duplicates and forwards every
        /// check-in event, including those not attending, to subscribers.
        /// </summary>
        private void ReefSocket_AttendanceSessionCheckIn(List<AttendanceSessionCheckInEvent> attendanceSessionCheckInEvents)
        {
            Invoke(new Action(() =>
            {
                if ((attendanceSessionCheckInEvents != null) && (attendanceSessionCheckInEvents.Count > 0))
                {
                    var events = new List<AttendeesViewModel.AttendanceParticipantJoinEvent>();
                    foreach (var attendanceSessionCheckInEvent in attendanceSessionCheckInEvents)
                    {
                        // A check-in event with IsAttending false is forwarded but does not remove
                        // that user from the list.
                        if (!AttendingParticipantList.Contains(attendanceSessionCheckInEvent.UserId) && attendanceSessionCheckInEvent.IsAttending)
                        {
                            AttendingParticipantList.Add(attendanceSessionCheckInEvent.UserId);
                        }
                        var attendanceParticipantJoinEvent = new AttendeesViewModel.AttendanceParticipantJoinEvent(CourseForSession.Identifier, attendanceSessionCheckInEvent.AttendanceId, new AttendanceParticipantResponseV1(attendanceSessionCheckInEvent));
                        events.Add(attendanceParticipantJoinEvent);
                    }
                    ActiveAttendanceParticipantCount = AttendingParticipantList.Count;
                    InvokeEvent(AttendanceParticipantJoinedEvent, events);
                }

            }));
        }

        /// <summary>
        /// A new attendance session is announced only by its id, so its full participant list is
        /// fetched before the count and status are published.
        /// </summary>
        private void ReefSocket_AttendanceSessionCreated(Guid id)
        {
            Invoke(new Action(delegate
            {
                ISocketApi.GetAttendanceInfo(id, (courseAttendanceInfo, error, payload) =>
                {
                    if (error != null)
                    {
                        payload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                        EventLogger.Logger.LogEventPayload(payload);
                        return;
                    }

                    OnLastCourseAttendanceInfoUpdated(courseAttendanceInfo);

                    var courseAttendanceSessionStatusV1 = new CourseAttendanceSessionStatusV1();
                    courseAttendanceSessionStatusV1.AttendanceId = id;
                    courseAttendanceSessionStatusV1.Active = true;
                    courseAttendanceSessionStatusV1.CourseId = CourseForSession.Identifier;

                    InvokeEvent(CourseAttendanceInfoUpdatedEvent, courseAttendanceSessionStatusV1, courseAttendanceInfo);
                });
            }));
        }
        #endregion
    }
}
