/*
 * Keeps a course's participants sorted into attending and non-attending groups in three forms:
 * plain attendance rows, polling grid rows and quizzing grid rows. Inputs arrive by assigning
 * properties: attendance info, connected and all participants, submissions, vote progress and quiz
 * state. Each of those setters routes to RefreshParticipantAdapters, which rebuilds the six row
 * collections, updates each row and re-raises change notifications. When course attendance info is
 * present, attendance status decides group membership; otherwise the session's participant lists
 * do. Attendance info changes also recompute a quiz progress tally, raised through
 * ParticipantsProgressPercentUpdatedEvent.
 */
using Reef.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Reef {
    /// <summary>
    /// Views bind to the mode flags, group headers and the six RangeObservableCollections. All
    /// other state is input pushed in through property setters, and a refresh happens only when a
    /// property is reassigned, not when its collection is mutated in place.
    /// </summary>
    public class AttendeesViewModel : ViewModelBase, INotifyPropertyChanged {
        /// <summary>
        /// Raised by OnParticipantsProgressPercentUpdatedEvent with the answers credited so far and
        /// the total votes required, in that order; it carries the two counts rather than a
        /// percentage.
        /// </summary>
        public event Action<int, int> ParticipantsProgressPercentUpdatedEvent;

        public enum SessionMode { NONE, POLLING, QUIZZING };

        /// <summary>
        /// OnCourseAttendanceInfoChanged sets this to ATTENDANCE when CourseAttendanceInfo is
        /// non-null and to NO_ATTENDANCE otherwise.
        /// </summary>
        public enum AttendanceMode { NO_ATTENDANCE, ATTENDANCE };

        /// <summary>
        /// Signature of the local lambda in OnParticipantsProgressPercentUpdatedEvent that maps a
        /// user id to the number of answers credited to that user.
        /// </summary>
        private delegate int AnswerCountForParticipant(Guid id);

        // Backing fields
        private SessionMode currentSessionMode;
        private AttendanceMode currentAttendanceMode;
        private Guid courseId;
        private Guid? attenanceId;
        private CourseAttendanceInfoResponseDataV1 courseAttendanceInfo;
        /// <summary>
        /// Polling answer counts keyed by user id; a polling row only learns whether its count is
        /// above zero.
        /// </summary>
        private Dictionary<Guid, int> currentParticipantQuestionProgress;
        /// <summary>
        /// Session participants, used for polling rows and for the connected check on quizzing
        /// rows.
        /// </summary>
        private ICollection<Participant> participants;
        /// <summary>
        /// Used for quizzing rows and, when there is no attendance info, as the participant set for
        /// the progress tally.
        /// </summary>
        private Collection<Participant> allParticipants;
        /// <summary>
        /// User ids that have submitted the quiz; membership changes how many answers the progress
        /// tally credits to a user.
        /// </summary>
        private Collection<Guid> submittedParticipants;
        /// <summary>
        /// Per-user quiz vote count and whether the votes came from a clicker; a user with no entry
        /// is treated as 0 votes from a non-clicker.
        /// </summary>
        private Dictionary<Guid, VoteProgress> currentParticipantQuizProgress;
        private bool quizStarted;
        private int totalQuizQuestionCount;
        /// <summary>
        /// Only one of the two group headers is expanded at a time; see the two
        /// OnIs...ExpandedChanged handlers.
        /// </summary>
        private bool isAttendingHeaderExpanded;
        private bool isNonAttendingHeaderExpanded;
        /// <summary>
        /// Attendance-only rows, filled solely from CourseAttendanceInfo and cleared when it is
        /// null.
        /// </summary>
        private RangeObservableCollection<AttendanceParticipantListViewAdapter> attendingParticipantAdpaterList;
        private RangeObservableCollection<AttendanceParticipantListViewAdapter> nonAttendingParticipantAdpaterList;
        /// <summary>
        /// All four polling and quizzing lists start null and are created together at the end of
        /// ResetSessionData; RefreshParticipantAdapters does nothing while any of them is null.
        /// </summary>
        private RangeObservableCollection<PollingParticipantsDataGridAdapter> attendingPollingParticipantsAdapterList;
        private RangeObservableCollection<PollingParticipantsDataGridAdapter> nonAttendingPollingParticipantsAdapterList;
        private RangeObservableCollection<QuizzingParticipantsDataGridAdapter> attendingQuizzingParticipantsAdapterList;
        private RangeObservableCollection<QuizzingParticipantsDataGridAdapter> nonAttendingQuizzingParticipantsAdapterList;

        //Publicly Bindable Properties
        public SessionMode CurrentSessionMode {
            get { return currentSessionMode; }
            // Raises the derived flags and both headers before refreshing, because each header
            // counts a different list per mode; the refresh then raises the list and header names
            // again.
            set {
                if (currentSessionMode != value) {
                    currentSessionMode = value;
                    OnPropertyChanged("IsNoneSessionMode");
                    OnPropertyChanged("IsPollingSessionAttendanceMode");
                    OnPropertyChanged("IsPollingSessionNoAttendanceMode");
                    OnPropertyChanged("IsQuizzingSessionAttendanceMode");
                    OnPropertyChanged("IsQuizzingSessionNoAttendanceMode");
                    OnPropertyChanged("AttendingGroupHeader");
                    OnPropertyChanged("NonAttendingGroupHeader");
                    this.OnCurrentSessionModeChanged();
                    OnPropertyChanged("CurrentSessionMode");
                }
            }
        }
        public AttendanceMode CurrentAttendanceMode {
            get { return currentAttendanceMode; }
            set {
                // IsNoneSessionMode is not raised here because it ignores the attendance mode.
                if (currentAttendanceMode != value) {
                    currentAttendanceMode = value;
                    OnPropertyChanged("IsPollingSessionAttendanceMode");
                    OnPropertyChanged("IsPollingSessionNoAttendanceMode");
                    OnPropertyChanged("IsQuizzingSessionAttendanceMode");
                    OnPropertyChanged("IsQuizzingSessionNoAttendanceMode");
                    OnPropertyChanged("CurrentAttendanceMode");
                }
            }
        }
        public Guid CourseId {
            get { return courseId; }
            set {
                if (!object.Equals(courseId, value)) {
                    courseId = value;
                    OnPropertyChanged("CourseId");
                }
            }
        }
        public Guid? AttenanceId {
            get { return attenanceId; }
            set {
                if (!object.Equals(attenanceId, value)) {
                    attenanceId = value;
                    OnPropertyChanged("AttenanceId");
                }
            }
        }
        public CourseAttendanceInfoResponseDataV1 CourseAttendanceInfo {
            get { return courseAttendanceInfo; }
            // No equality check: assigning the same instance still reruns
            // OnCourseAttendanceInfoChanged. OnAttendanceParticipantJoinEvent relies on this after
            // editing the participant list in place.
            set {
                courseAttendanceInfo = value;
                this.OnCourseAttendanceInfoChanged();
                OnPropertyChanged("CourseAttendanceInfo");
            }
        }
        public Dictionary<Guid, int> CurrentParticipantQuestionProgress {
            get { return currentParticipantQuestionProgress; }
            // Same pattern for the collection properties below: a change is noticed only on
            // assignment, and every assignment triggers a full adapter refresh.
            set {
                currentParticipantQuestionProgress = value;
                this.OnCurrentParticipantQuestionProgressChanged();
                OnPropertyChanged("CurrentParticipantQuestionProgress");
            }
        }
        public ICollection<Participant> Participants {
            get { return participants; }
            set {
                participants = value;
                this.OnParticipantsChanged();
                OnPropertyChanged("Participants");
            }
        }
        public Collection<Participant> AllParticipants {
            get { return allParticipants; }
            set {
                allParticipants = value;
                this.OnAllParticipantsChanged();
                OnPropertyChanged("AllParticipants");
            }
        }
        public Collection<Guid> SubmittedParticipants {
            get { return submittedParticipants; }
            set {
                submittedParticipants = value;
                this.OnSubmittedParticipantsChanged();
                OnPropertyChanged("SubmittedParticipants");
            }
        }
        public Dictionary<Guid, VoteProgress> CurrentParticipantQuizProgress {
            get { return currentParticipantQuizProgress; }
            set {
                currentParticipantQuizProgress = value;
                this.OnCurrentParticipantQuizProgressChanged();
                OnPropertyChanged("CurrentParticipantQuizProgress");
            }
        }
        public bool QuizStarted {
            get { return quizStarted; }
            set {
                // Value-type settings keep an equality guard, so only a real change refreshes the
                // adapters.
                if (quizStarted != value) {
                    quizStarted = value;
                    this.OnQuizStartedChanged();
                    OnPropertyChanged("QuizStarted");
                }
            }
        }
        public int TotalQuizQuestionCount {
            get { return totalQuizQuestionCount; }
            set {
                if (totalQuizQuestionCount != value) {
                    totalQuizQuestionCount = value;
                    this.OnTotalQuizQuestionCountChanged();
                    OnPropertyChanged("TotalQuizQuestionCount");
                }
            }
        }

        public bool IsNoneSessionMode { get { return CurrentSessionMode == SessionMode.NONE; } }
        /// <summary>
        /// Each combined flag depends on both modes, so both mode setters raise these. Exactly one
        /// of the four is true unless the session mode is NONE, when all four are false.
        /// </summary>
        public bool IsPollingSessionAttendanceMode { get { return CurrentSessionMode == SessionMode.POLLING && CurrentAttendanceMode == AttendanceMode.ATTENDANCE; } }
        public bool IsPollingSessionNoAttendanceMode { get { return CurrentSessionMode == SessionMode.POLLING && CurrentAttendanceMode == AttendanceMode.NO_ATTENDANCE; } }
        public bool IsQuizzingSessionAttendanceMode { get { return CurrentSessionMode == SessionMode.QUIZZING && CurrentAttendanceMode == AttendanceMode.ATTENDANCE; } }
        public bool IsQuizzingSessionNoAttendanceMode { get { return CurrentSessionMode == SessionMode.QUIZZING && CurrentAttendanceMode == AttendanceMode.NO_ATTENDANCE; } }
        public string AttendingGroupHeader {
            // Counts whichever attending list matches the session mode; for example, QUIZZING with
            // 4 quizzing rows reads "ATTENDING (4)". The list for the current mode must be
            // non-null when this is read.
            get {
                int count = 0;
                switch (CurrentSessionMode) {
                    case SessionMode.NONE:
                        count = this.AttendingParticipantAdpaterList.Count;
                        break;
                    case SessionMode.POLLING:
                        count = this.AttendingPollingParticipantsAdapterList.Count;
                        break;
                    case SessionMode.QUIZZING:
                        count = this.AttendingQuizzingParticipantsAdapterList.Count;
                        break;
                }
                return "ATTENDING (" + count + ")";
            }
        }
        public string NonAttendingGroupHeader {
            // Same per-mode choice of list, for the non-attending side.
            get {
                int count = 0;
                switch (CurrentSessionMode) {
                    case SessionMode.NONE:
                        count = this.NonAttendingParticipantAdpaterList.Count;
                        break;
                    case SessionMode.POLLING:
                        count = this.NonAttendingPollingParticipantsAdapterList.Count;
                        break;
                    case SessionMode.QUIZZING:
                        count = this.NonAttendingQuizzingParticipantsAdapterList.Count;
                        break;
                }
                return "NOT ATTENDING (" + count + ")";
            }
        }
        public bool IsAttendingHeaderExpanded {
            get { return isAttendingHeaderExpanded; }
            set {
                if (isAttendingHeaderExpanded != value) {
                    isAttendingHeaderExpanded = value;
                    this.OnIsAttendingHeaderExpandedChanged();
                    OnPropertyChanged("IsAttendingHeaderExpanded");
                }
            }
        }
        public bool IsNonAttendingHeaderExpanded {
            get { return isNonAttendingHeaderExpanded; }
            set {
                if (isNonAttendingHeaderExpanded != value) {
                    isNonAttendingHeaderExpanded = value;
                    this.OnIsNonAttendingHeaderExpandedChanged();
                    OnPropertyChanged("IsNonAttendingHeaderExpanded");
                }
            }
        }
        public RangeObservableCollection<AttendanceParticipantListViewAdapter> AttendingParticipantAdpaterList {
            get { return attendingParticipantAdpaterList; }
            set {
                // No guard: RefreshParticipantAdapters reassigns each list to itself to push the
                // rebuilt rows and the new header count to the view.
                attendingParticipantAdpaterList = value;
                OnPropertyChanged("AttendingGroupHeader");
                OnPropertyChanged("AttendingParticipantAdpaterList");
            }
        }
        public RangeObservableCollection<AttendanceParticipantListViewAdapter> NonAttendingParticipantAdpaterList {
            get { return nonAttendingParticipantAdpaterList; }
            set {
                nonAttendingParticipantAdpaterList = value;
                OnPropertyChanged("NonAttendingGroupHeader");
                OnPropertyChanged("NonAttendingParticipantAdpaterList");
            }
        }
        public RangeObservableCollection<PollingParticipantsDataGridAdapter> AttendingPollingParticipantsAdapterList {
            get { return attendingPollingParticipantsAdapterList; }
            set {
                attendingPollingParticipantsAdapterList = value;
                OnPropertyChanged("AttendingGroupHeader");
                OnPropertyChanged("AttendingPollingParticipantsAdapterList");
            }
        }
        public RangeObservableCollection<PollingParticipantsDataGridAdapter> NonAttendingPollingParticipantsAdapterList {
            get { return nonAttendingPollingParticipantsAdapterList; }
            set {
                nonAttendingPollingParticipantsAdapterList = value;
                OnPropertyChanged("NonAttendingGroupHeader");
                OnPropertyChanged("NonAttendingPollingParticipantsAdapterList");
            }
        }
        public RangeObservableCollection<QuizzingParticipantsDataGridAdapter> AttendingQuizzingParticipantsAdapterList {
            get { return attendingQuizzingParticipantsAdapterList; }
            set {
                attendingQuizzingParticipantsAdapterList = value;
                OnPropertyChanged("AttendingGroupHeader");
                OnPropertyChanged("AttendingQuizzingParticipantsAdapterList");
            }
        }
        public RangeObservableCollection<QuizzingParticipantsDataGridAdapter> NonAttendingQuizzingParticipantsAdapterList {
            get { return nonAttendingQuizzingParticipantsAdapterList; }
            set {
                nonAttendingQuizzingParticipantsAdapterList = value;
                OnPropertyChanged("NonAttendingGroupHeader");
                OnPropertyChanged("NonAttendingQuizzingParticipantsAdapterList");
            }
        }

        /// <summary>
        /// Order matters. The mode and expander values equal the field defaults, so their setters
        /// do nothing here. ResetSessionData then assigns session inputs while the four polling and
        /// quizzing lists are still null, so each refresh it triggers returns early until those
        /// lists are created last.
        /// </summary>
        public AttendeesViewModel() {
            // Set Defaults
            CurrentSessionMode = SessionMode.NONE;
            CurrentAttendanceMode = AttendanceMode.NO_ATTENDANCE;
            IsAttendingHeaderExpanded = true;

            // Adapter Lists
            AttendingParticipantAdpaterList = new RangeObservableCollection<AttendanceParticipantListViewAdapter>();
            NonAttendingParticipantAdpaterList = new RangeObservableCollection<AttendanceParticipantListViewAdapter>();

            // Afterwards the polling and quizzing lists are empty; no refresh follows their
            // creation, so they fill only on the next refresh.
            ResetSessionData();
        }

        /// <summary>
        /// Runs the default constructor first, so all lists exist. A non-null attendance info then
        /// switches to ATTENDANCE mode and fills all three row sets from its roster through the
        /// setter; a null one keeps the NO_ATTENDANCE defaults.
        /// </summary>
        public AttendeesViewModel(Guid courseId, Guid? attenanceId, CourseAttendanceInfoResponseDataV1 courseAttendanceInfo)
            : this() {
            this.CourseId = courseId;
            this.AttenanceId = attenanceId;
            if (courseAttendanceInfo != null) {
                this.CourseAttendanceInfo = courseAttendanceInfo;
            }
        }

        /// <summary>
        /// Each of the change handlers below runs a full refresh; none of them narrows the work to
        /// what changed.
        /// </summary>
        public void OnQuizStartedChanged() {
            RefreshParticipantAdapters();
        }

        public void OnTotalQuizQuestionCountChanged() {
            RefreshParticipantAdapters();
        }

        public void OnSubmittedParticipantsChanged() {
            RefreshParticipantAdapters();
        }

        public void OnCurrentParticipantQuestionProgressChanged() {
            RefreshParticipantAdapters();
        }

        public void OnCurrentParticipantQuizProgressChanged() {
            RefreshParticipantAdapters();
        }

        public void OnCurrentSessionModeChanged() {
            this.RefreshParticipantAdapters();
        }

        public void OnCurrentQuestionParticipantProgressChanged() {
            RefreshParticipantAdapters();
        }

        /// <summary>
        /// The tally is recomputed before the mode switch and refresh, and it reads the
        /// already-assigned CourseAttendanceInfo. The mode assignment raises its flags only when
        /// the mode actually changes.
        /// </summary>
        public void OnCourseAttendanceInfoChanged() {
            this.OnParticipantsProgressPercentUpdatedEvent();
            if (CourseAttendanceInfo != null) {
                CurrentAttendanceMode = AttendanceMode.ATTENDANCE;
            } else {
                CurrentAttendanceMode = AttendanceMode.NO_ATTENDANCE;
            }
            this.RefreshParticipantAdapters();
        }

        public void OnParticipantsChanged() {
            this.RefreshParticipantAdapters();
        }

        public void OnAllParticipantsChanged() {
            this.RefreshParticipantAdapters();
        }

        public void OnIsAttendingHeaderExpandedChanged() {
            // Expanding one header collapses the other, but collapsing one leaves the other as it
            // is, so both may be collapsed. The other setter's equality guard stops the two
            // handlers from bouncing back and forth.
            if (IsAttendingHeaderExpanded) {
                IsNonAttendingHeaderExpanded = false;
            }
        }

        public void OnIsNonAttendingHeaderExpandedChanged() {
            if (IsNonAttendingHeaderExpanded) {
                IsAttendingHeaderExpanded = false;
            }
        }

        /// <summary>
        /// Merges joined or updated participants into the attendance roster by UserId: the first
        /// existing entry with that id is removed and the response is appended, so an updated
        /// participant moves to the end. For example, roster [A, B] with responses [A'] becomes [B,
        /// A']. Null info, a null list or an empty list change nothing.
        /// </summary>
        public void OnAttendanceParticipantJoinEvent(List<AttendanceParticipantResponseV1> attendanceParticipantResponses) {
            if (CourseAttendanceInfo != null && attendanceParticipantResponses != null && attendanceParticipantResponses.Count > 0) {
                AttendanceParticipantResponseV1 matchResponse;
                foreach (AttendanceParticipantResponseV1 response in attendanceParticipantResponses) {
                    matchResponse = CourseAttendanceInfo.Participants.Find(x => x.UserId == response.UserId);
                    if (matchResponse != null) {
                        CourseAttendanceInfo.Participants.Remove(matchResponse);
                    }
                    CourseAttendanceInfo.Participants.Add(response);
                }
                // Just reset CourseAttendanceInfo, it should do the job.
                CourseAttendanceInfo = CourseAttendanceInfo;
            }
        }

        /// <summary>
        /// Immutable payload pairing a course id, an attendance id and one participant response;
        /// all values are fixed by the constructor.
        /// </summary>
        public class AttendanceParticipantJoinEvent {
            public Guid CourseId { get; private set; }

            public Guid AttendanceId { get; private set; }

            public AttendanceParticipantResponseV1 AttendanceParticipantResponse { get; private set; }

            public AttendanceParticipantJoinEvent(Guid courseId, Guid attendanceId, AttendanceParticipantResponseV1 attendanceParticipantResponse) {
                this.CourseId = courseId;
                this.AttendanceId = attendanceId;
                this.AttendanceParticipantResponse = attendanceParticipantResponse;
            }
        }

        /// <summary>
        /// Each assignment goes through its setter, so on a view model whose lists already exist,
        /// each collection assignment runs a refresh against the old rows; the quiz flag and count
        /// do so only when they change. The four polling and quizzing lists are swapped for empty
        /// ones last, while the attendance rows and CourseAttendanceInfo are kept.
        /// </summary>
        public void ResetSessionData() {
            QuizStarted = false;
            TotalQuizQuestionCount = 0;

            Participants = new List<Participant>();
            AllParticipants = new Collection<Participant>();

            SubmittedParticipants = new Collection<Guid>();

            CurrentParticipantQuizProgress = new Dictionary<Guid, VoteProgress>();
            CurrentParticipantQuestionProgress = new Dictionary<Guid, int>();

            AttendingPollingParticipantsAdapterList = new RangeObservableCollection<PollingParticipantsDataGridAdapter>();
            NonAttendingPollingParticipantsAdapterList = new RangeObservableCollection<PollingParticipantsDataGridAdapter>();
            AttendingQuizzingParticipantsAdapterList = new RangeObservableCollection<QuizzingParticipantsDataGridAdapter>();
            NonAttendingQuizzingParticipantsAdapterList = new RangeObservableCollection<QuizzingParticipantsDataGridAdapter>();
        }

        /// <summary>
        /// Tallies quiz answers credited against answers required. Returns without raising the
        /// event if SubmittedParticipants or CurrentParticipantQuizProgress is null.
        /// </summary>
        public void OnParticipantsProgressPercentUpdatedEvent() {
            if (SubmittedParticipants == null || CurrentParticipantQuizProgress == null)
                return;
            int numParticipants = 0;
            int answersSubmittedParticipants = 0;
            // After submission, a clicker is credited TotalQuizQuestionCount and any other user
            // TotalQuizQuestionCount + 1, matching the per-kind requirement computed below. Before
            // submission, the logged vote count is used, or 0 with no entry.
            AnswerCountForParticipant answerCountForParticipant = (id) => {
                bool hasSubmitted = SubmittedParticipants.Contains(id);
                int answersParticipant = 0;
                bool isClicker = false;
                if (CurrentParticipantQuizProgress.ContainsKey(id)) {
                    var votes = CurrentParticipantQuizProgress[id];
                    answersParticipant = votes.Votes;
                    isClicker = votes.IsVoteFromClicker;
                }

                if (hasSubmitted) {
                    return isClicker ? TotalQuizQuestionCount : TotalQuizQuestionCount + 1;
                } else {
                    return answersParticipant;
                }
            };

            // Get number of Participants and their current answers submitted
            if (CourseAttendanceInfo != null) {
                // Only get participants that are attending the attendance
                foreach (var partcipant in CourseAttendanceInfo.Participants) {
                    // Only "Checked In" roster entries count, both toward answers credited and
                    // toward the participant total.
                    if (partcipant.AttendanceStatus == "Checked In") {
                        answersSubmittedParticipants += answerCountForParticipant(partcipant.UserId);
                        numParticipants++;
                    }
                }
            } else if (AllParticipants != null) {
                // Get all participants present
                numParticipants = AllParticipants.Count;
                // Without attendance info, every entry in AllParticipants counts, whether or not
                // it appears in the progress dictionary.
                foreach (Participant participant in AllParticipants) {
                    answersSubmittedParticipants += answerCountForParticipant(participant.Identifier);
                }
            }

            // Both tallies below run over every dictionary entry, including users outside the
            // participant set counted above.
            int numClickers = 0;
            // Get num of participating clickers
            foreach (var progress in this.CurrentParticipantQuizProgress.Values) {
                if (progress.IsVoteFromClicker) {
                    numClickers += 1;
                }
            }
            
            int numInternet = 0;
            // Get num of participating internet participants
            foreach (var progress in this.CurrentParticipantQuizProgress.Values) {
                if (!progress.IsVoteFromClicker) {
                    numInternet += 1;
                }
            }

            // Internet participants haven't been added to the progress dictionary yet because their votes are not logged individually, numParticipants
            // represents all participants in the course. We must calculate the number of internet participants by subtracting the count in the progress dictionary
            // to find out and set them to the number of total votes required.
            numInternet += numParticipants - this.CurrentParticipantQuizProgress.Count;
            // Each clicker is only allowed 1 answer per participant, internet participants can answer all questions individually
            int totalVotesRequired = (this.TotalQuizQuestionCount + 1) * numInternet + this.TotalQuizQuestionCount * numClickers;
            // Worked example: 5 questions and 3 checked-in users, with a dictionary holding a
            // clicker with 2 votes not submitted and a submitted internet user. Then numClickers =
            // 1, numInternet = 1 + (3 - 2) = 2, required = 6 * 2 + 5 * 1 = 17, and credited = 2 +
            // 6 + 0 = 8, so the event gets (8, 17).
            InvokeEvent(ParticipantsProgressPercentUpdatedEvent, answersSubmittedParticipants, totalVotesRequired);
        }

        /// <summary>
        /// Settles membership of all six row collections from the current inputs, then pushes
        /// per-row state into the polling and quizzing rows, then reassigns every list to itself.
        /// The early return is hit during construction, before ResetSessionData creates the four
        /// lists.
        /// </summary>
        public void RefreshParticipantAdapters() {
            // Only update if there is a single loaded participant adapter.
            // This will ensure no extra processing is done on view models
            // that don't have a view loaded
            if (AttendingPollingParticipantsAdapterList == null ||
                NonAttendingPollingParticipantsAdapterList == null ||
                AttendingQuizzingParticipantsAdapterList == null ||
                NonAttendingQuizzingParticipantsAdapterList == null)
                return;

            // Membership must be settled first, because the update passes below only touch rows
            // already in the lists.
            PopulateAdaptersFromAttendanceData();
            PopulatePollingAdaptersFromSessionData();
            PopulateQuizzingAdaptersFromSessionData();
            
            // Update polling and quizzing adapter data sets
            Action<PollingParticipantsDataGridAdapter> updatePollingAdapter = (adapter) => {
                int answers;
                if (!CurrentParticipantQuestionProgress.TryGetValue(adapter.UserId, out answers))
                    answers = 0;
                adapter.Update(answers > 0);
            };
            // A quizzing row gets the quiz state, its submission, vote source and count, the
            // question total and a connected flag; users without progress default to 0 votes from
            // a non-clicker.
            Action<QuizzingParticipantsDataGridAdapter> updateQuizzingAdapter = (adapter) => {
                VoteProgress progress;
                if (!CurrentParticipantQuizProgress.TryGetValue(adapter.UserId, out progress))
                    progress = new VoteProgress(0, false);
                var hasSubmitted = SubmittedParticipants.FirstOrDefault(x => x == adapter.UserId) != Guid.Empty;

                bool currentlyConnected = false; // True if have passed server check in (found in the session's current participants), doesn't mean the clicker is still running quiz

                // Unless this is a clicker vote that was already submitted, report whether the participant is found in the list of connected participants
                if (!progress.IsVoteFromClicker || hasSubmitted == false) {
                    // The lookup is against Participants, not AllParticipants, so a user listed
                    // only in AllParticipants shows as not connected.
                    if (Participants.FirstOrDefault(x => x.Identifier == adapter.UserId) != null)
                        currentlyConnected = true;
                }

                adapter.Update(QuizStarted, hasSubmitted, progress.IsVoteFromClicker, progress.Votes, TotalQuizQuestionCount, currentlyConnected);
            };
            // Non-attending rows get the same updates as attending ones.
            foreach (var adapter in AttendingPollingParticipantsAdapterList)
                updatePollingAdapter(adapter);
            foreach (var adapter in NonAttendingPollingParticipantsAdapterList)
                updatePollingAdapter(adapter);
            foreach (var adapter in AttendingQuizzingParticipantsAdapterList)
                updateQuizzingAdapter(adapter);
            foreach (var adapter in NonAttendingQuizzingParticipantsAdapterList)
                updateQuizzingAdapter(adapter);

            // Self-assignment goes through the unguarded setters, raising each list name plus its
            // group header so the header counts match the rebuilt lists.
            AttendingPollingParticipantsAdapterList = AttendingPollingParticipantsAdapterList;
            NonAttendingPollingParticipantsAdapterList = NonAttendingPollingParticipantsAdapterList;
            AttendingQuizzingParticipantsAdapterList = AttendingQuizzingParticipantsAdapterList;
            NonAttendingQuizzingParticipantsAdapterList = NonAttendingQuizzingParticipantsAdapterList;
            AttendingParticipantAdpaterList = AttendingParticipantAdpaterList;
            NonAttendingParticipantAdpaterList = NonAttendingParticipantAdpaterList;
        }

        /// <summary>
        /// Reconciles two row collections against an attendance roster in place, keeping existing
        /// row objects where possible. First, any row whose Id matches no roster UserId is dropped
        /// from either side; removals are collected first so neither collection changes while being
        /// enumerated. Then each roster entry is placed by status. Every lookup is a linear scan.
        /// </summary>
        private static void PopulateCollectionFromAttendanceData<T>(List<AttendanceParticipantResponseV1> participants, Collection<T> attendingCollection,
            Collection<T> nonAttendingCollection) where T : AttendanceParticipantIdentifiable, new() {
            List<T> adaptersToRemove = new List<T>();
            // attending participants first
            foreach (T adapter in attendingCollection) {
                var participant = participants.FirstOrDefault(x => x.UserId == adapter.Id);
                if (participant == null) {
                    adaptersToRemove.Add(adapter);
                }
            }

            foreach (T deleteAdapter in adaptersToRemove) {
                attendingCollection.Remove(deleteAdapter);
            }

            // The list is reused for the non-attending pass, so it must be emptied here.
            adaptersToRemove.Clear();

            // remove non attending adapters without a participant.
            foreach (T adapter in nonAttendingCollection) {
                var participant = participants.FirstOrDefault(x => x.UserId == adapter.Id);
                if (participant == null) {
                    adaptersToRemove.Add(adapter);
                }
            }

            foreach (T deleteAdapter in adaptersToRemove) {
                nonAttendingCollection.Remove(deleteAdapter);
            }

            // "Checked In" puts a user on the attending side, and "Not Attending" or "-" on the
            // non-attending side, moving an existing row across rather than creating a new one.
            // Any other status adds no row and leaves an existing row wherever it already is.
            foreach (var attendanceParticipant in participants) {
                // Check if participant is "Checked in" and adapter is attending
                switch (attendanceParticipant.AttendanceStatus) {
                    case "Checked In":
                        // Look for them in the attending collection
                        var participantAdapter = attendingCollection.FirstOrDefault(x => x.Id == attendanceParticipant.UserId);
                        // Already exists in collection, update
                        if (participantAdapter != null) {
                            participantAdapter.Update(attendanceParticipant);
                        } else {
                            // Doesn't exist in attending, check if its in the non-attending participants
                            participantAdapter = nonAttendingCollection.FirstOrDefault(x => x.Id == attendanceParticipant.UserId);
                            // It is in the non-attending participants, migrate to attending
                            if (participantAdapter != null) {
                                participantAdapter.Update(attendanceParticipant);
                                nonAttendingCollection.Remove(participantAdapter);
                                attendingCollection.Add(participantAdapter);
                            } else {
                                // Doesn't exist in either, create adapter for new user and insert.
                                participantAdapter = new T();
                                // Later passes find this row only through its Id matching the
                                // roster UserId.
                                participantAdapter.Update(attendanceParticipant);
                                attendingCollection.Add(participantAdapter);
                            }
                        }
                        break;
                    case "Not Attending":
                    case "-":
                        // Look for them in the non-attending collection
                        participantAdapter = nonAttendingCollection.FirstOrDefault(x => x.Id == attendanceParticipant.UserId);
                        // Already exists in collection, update
                        if (participantAdapter != null) {
                            participantAdapter.Update(attendanceParticipant);
                        } else {
                            // Doesn't exist in non-attending, check if its in the attending participants
                            participantAdapter = attendingCollection.FirstOrDefault(x => x.Id == attendanceParticipant.UserId);
                            // It is in the attending participants, migrate to non-attending
                            if (participantAdapter != null) {
                                participantAdapter.Update(attendanceParticipant);
                                attendingCollection.Remove(participantAdapter);
                                nonAttendingCollection.Add(participantAdapter);
                            } else {
                                // Doesn't exist in either, create adapter for new user and insert.
                                participantAdapter = new T();
                                participantAdapter.Update(attendanceParticipant);
                                nonAttendingCollection.Add(participantAdapter);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Rebuilds rows from a session participant list. The non-attending side is always emptied,
        /// and a null list also empties the attending side. Otherwise, rows whose Id matches no
        /// participant Identifier are removed, and new participants get a fresh row appended.
        /// </summary>
        public static void PopulateCollectionFromSessionData<T>(ICollection<Participant> participants, Collection<T> attendingCollection,
            Collection<T> nonAttendingCollection) where T : SessionParticipantIdentifiable, new() {
            // Since all non attending participants are captured in the class attendance info block, clear all the non attending adapters
            nonAttendingCollection.Clear();

            // Check if session has start
            if (participants == null) {
                attendingCollection.Clear();
                return;
            }

            // Remove all invalid participants from attending collection.
            List<T> adaptersToRemove = new List<T>();
            foreach (T adapter in attendingCollection) {
                var participant = participants.FirstOrDefault(x => x.Identifier == adapter.Id);
                if (participant == null) {
                    adaptersToRemove.Add(adapter);
                }
            }

            foreach (T deleteAdapter in adaptersToRemove) {
                attendingCollection.Remove(deleteAdapter);
            }

            // Update attending collection with attending adapter data
            foreach (var participant in participants) {
                // Look for them in the attending collection
                var participantAdapter = attendingCollection.FirstOrDefault(x => x.Id == participant.Identifier);
                if (participantAdapter == null) {
                    // Doesn't exist in attending, create adapter for new user and insert.
                    participantAdapter = new T();
                    // Update is called only when a row is created; existing rows are not passed to
                    // Update here.
                    participantAdapter.Update(participant);
                    attendingCollection.Add(participantAdapter);
                }
            }
        }

        /// <summary>
        /// Attendance-only rows exist only with attendance info; without it, both lists are
        /// emptied.
        /// </summary>
        private void PopulateAdaptersFromAttendanceData() {
            if (AttendingParticipantAdpaterList == null || NonAttendingParticipantAdpaterList == null)
                return;

            if (CourseAttendanceInfo == null) {
                AttendingParticipantAdpaterList.Clear();
                NonAttendingParticipantAdpaterList.Clear();
            } else {
                PopulateCollectionFromAttendanceData(this.CourseAttendanceInfo.Participants, AttendingParticipantAdpaterList, NonAttendingParticipantAdpaterList);
            }
        }

        /// <summary>
        /// With attendance info, polling rows follow the roster's statuses; without it, they mirror
        /// Participants and the non-attending side stays empty. A null Participants skips this step
        /// even when attendance info is present, leaving rows as they were.
        /// </summary>
        private void PopulatePollingAdaptersFromSessionData() {
            if (AttendingPollingParticipantsAdapterList == null || NonAttendingPollingParticipantsAdapterList == null || Participants == null)
                return;
            if (CourseAttendanceInfo != null) {
                PopulateCollectionFromAttendanceData(this.CourseAttendanceInfo.Participants, AttendingPollingParticipantsAdapterList, NonAttendingPollingParticipantsAdapterList);
            } else {
                PopulateCollectionFromSessionData(Participants, AttendingPollingParticipantsAdapterList, NonAttendingPollingParticipantsAdapterList);
            }
        }

        /// <summary>
        /// Same choice for quizzing rows, but the session source here is AllParticipants rather
        /// than Participants.
        /// </summary>
        private void PopulateQuizzingAdaptersFromSessionData() {
            if (AttendingQuizzingParticipantsAdapterList == null || NonAttendingQuizzingParticipantsAdapterList == null || AllParticipants == null)
                return;

            if (CourseAttendanceInfo != null) {
                PopulateCollectionFromAttendanceData(this.CourseAttendanceInfo.Participants, AttendingQuizzingParticipantsAdapterList, NonAttendingQuizzingParticipantsAdapterList);
            } else {
                PopulateCollectionFromSessionData(AllParticipants, AttendingQuizzingParticipantsAdapterList, NonAttendingQuizzingParticipantsAdapterList);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local before the null check, so an unsubscribe between the check
        /// and the call cannot leave it null.
        /// </summary>
        public virtual void InnerOnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Every notification in this class passes through here. The raise is handed to
        /// PropertyChangedNotificationInterceptor.Intercept as a delegate together with the name,
        /// so whether and when InnerOnPropertyChanged runs is up to that call.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
        }
    }
}
