/*
 * Runs the instructor's side of a live quiz session as a small draggable window that owns a
 * QuizzingSessionViewModel and the windows around it. The constructor builds the facilitator
 * socket, its API and the view model, and takes over an existing attendees window. Window_Loaded
 * then creates the quiz, results and reconnecting windows and registers them all with an
 * Ontoppifier. After that the window mostly reacts to view-model events: it shows or hides the
 * child windows, forwards participant and attendance updates to the attendees window, asks the
 * instructor to confirm ending a quiz or session or retrying a failed close, and reports errors in
 * message boxes. Closing has two stages: while the session is live the close is cancelled and
 * turned into a confirmation, and only otherwise does it stop the session on the gateway, close or
 * hand off the child windows and detach the view model.
 */
using Reef.Services;
using Reef.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Reef
{
    /// <summary>
    /// Interaction logic for QuizzingSessionWindow.xaml
    /// </summary>
    public partial class QuizzingSessionWindow : Window
    {
        #region Instance Variables

        #region Event Variables

        /// <summary>
        /// Raised synchronously on this window's dispatcher when the course settings dialog reports
        /// a changed course, before the view model's course is replaced.
        /// </summary>
        public event Action<CourseV7> CourseUpdatedEvent;
        /// <summary>
        /// Both initialization events are re-raised from the view model's events of the same names;
        /// a failure also closes this window, but only when the failure event has subscribers.
        /// </summary>
        public event Action SessionInitializedEvent;
        public event Action<Exception> SessionInializationFailedEvent;
        /// <summary>
        /// Raised during the final close when the attendees window is kept open instead of closed,
        /// handing that window to the subscriber; right after, the AttendeesWindow property is set
        /// to null so this window stops controlling it.
        /// </summary>
        public event Action<AttendeesWindow> AttendeesWindowOwnershipReleased;

        #endregion

        /// <summary>
        /// Created in Window_Loaded, so it is null before the window loads; the settings handlers
        /// set DisableOnTop while a modal settings dialog is open and clear it when that dialog
        /// goes away.
        /// </summary>
        private Ontoppifier ontop;

        /// <summary>
        /// Created in Window_Loaded with the shared view model, shown or hidden only through the
        /// visibility handlers below, and closed during the final close.
        /// </summary>
        private QuizzingWindow quizWindow;
        private QuizzingResultsWindow resultsWindow;
        private QuizzingReconnectingWindow reconnectingWindow;
        private AttendeesWindow attendeesWindow;
        /// <summary>
        /// Non-null only while the matching modal settings dialog is open; the properties below
        /// attach and detach its events.
        /// </summary>
        private QuizSettingsWindow quizSettingsWindow;
        private CourseSettingsWindow courseSettingsWindow;

        /// <summary>
        /// Every handler reads the view model through this cast, so it is null after the final
        /// close sets DataContext to null, or when the DataContext holds another type.
        /// </summary>
        private QuizzingSessionViewModel MyContext { get { return DataContext as QuizzingSessionViewModel; } }

        #region Settings Window Links

        /// <summary>
        /// Assigning a window takes it over for quizzing. Any previous window is first switched
        /// back to SessionMode.NONE, loses Topmost and is unhooked; the new one is then made
        /// topmost, switched to QUIZZING and hooked. Setting null therefore releases the current
        /// window.
        /// </summary>
        private AttendeesWindow AttendeesWindow
        {
            get
            {
                return attendeesWindow;
            }
            set
            {
                if (attendeesWindow != null)
                {
                    attendeesWindow.ChangeMode(AttendeesViewModel.SessionMode.NONE);
                    attendeesWindow.Topmost = false;
                    attendeesWindow.CloseCanceled -= AttendeesWindow_CloseCanceled;
                }
                attendeesWindow = value;
                if (attendeesWindow != null)
                {
                    attendeesWindow.Topmost = true;
                    attendeesWindow.ChangeMode(AttendeesViewModel.SessionMode.QUIZZING);
                    attendeesWindow.CloseCanceled += AttendeesWindow_CloseCanceled;
                }
            }
        }

        /// <summary>
        /// When the attendees window cancels its own close, the view model's ParticipantsOpen flag
        /// is cleared; the check skips this once no view model is attached.
        /// </summary>
        private void AttendeesWindow_CloseCanceled()
        {
            if (DataContext != null) { MyContext.ParticipantsOpen = false; }
        }

        /// <summary>
        /// The equality test makes re-assigning the same window a no-op, so its handlers are never
        /// attached twice. Teardown is driven by the dialog's Closed event, not Closing.
        /// </summary>
        public QuizSettingsWindow QuizSettingsWindow
        {
            get
            {
                return quizSettingsWindow;
            }
            set
            {
                if (quizSettingsWindow != value)
                {
                    if (quizSettingsWindow != null)
                    {
                        quizSettingsWindow.Closed -= quizSettingsWindow_Closed;
                        quizSettingsWindow.QuizSettingsUpdated -= quizSettingsWindow_QuizSettingsUpdated;
                    }

                    quizSettingsWindow = value;

                    if (quizSettingsWindow != null)
                    {
                        quizSettingsWindow.Closed += quizSettingsWindow_Closed;
                        quizSettingsWindow.QuizSettingsUpdated += quizSettingsWindow_QuizSettingsUpdated;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as QuizSettingsWindow, but the dialog is also owned by this
        /// window and shown in the taskbar, and it is torn down from its Closing event.
        /// </summary>
        private CourseSettingsWindow CourseSettingsWindow
        {
            get { return courseSettingsWindow; }
            set
            {
                if (courseSettingsWindow != value)
                {
                    if (courseSettingsWindow != null)
                    {
                        courseSettingsWindow.CourseUpdatedEvent -= CourseUpdated;
                        courseSettingsWindow.Closing -= SettingsWindowClosing;
                    }

                    courseSettingsWindow = value;

                    if (courseSettingsWindow != null)
                    {
                        courseSettingsWindow.ShowInTaskbar = true;
                        courseSettingsWindow.Owner = this;
                        courseSettingsWindow.CourseUpdatedEvent += CourseUpdated;
                        courseSettingsWindow.Closing += SettingsWindowClosing;
                    }
                }
            }
        }

        /// <summary>
        /// Outside subscribers get the new course first. Then the view model's CourseForSession is
        /// replaced, and the next course settings dialog opens with that value.
        /// </summary>
        private void CourseUpdated(CourseV7 course)
        {
            if (CourseUpdatedEvent != null)
            {
                Dispatcher.Invoke(CourseUpdatedEvent, course);
            }

            MyContext.CourseForSession = course;
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// attendeesWindow must be non-null because its LastCourseAttendanceInfo seeds the view
        /// model. DataContext is assigned first, which runs Window_DataContextChanged and hooks
        /// every view-model event. Only then can AttendeesWindow and ParticipantsOpen be set, since
        /// ParticipantsOpen goes through MyContext.
        /// </summary>
        public QuizzingSessionWindow(AttendeesWindow attendeesWindow, bool attendeesWindowIsOpen, QuizzingSession quizzingSession, CourseV7 course, ProfileV3 profile)
        {
            InitializeComponent();

            // The socket is keyed by the session and course identifiers and wrapped by the API
            // object; both go to the view model, and this window keeps neither.
            FacilitatorSessionSocket facilitatorSessionSocket = DependencyResolver.Instance.CreateQuizzingFacilitatorSessionSocket(quizzingSession.Identifier, course.Identifier);
            IFacilitatorSocketApi facilitatorSocketApi = DependencyResolver.Instance.CreateFacilitatorSocketApi(facilitatorSessionSocket);

            DataContext = new QuizzingSessionViewModel(facilitatorSessionSocket, facilitatorSocketApi, attendeesWindow.LastCourseAttendanceInfo, quizzingSession, course, profile);
            AttendeesWindow = attendeesWindow;
            MyContext.ParticipantsOpen = attendeesWindowIsOpen;
        }

        #endregion

        /// <summary>
        /// Raised after the final close has run. It is queued with BeginInvoke, so subscribers run
        /// after the Closing handler returns rather than inside it.
        /// </summary>
        public event Action SessionClosed;

        /// <summary>
        /// Must be called by the owner after construction; this window re-raises the view model's
        /// initialization events as SessionInitializedEvent or SessionInializationFailedEvent.
        /// </summary>
        public void Initialize()
        {
            MyContext.Initialize();
        }

        #region 

        /// <summary>
        /// Ties event subscriptions to whichever view model is current: the outgoing one is
        /// unhooked and disposed, and the incoming one is hooked. The direct casts throw if
        /// anything other than a QuizzingSessionViewModel is assigned. Setting DataContext to null,
        /// as the final close does, therefore disposes the view model.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            QuizzingSessionViewModel oldModel = (QuizzingSessionViewModel)e.OldValue;
            QuizzingSessionViewModel newModel = (QuizzingSessionViewModel)e.NewValue;

            if (oldModel != null)
            {
                oldModel.SessionInitializedEvent -= MyContext_SessionInitializedEvent;
                oldModel.SessionInializationFailedEvent -= MyContext_SessionInializationFailedEvent;
                oldModel.RequestEndQuizEvent -= MyContext_RequestEndQuizEvent;
                oldModel.RequestCloseSessionEvent -= MyContext_CloseSessionEvent;
                oldModel.QuizzingWindowVisibleEvent -= MyContext_QuizzingWindowVisibleEvent;
                oldModel.ResultsWindowVisibleEvent -= MyContext_ResultsWindowVisibleEvent;
                oldModel.ParticipantsWindowVisibleEvent -= MyContext_ParticipantsWindowVisibleEvent;
                oldModel.ReconnectingWindowVisibleEvent -= MyContext_ReconnectingWindowVisibleEvent;
                oldModel.OpenSettingsAction -= MyContext_OpenSettingsAction;
                oldModel.ErrorEvent -= MyContext_ErrorEvent;
                oldModel.ReconnectFailedEvent -= MyContext_ReconnectFailedEvent;
                oldModel.CloseSessionFailedEvent -= MyContext_CloseSessionFailedEvent;
                oldModel.OpenQuizSettingsAction -= MyContext_OpenQuizSettingsAction;
                oldModel.CourseAttendanceInfoUpdatedEvent -= MyContext_CourseAttendanceInfoUpdatedEvent;
                oldModel.AttendanceParticipantJoinedEvent -= MyContext_AttendanceParticipantJoinedEvent;
                oldModel.ParticipantsUpdatedEvent -= MyContext_ParticipantsUpdatedEvent;
                oldModel.AllParticipantsUpdatedEvent -= MyContext_AllParticipantsUpdatedEvent;
                oldModel.SubmittedParticipantsUpdatedEvent -= MyContext_SubmittedParticipantsUpdatedEvent;
                oldModel.ParticipantProgressUpdatedEvent -= MyContext_ParticipantProgressUpdatedEvent;
                oldModel.QuizzingStartedChangedEvent -= MyContext_QuizzingStartedChangedEvent;
                oldModel.TotalQuizQuestionCountChangedEvent -= MyContext_TotalQuizQuestionCountChangedEvent;
                oldModel.ParticipantsProgressPercentUpdatedEvent -= MyContext_ParticipantsProgressPercentUpdatedEvent;
                oldModel.ReconnectingWindowVisibleEvent -= ReconnectingWindowVisibleEvent;
                oldModel.Dispose();
            }
            if (newModel != null)
            {
                newModel.SessionInitializedEvent += MyContext_SessionInitializedEvent;
                newModel.SessionInializationFailedEvent += MyContext_SessionInializationFailedEvent;
                newModel.RequestEndQuizEvent += MyContext_RequestEndQuizEvent;
                newModel.RequestCloseSessionEvent += MyContext_CloseSessionEvent;
                newModel.QuizzingWindowVisibleEvent += MyContext_QuizzingWindowVisibleEvent;
                newModel.ResultsWindowVisibleEvent += MyContext_ResultsWindowVisibleEvent;
                newModel.ParticipantsWindowVisibleEvent += MyContext_ParticipantsWindowVisibleEvent;
                newModel.ReconnectingWindowVisibleEvent += MyContext_ReconnectingWindowVisibleEvent;
                newModel.OpenSettingsAction += MyContext_OpenSettingsAction;
                newModel.ErrorEvent += MyContext_ErrorEvent;
                newModel.ReconnectFailedEvent += MyContext_ReconnectFailedEvent;
                newModel.CloseSessionFailedEvent += MyContext_CloseSessionFailedEvent;
                newModel.OpenQuizSettingsAction += MyContext_OpenQuizSettingsAction;
                newModel.CourseAttendanceInfoUpdatedEvent += MyContext_CourseAttendanceInfoUpdatedEvent;
                newModel.AttendanceParticipantJoinedEvent += MyContext_AttendanceParticipantJoinedEvent;
                newModel.ParticipantsUpdatedEvent += MyContext_ParticipantsUpdatedEvent;
                newModel.AllParticipantsUpdatedEvent += MyContext_AllParticipantsUpdatedEvent;
                newModel.SubmittedParticipantsUpdatedEvent += MyContext_SubmittedParticipantsUpdatedEvent;
                newModel.ParticipantProgressUpdatedEvent += MyContext_ParticipantProgressUpdatedEvent;
                newModel.QuizzingStartedChangedEvent += MyContext_QuizzingStartedChangedEvent;
                newModel.TotalQuizQuestionCountChangedEvent += MyContext_TotalQuizQuestionCountChangedEvent;
                newModel.ParticipantsProgressPercentUpdatedEvent += MyContext_ParticipantsProgressPercentUpdatedEvent;
                // This second handler on the reconnecting event passes the state to the attendees
                // window. MyContext_ReconnectingWindowVisibleEvent, hooked above, swaps this
                // window with the reconnecting window.
                newModel.ReconnectingWindowVisibleEvent += ReconnectingWindowVisibleEvent;
            }
        }

        /// <summary>
        /// Join events and attendance info are forwarded only when an attendees window is held. The
        /// other forwarders below call it without a check and rely on it being set while a view
        /// model is attached.
        /// </summary>
        private void MyContext_AttendanceParticipantJoinedEvent(List<AttendeesViewModel.AttendanceParticipantJoinEvent> attendanceParticipantJoinEvents)
        {
            if (AttendeesWindow != null)
            {
                AttendeesWindow.OnAttendanceParticipantJoinEvent(attendanceParticipantJoinEvents);
            }
        }
        /// <summary>
        /// Passes the view model's current ParticipantsOpen flag along with the reconnecting state.
        /// </summary>
        private void ReconnectingWindowVisibleEvent(bool visible)
        {
            AttendeesWindow.ReconnectingWindowVisibleEvent(visible, MyContext.ParticipantsOpen);
        }

        /// <summary>
        /// The answer counts are not passed on; the attendees window is only told that the progress
        /// percentage changed.
        /// </summary>
        private void MyContext_ParticipantsProgressPercentUpdatedEvent(int effectiveAnswers, int effectiveTotalAnswers)
        {
            AttendeesWindow.ParticipantsProgressPercentUpdatedEvent();
        }

        private void MyContext_TotalQuizQuestionCountChangedEvent(int totalQuizQuestionCount)
        {
            AttendeesWindow.OnTotalQuizQuestionCountUpdated(totalQuizQuestionCount);
        }

        private void MyContext_QuizzingStartedChangedEvent(bool quizStarted)
        {
            AttendeesWindow.OnQuizStartedUpdated(quizStarted);
        }

        /// <summary>
        /// Progress is keyed by participant Guid and the dictionary is passed straight to the
        /// attendees window.
        /// </summary>
        private void MyContext_ParticipantProgressUpdatedEvent(Dictionary<Guid, VoteProgress> participantProgress)
        {
            AttendeesWindow.OnCurrentParticipantQuizProgressUpdated(participantProgress);
        }

        private void MyContext_SubmittedParticipantsUpdatedEvent(Collection<Guid> submittedParticipants)
        {
            AttendeesWindow.OnSubmittedParticipantsUpdated(submittedParticipants);
        }

        private void MyContext_AllParticipantsUpdatedEvent(Collection<Participant> participants)
        {
            AttendeesWindow.OnAllParticipantsUpdated(participants);
        }

        private void MyContext_ParticipantsUpdatedEvent(ICollection<Participant> participants)
        {
            AttendeesWindow.OnParticipantsUpdated(participants);
        }


        /// <summary>
        /// Unpacks the status into course id, attendance id and its Active flag, and sends them to
        /// the attendees window with the info response.
        /// </summary>
        private void MyContext_CourseAttendanceInfoUpdatedEvent(CourseAttendanceSessionStatusV1 courseAttendanceSessionStatusV1, CourseAttendanceInfoResponseDataV1 courseAttendanceInfoResponseDataV1)
        {
            if (AttendeesWindow != null)
            {
                AttendeesWindow.OnAttendanceInfoUpdated(courseAttendanceSessionStatusV1.CourseId, courseAttendanceSessionStatusV1.AttendanceId, courseAttendanceInfoResponseDataV1, courseAttendanceSessionStatusV1.Active);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke runs subscribers synchronously on this window's thread, whichever
        /// thread the view model raises the event on.
        /// </summary>
        private void MyContext_SessionInitializedEvent()
        {
            if (SessionInitializedEvent != null)
            {
                Dispatcher.Invoke(SessionInitializedEvent);
            }
        }

        /// <summary>
        /// Subscribers are told first and then the window closes; with no subscribers this handler
        /// does nothing and the window stays open.
        /// </summary>
        private void MyContext_SessionInializationFailedEvent(Exception exception)
        {
            if (SessionInializationFailedEvent != null)
            {
                Dispatcher.Invoke(SessionInializationFailedEvent, exception);
                Close();
            }
        }

        /// <summary>
        /// Opens quiz settings modally for the shared view model. DisableOnTop is set before
        /// ShowDialog blocks, and quizSettingsWindow_Closed undoes it and drops the reference.
        /// </summary>
        private void MyContext_OpenQuizSettingsAction()
        {
            QuizSettingsWindow = new QuizSettingsWindow(MyContext);
            ontop.DisableOnTop = true;
            QuizSettingsWindow.ShowDialog();
        }

        /// <summary>
        /// Applies the full session state from the dialog to the view model.
        /// </summary>
        private void quizSettingsWindow_QuizSettingsUpdated(FullSessionState state)
        {
            MyContext.SetupFromFullSessionState(state);
        }

        private void quizSettingsWindow_Closed(object sender, EventArgs e)
        {
            ontop.DisableOnTop = false;
            QuizSettingsWindow = null;
        }

        /// <summary>
        /// The message box is deferred with TimingUtils.NextTick, and the window closes once the
        /// instructor dismisses it; that close still goes through Window_Closing.
        /// </summary>
        private void MyContext_ReconnectFailedEvent()
        {
            TimingUtils.NextTick(() =>
            {
                System.Windows.Forms.MessageBox.Show(
                    "Please check your network connection. Your previous session may still appear open to participants until you start a new session."
                    , "Session Error"
                    , System.Windows.Forms.MessageBoxButtons.OK
                    , System.Windows.Forms.MessageBoxIcon.Error
                    , System.Windows.Forms.MessageBoxDefaultButton.Button1
                    , System.Windows.Forms.MessageBoxOptions.ServiceNotification);

                Close();
            });
        }

        /// <summary>
        /// Shown at once, not deferred. No is the default button. Yes asks the view model to try
        /// closing the session again; No calls ConfirmLeaveDanglingSession instead.
        /// </summary>
        private void MyContext_CloseSessionFailedEvent()
        {
            var message = "There was a problem closing your session on the server.\n\n";
            message += "Do you want to retry closing the session?";

            var result = System.Windows.Forms.MessageBox.Show(
                message
                , "Session Error"
                , System.Windows.Forms.MessageBoxButtons.YesNo
                , System.Windows.Forms.MessageBoxIcon.Question
                , System.Windows.Forms.MessageBoxDefaultButton.Button2
                , System.Windows.Forms.MessageBoxOptions.ServiceNotification);

            var yes = result == System.Windows.Forms.DialogResult.Yes;
            if (yes)
            {
                MyContext.CloseSessionConfirmed();
            }
            else
            {
                MyContext.ConfirmLeaveDanglingSession();
            }
        }

        /// <summary>
        /// Shows only the exception's Message text, deferred to the next tick; the window stays
        /// open.
        /// </summary>
        private void MyContext_ErrorEvent(Exception err)
        {
            TimingUtils.NextTick(() =>
            {
                System.Windows.Forms.MessageBox.Show(
                    err.Message
                    , "Session Error"
                    , System.Windows.Forms.MessageBoxButtons.OK
                    , System.Windows.Forms.MessageBoxIcon.Error
                    , System.Windows.Forms.MessageBoxDefaultButton.Button1
                    , System.Windows.Forms.MessageBoxOptions.ServiceNotification);
            });
        }

        #endregion

        #region IsVisible Backing For Quizzing Window

        /// <summary>
        /// The text depends on unsubmittedQuizCount. A count of 0 gives either no status line
        /// (nobody joined) or the all-submitted line. A count of 1 uses the singular, and anything
        /// else uses the plural with the number; for example, 3 gives "There are 3 students who
        /// have not yet submitted a quiz." Only Yes calls EndQuizConfirmed; No is the default and
        /// does nothing.
        /// </summary>
        private void MyContext_RequestEndQuizEvent(int unsubmittedQuizCount, bool noParticipantsJoined)
        {
            bool yes = false;

            var message = new System.Text.StringBuilder();
            if (unsubmittedQuizCount == 0)
            {
                if (noParticipantsJoined)
                {
                    message.Append("Are you sure you want to end this quiz?\n\n");
                    message.Append("Quizzes cannot be restarted.");
                }
                else
                {
                    message.Append("Are you sure you want to end this quiz?\n\n");
                    message.Append("Quizzes cannot be restarted. All students have submitted their work.");
                }
            }
            else if (unsubmittedQuizCount == 1)
            {
                message.Append("Are you sure you want to end this quiz?\n\n");
                message.Append("Quizzes cannot be restarted. There is 1 student who has not yet submitted a quiz.");
            }
            else
            {
                message.Append("Are you sure you want to end this quiz?\n\n");
                message.Append("Quizzes cannot be restarted. There are " + unsubmittedQuizCount + " students who have not yet submitted a quiz.");
            }

            var result = System.Windows.Forms.MessageBox.Show(
                message.ToString()
                , "End Quiz"
                , System.Windows.Forms.MessageBoxButtons.YesNo
                , System.Windows.Forms.MessageBoxIcon.Question
                , System.Windows.Forms.MessageBoxDefaultButton.Button2
                , System.Windows.Forms.MessageBoxOptions.ServiceNotification);

            yes = result == System.Windows.Forms.DialogResult.Yes;
            if (yes)
            {
                MyContext.EndQuizConfirmed();
            }
        }

        /// <summary>
        /// This goes through Window_Closing, which still cancels the close and asks for
        /// confirmation while IsInitialized and IgnoreCloseEvents are both true.
        /// </summary>
        private void MyContext_CloseSessionEvent()
        {
            Close();
        }

        /// <summary>
        /// The visibility handlers act only while IgnoreCloseEvents is true and do nothing
        /// otherwise. They also need Window_Loaded to have run, because the child windows are
        /// created there.
        /// </summary>
        private void MyContext_QuizzingWindowVisibleEvent(bool visible)
        {
            if (!MyContext.IgnoreCloseEvents) { return; }

            if (visible) { quizWindow.Show(); }
            else { quizWindow.Hide(); }
        }

        private void MyContext_ResultsWindowVisibleEvent(bool visible)
        {
            if (!MyContext.IgnoreCloseEvents) { return; }

            if (visible) { resultsWindow.Show(); }
            else { resultsWindow.Hide(); }
        }

        private void MyContext_ParticipantsWindowVisibleEvent(bool visible)
        {
            if (!MyContext.IgnoreCloseEvents) { return; }

            if (visible) { AttendeesWindow.Show(); }
            else { AttendeesWindow.Hide(); }
        }

        /// <summary>
        /// While reconnecting, this window is hidden and the reconnecting window is shown in its
        /// place; false reverses both.
        /// </summary>
        private void MyContext_ReconnectingWindowVisibleEvent(bool visible)
        {
            if (!MyContext.IgnoreCloseEvents) { return; }

            if (visible)
            {
                Hide();
                reconnectingWindow.Show();
            }
            else
            {
                Show();
                reconnectingWindow.Hide();
            }
        }

        #endregion

        #region Settings Window Open Request

        /// <summary>
        /// Opens course settings on the session's course, passing true and false. Interaction is
        /// blocked and on-top is disabled until SettingsWindowClosing restores both.
        /// </summary>
        private void MyContext_OpenSettingsAction()
        {
            CourseSettingsWindow = new CourseSettingsWindow(MyContext.CourseForSession, true, false);

            MyContext.IgnoreInteraction = true;
            ontop.DisableOnTop = true;
            CourseSettingsWindow.ShowDialog();
        }

        /// <summary>
        /// Attached as the dialog's Closing handler. Setting CourseSettingsWindow to null here
        /// detaches this handler and CourseUpdated from the closing dialog.
        /// </summary>
        public void SettingsWindowClosing(object obj, System.ComponentModel.CancelEventArgs e)
        {
            MyContext.IgnoreInteraction = false;
            ontop.DisableOnTop = false;
            CourseSettingsWindow = null;
        }

        #endregion

        #region Window Event Handlers

        /// <summary>
        /// The child windows share the view model and are created here, not in the constructor, so
        /// they exist only after load. Every window registered with the Ontoppifier includes the
        /// attendees window taken over in the constructor.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            quizWindow = new QuizzingWindow(MyContext);
            resultsWindow = new QuizzingResultsWindow(MyContext);
            reconnectingWindow = new QuizzingReconnectingWindow(MyContext);

            ontop = new Ontoppifier();
            ontop.RegisterWindow(this);
            ontop.RegisterWindow(AttendeesWindow);
            ontop.RegisterWindow(quizWindow);
            ontop.RegisterWindow(resultsWindow);
            ontop.RegisterWindow(reconnectingWindow);
        }

        /// <summary>
        /// While the view model is initialized and IgnoreCloseEvents is set, the close is always
        /// cancelled. The instructor is asked to confirm, and on Yes the view model is told to
        /// close the session, but the window itself stays open either way. In all other cases the
        /// session is stopped and everything is torn down.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (MyContext.IsInitialized && MyContext.IgnoreCloseEvents)
            {
                // Interaction is blocked while the modal box is up and restored afterwards,
                // whatever the answer.
                MyContext.IgnoreInteraction = true;
                var yes = false;

                var unsubmittedQuizCount = MyContext.UnsubmittedQuizCount;
                var noParticipantsJoined = MyContext.AllJoinedParticipantsCount == 0;
                var quizzingActive = MyContext.QuizzingActive;

                // got to the point where we are doing the quiz
                var message = new System.Text.StringBuilder();
                // For example, with quizzing active and 2 unsubmitted quizzes, the text warns that
                // the quiz will stop and that 2 students have not submitted. When quizzing is not
                // active, only the disconnect warning appears.
                if (quizzingActive)
                {
                    if (unsubmittedQuizCount == 0)
                    {
                        if (noParticipantsJoined)
                        {
                            message.Append("Are you sure you want to end this session?\n\n");
                            message.Append("Ending your session will stop the quiz and disconnect you from the server. Quizzes cannot be restarted.");
                        }
                        else
                        {
                            message.Append("Are you sure you want to end this session?\n\n");
                            message.Append("Ending your session will stop the quiz and disconnect you from the server. Quizzes cannot be restarted. All students have submitted their work.");
                        }
                    }
                    else if (unsubmittedQuizCount == 1)
                    {
                        message.Append("Are you sure you want to end this session?\n\n");
                        message.Append("Ending your session will stop the quiz and disconnect you from the server. Quizzes cannot be restarted. There is 1 student who has not yet submitted a quiz.");
                    }
                    else
                    {
                        message.Append("Are you sure you want to end this session?\n\n");
                        message.Append("Ending your session will stop the quiz and disconnect you from the server. Quizzes cannot be restarted. There are " + unsubmittedQuizCount + " students who have not yet submitted a quiz.");
                    }
                }
                else
                {
                    message.Append("Are you sure you want to end this session?\n\n");
                    message.Append("Ending your session will disconnect you from the server.");
                }

                var result = System.Windows.Forms.MessageBox.Show(
                    message.ToString()
                    , "End Session"
                    , System.Windows.Forms.MessageBoxButtons.YesNo
                    , System.Windows.Forms.MessageBoxIcon.Question
                    , System.Windows.Forms.MessageBoxDefaultButton.Button2
                    , System.Windows.Forms.MessageBoxOptions.ServiceNotification);

                yes = result == System.Windows.Forms.DialogResult.Yes;
                if (yes)
                {
                    MyContext.CloseSessionConfirmed();
                }

                MyContext.IgnoreInteraction = false;
                // Cancel is set after either answer, so this branch never lets the window close.
                e.Cancel = true;
            }
            else
            {
                // Teardown: both stop calls go to the gateway client first, quiz before session,
                // and then the child windows are closed. Each null check covers a close that
                // happens before Window_Loaded created that window.
                App.GatewayClient.QuizStop(MyContext.Session);
                App.GatewayClient.QuizzingSessionStop(MyContext.Session, MyContext.CourseForSession);

                if (quizWindow != null) { quizWindow.Close(); }
                if (resultsWindow != null) { resultsWindow.Close(); }
                if (reconnectingWindow != null) { reconnectingWindow.Close(); }

                // The attendees window is closed when it is flagged to close with the session or
                // the participants pane was not open. Otherwise it stays open and is handed to
                // AttendeesWindowOwnershipReleased subscribers, if there are any.
                if (AttendeesWindow.ShouldCloseOnSessionClose || !MyContext.ParticipantsOpen)
                {
                    AttendeesWindow.ChangeMode(AttendeesViewModel.SessionMode.NONE);   // in a session mode the attendees window cancels its own close
                    AttendeesWindow.Close();
                }
                else if (AttendeesWindowOwnershipReleased != null)
                {
                    Dispatcher.Invoke(AttendeesWindowOwnershipReleased, AttendeesWindow);
                }

                // ontop is null if the window closes before loading. The attendees window is
                // unregistered before Dispose because it may outlive this window.
                if (ontop != null)
                {
                    ontop.UnregisterWindow(AttendeesWindow);
                    ontop.Dispose();
                }
                // Releasing through the property resets the attendees window to SessionMode.NONE
                // and clears its Topmost and its CloseCanceled hook.
                AttendeesWindow = null;

                // Runs Window_DataContextChanged, which unhooks and disposes the view model.
                DataContext = null;

                if (SessionClosed != null)
                {
                    Dispatcher.BeginInvoke(SessionClosed);
                }
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// DragMove is called only while the left button is actually down, because WPF throws when
        /// DragMove is called otherwise.
        /// </summary>
        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        #endregion
    }
}
