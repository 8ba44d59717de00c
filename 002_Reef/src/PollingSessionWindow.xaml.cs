/*
 * Hosts one live polling session: the constructor creates a session, its facilitator socket and
 * API, and a PollingSessionViewModel, which becomes the DataContext. It also creates the polling
 * and reconnecting windows and takes over the attendees window. Window_DataContextChanged
 * subscribes to the view model's events, and the handlers either forward attendance data to the
 * attendees window or show message boxes and close. Instructor remote events from
 * App.GatewayClient change the question type, toggle polling or results, move the results
 * highlight or mark answers. Closing runs in two passes: the first asks for confirmation and
 * cancels, and the second, once the session is closed, tears everything down. deferClose and
 * shouldCloseAfterMessage hold back a session-close while a blocking message box is up.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Reef.Controls;
using Reef.Utilities;
using Reef.Services;
using System.Windows;
using System.Linq;
using System.Windows.Input;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Media.Imaging;
using Control = System.Windows.Controls.Control;
using System.Windows.Interop;
using Reef.Gateway;

namespace Reef
{
    public partial class PollingSessionWindow : Window, IResultsHostWindow
    {
        /// <summary>
        /// A raw flag value cast to MessageBoxOptions; every message box this window shows passes
        /// it as its options argument.
        /// </summary>
        private const System.Windows.Forms.MessageBoxOptions TaskModalOption = (System.Windows.Forms.MessageBoxOptions)0x2000;

        /// <summary>
        /// Raised synchronously on this window's dispatcher by CourseUpdated, before the view
        /// model's Course is replaced.
        /// </summary>
        public event Action<CourseV7> CourseUpdatedEvent;
        public event Action SessionInitializedEvent;
        public event Action<Exception> SessionInializationFailedEvent;
        /// <summary>
        /// Raised with BeginInvoke at the very end of Window_Closing, so listeners run after
        /// teardown and after DataContext has been cleared.
        /// </summary>
        public event Action SessionClosed;

        /// <summary>
        /// Raised when this Window is done with ownership of the AttendeesWindow
        /// </summary>
        public event Action<AttendeesWindow> AttendeesWindowOwnershipReleased;

        /// <summary>
        /// Static, so it is shared by every session window: it is saved on close once the session
        /// was initialized, and the next constructor restores it so the window reopens with the
        /// same position and size.
        /// </summary>
        private static Rect? lastBounds = null;
        /// <summary>
        /// Every companion window (polling, reconnecting, attendees, results) is registered here;
        /// the settings dialog turns it off, and it also takes the session screenshot.
        /// </summary>
        private Reef.Utilities.Ontoppifier ontoppifier = null;

        /// <summary>
        /// True only while a blocking message box is shown; MyContext_SessionClosed then records
        /// shouldCloseAfterMessage instead of closing in the middle of the dialog.
        /// </summary>
        private bool deferClose = false;
        /// <summary>
        /// Read by MyContext_Error after its message box, so a close requested during the dialog
        /// happens once the dialog is dismissed.
        /// </summary>
        private bool shouldCloseAfterMessage = false;

        private PollingWindow pollingWindow = null;
        private PollingReconnectingWindow reconnectingWindow = null;
        /// <summary>
        /// Changes only through RegisterResultWindow and UnregisterResultWindow;
        /// OnResultsOpenChanged creates windows but never adds them itself.
        /// </summary>
        private List<ResultsWindow> resultsWindows = new List<ResultsWindow>();

        private CourseSettingsWindow settingsWindow = null;
        public List<ResultsWindow> ResultsWindows { get { return resultsWindows; } }
        /// <summary>
        /// Setting it to a different window moves the course-update and Closing subscriptions from
        /// the old window to the new one, so no handler runs twice; setting the same value does
        /// nothing.
        /// </summary>
        private CourseSettingsWindow SettingsWindow
        {
            get
            {
                return settingsWindow;
            }
            set
            {
                if (this.settingsWindow != value)
                {
                    if (this.settingsWindow != null)
                    {
                        this.settingsWindow.CourseUpdatedEvent -= CourseUpdated;
                        this.settingsWindow.Closing -= this.SettingsWindowClosing;
                    }

                    this.settingsWindow = value;

                    if (this.settingsWindow != null)
                    {
                        this.settingsWindow.CourseUpdatedEvent += CourseUpdated;
                        this.settingsWindow.ShowInTaskbar = true;
                        this.settingsWindow.Owner = this;
                        this.settingsWindow.Closing += SettingsWindowClosing;
                    }
                }
            }
        }

        private AttendeesWindow attendeesWindow = null;
        /// <summary>
        /// Unlike SettingsWindow there is no equality check: the outgoing window is reset to NONE
        /// mode, made non-topmost and unsubscribed, and then the incoming one is made topmost and
        /// put into POLLING mode.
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
                    attendeesWindow.ChangeMode(AttendeesViewModel.SessionMode.POLLING);
                    attendeesWindow.CloseCanceled += AttendeesWindow_CloseCanceled;
                }
            }
        }

        /// <summary>
        /// Clears the view model's flag when the attendees window declines to close, so the session
        /// stops treating it as open.
        /// </summary>
        private void AttendeesWindow_CloseCanceled()
        {
            MyContext.ParticipantsWindowOpen = false;
        }

        /// <summary>
        /// Listeners are invoked on the dispatcher and finish before MyContext.Course is replaced,
        /// so they see the new course as an argument while the view model still holds the old one.
        /// </summary>
        private void CourseUpdated(CourseV7 course)
        {
            if (CourseUpdatedEvent != null)
            {
                Dispatcher.Invoke(CourseUpdatedEvent, course);
            }

            MyContext.Course = course;
        }

        /// <summary>
        /// Only delegates to the view model. The outcome comes back through SessionInitializedEvent
        /// or SessionInializationFailedEvent, which are already subscribed because the constructor
        /// set the DataContext.
        /// </summary>
        public void Initialize()
        {
            MyContext.Initialize();
        }

        /// <summary>
        /// Null once Window_Closing has cleared the DataContext, which is why several handlers
        /// check it first.
        /// </summary>
        private PollingSessionViewModel MyContext
        {
            get
            {
                return DataContext as PollingSessionViewModel;
            }
        }

        /// <summary>
        /// attendeesWindow must not be null, because its LastCourseAttendanceInfo is read before
        /// anything else. The companion windows are built after the DataContext is set because each
        /// one receives MyContext.
        /// </summary>
        public PollingSessionWindow(AttendeesWindow attendeesWindow, bool attendeesWindowIsOpen, CourseV7 course, ProfileV3 profile)
        {
            InitializeComponent();

            // A fresh session per window; its Identifier together with the course Identifier is
            // used to create the socket.
            PollingSession session = new PollingSession();
            FacilitatorSessionSocket SessionSocket = DependencyResolver.Instance.CreatePollingFacilitatorSessionSocket(session.Identifier, course.Identifier);
            IFacilitatorSocketApi Api = DependencyResolver.Instance.CreateFacilitatorSocketApi(SessionSocket);

            // Assigning DataContext runs Window_DataContextChanged, which hooks every view model
            // event and the TakeScreenshot delegate.
            DataContext = new PollingSessionViewModel(SessionSocket, Api, attendeesWindow.LastCourseAttendanceInfo, session, course, profile);

            ontoppifier = new Utilities.Ontoppifier();
            ontoppifier.RegisterWindow(this);

            // WindowStartupLocation has to be Manual, or the restored Top and Left would be
            // overridden by automatic placement.
            if (lastBounds != null)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Top = lastBounds.Value.Top;
                Left = lastBounds.Value.Left;
                Width = lastBounds.Value.Width;
                Height = lastBounds.Value.Height;
            }

            pollingWindow = new PollingWindow(MyContext);
            ontoppifier.RegisterWindow(pollingWindow);

            reconnectingWindow = new PollingReconnectingWindow(MyContext);
            ontoppifier.RegisterWindow(reconnectingWindow);

            // Goes through the setter, so the attendees window switches to POLLING mode and
            // topmost before ontoppifier registers it.
            this.AttendeesWindow = attendeesWindow;
            ontoppifier.RegisterWindow(attendeesWindow);

            MyContext.ParticipantsWindowOpen = attendeesWindowIsOpen;

            // Applies the expanded or collapsed size once at startup, because later changes arrive
            // only through PropertyChanged.
            OnExpandedChanged();

            // Removed again in Window_Closing, so a closed window receives no further gateway
            // events.
            App.GatewayClient.GatewayEvent += OnInstructorRemoteEvent;
        }

        /// <summary>
        /// The casts throw if the DataContext is ever set to anything other than a
        /// PollingSessionViewModel or null. Replacing the context disposes the old view model after
        /// its handlers are removed, and setting it to null in Window_Closing ends that view model.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PollingSessionViewModel oldContext = (PollingSessionViewModel)e.OldValue;
            PollingSessionViewModel newContext = (PollingSessionViewModel)e.NewValue;

            if (oldContext != null)
            {
                oldContext.PropertyChanged -= MyContext_PropertyChanged;
                oldContext.SessionInitializedEvent -= MyContext_SessionInitializedEvent;
                oldContext.SessionInializationFailedEvent -= MyContext_SessionInializationFailedEvent;
                oldContext.OpenCourseSettingsEvent -= MyContext_SettingsOpened;
                oldContext.SessionClosedEvent -= MyContext_SessionClosed;
                oldContext.TakeScreenshot = null;
                oldContext.ActiveSessionErrorEvent -= MyContext_Error;
                oldContext.SessionReconnectErrorEvent -= MyContext_SessionReconnectError;
                oldContext.EndSessionRequestDidFail -= MyContext_EndSessionRequestFailure;
                oldContext.EndSessionRequestDidStart -= MyContext_EndSessionRequestStart;
                oldContext.CourseAttendanceInfoUpdatedEvent -= MyContext_CourseAttendanceSessionStatusUpdatedEvent;
                oldContext.AttendanceParticipantJoinedEvent -= MyContext_AttendanceParticipantJoinedEvent;
                oldContext.ParticipantChangedEvent -= MyContext_ParticipantChangedEvent;
                oldContext.CurrentQuestionParticipantProgressChangedEvent -= MyContext_CurrentQuestionParticipantProgressChangedEvent;

                oldContext.Dispose();
            }

            if (newContext != null)
            {
                newContext.PropertyChanged += MyContext_PropertyChanged;
                newContext.SessionInitializedEvent += MyContext_SessionInitializedEvent;
                newContext.SessionInializationFailedEvent += MyContext_SessionInializationFailedEvent;
                newContext.OpenCourseSettingsEvent += MyContext_SettingsOpened;
                newContext.SessionClosedEvent += MyContext_SessionClosed;
                newContext.TakeScreenshot = TakeScreenshot;
                newContext.ActiveSessionErrorEvent += MyContext_Error;
                newContext.SessionReconnectErrorEvent += MyContext_SessionReconnectError;
                newContext.EndSessionRequestDidFail += MyContext_EndSessionRequestFailure;
                newContext.EndSessionRequestDidStart += MyContext_EndSessionRequestStart;
                newContext.CourseAttendanceInfoUpdatedEvent += MyContext_CourseAttendanceSessionStatusUpdatedEvent;
                newContext.AttendanceParticipantJoinedEvent += MyContext_AttendanceParticipantJoinedEvent;
                newContext.ParticipantChangedEvent += MyContext_ParticipantChangedEvent;
                newContext.CurrentQuestionParticipantProgressChangedEvent += MyContext_CurrentQuestionParticipantProgressChangedEvent;
            }
        }

        /// <summary>
        /// The forwarders from here on do nothing once the attendees window has been released
        /// during closing.
        /// </summary>
        void MyContext_AttendanceParticipantJoinedEvent(List<AttendeesViewModel.AttendanceParticipantJoinEvent> attendanceParticipantJoinEvents)
        {
            if (AttendeesWindow != null)
            {
                AttendeesWindow.OnAttendanceParticipantJoinEvent(attendanceParticipantJoinEvents);
            }
        }

        void MyContext_CurrentQuestionParticipantProgressChangedEvent(Dictionary<Guid, int> currentQuestionParticipantProgress)
        {
            if (AttendeesWindow != null)
            {
                AttendeesWindow.OnParticipantProgressUpdated(currentQuestionParticipantProgress);
            }
        }

        void MyContext_ParticipantChangedEvent(List<Participant> participants)
        {
            if (AttendeesWindow != null)
            {
                AttendeesWindow.OnParticipantsUpdated(participants);
            }
        }

        void MyContext_CourseAttendanceSessionStatusUpdatedEvent(CourseAttendanceSessionStatusV1 courseAttendanceSessionStatusV1, CourseAttendanceInfoResponseDataV1 courseAttendanceInfoResponseDataV1)
        {
            if (AttendeesWindow != null)
            {
                // Unpacks the status into course id, attendance id and active flag for the
                // attendees window's own signature.
                AttendeesWindow.OnAttendanceInfoUpdated(courseAttendanceSessionStatusV1.CourseId, courseAttendanceSessionStatusV1.AttendanceId, courseAttendanceInfoResponseDataV1, courseAttendanceSessionStatusV1.Active);
            }
        }

        /// <summary>
        /// Re-raises the view model's failure on this window's dispatcher and waits for the
        /// listeners to finish.
        /// </summary>
        private void MyContext_SessionInializationFailedEvent(Exception exception)
        {
            if (SessionInializationFailedEvent != null)
            {
                Dispatcher.Invoke(SessionInializationFailedEvent, exception);
            }
        }

        private void MyContext_SessionInitializedEvent()
        {
            if (SessionInitializedEvent != null)
            {
                Dispatcher.Invoke(SessionInitializedEvent);
            }
        }

        /// <summary>
        /// Shows the message with deferClose set, so a SessionClosed arriving during the dialog
        /// cannot close the window under it. It then leaves the session and closes unconditionally.
        /// </summary>
        private void MyContext_SessionReconnectError()
        {
            deferClose = true;
            System.Windows.Forms.MessageBox.Show("Please check your network connection. Your previous session may still appear open to participants until you start a new session.", "Lost Network Connection", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1, TaskModalOption);
            deferClose = false;

            MyContext.LeaveSession();

            Close();
        }

        /// <summary>
        /// The default button is No. Yes retries CloseSession; No marks the session closed so that
        /// Window_Closing skips the confirmation and goes straight to teardown.
        /// </summary>
        private void MyContext_EndSessionRequestFailure()
        {
            DialogResult result = System.Windows.Forms.MessageBox.Show("REEF is having trouble closing the session. Sessions that are left open will not appear in the Session History until another session is started. Would you like to try closing the session again?", "End Session", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2, TaskModalOption);
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                MyContext.CloseSession();
            }
            else
            {
                MyContext.IsSessionClosed = true;
                this.Close();
            }
        }

        private void MyContext_EndSessionRequestStart()
        {
            // Blocks input while the end-session request is in flight, so the user cannot start a
            // second close or change questions.
            IsEnabled = false;
        }

        public void MyContext_LastQuestionDeleted()
        {
            // Iterates over a copy, so the loop is unaffected if closing a window removes it from
            // ResultsWindows through UnregisterResultWindow.
            List<ResultsWindow> windows = new List<ResultsWindow>(this.ResultsWindows);
            for (int i = 0; i < windows.Count; i += 1)
            {
                windows[i].Close();
            }
        }

        /// <summary>
        /// Acts only when exactly one results window exists, because remote navigation has no way
        /// to choose among several.
        /// </summary>
        private void ResultsWindowHighLightRight()
        {
            if (this.ResultsWindows.Count == 1)
            {
                ResultsWindow[] results = this.ResultsWindows.ToArray();
                results[0].HighLightCycleRight();
            }
        }

        private void ResultsWindowHighLightLeft()
        {
            if (this.ResultsWindows.Count == 1)
            {
                ResultsWindow[] results = this.ResultsWindows.ToArray();
                results[0].HighLightCycleLeft();
            }
        }

        /// <summary>
        /// The setter hooks the new dialog's events. DisableOnTop keeps the companion windows from
        /// covering the modal dialog, and IsCourseSettingsWindowOpen makes OnInstructorRemoteEvent
        /// ignore remote input until the dialog closes; ShowDialog blocks here until then.
        /// </summary>
        private void MyContext_SettingsOpened()
        {
            SettingsWindow = new CourseSettingsWindow(MyContext.Course, isSessionActive: true, isCurrentQuestionIsActive: MyContext.CurrentQuestionIsActive);

            MyContext.IsCourseSettingsWindowOpen = true;
            this.ontoppifier.DisableOnTop = true;

            SettingsWindow.ShowDialog();
        }

        /// <summary>
        /// Runs from the settings window's Closing event; setting SettingsWindow to null also
        /// removes this handler and the course-update handler.
        /// </summary>
        public void SettingsWindowClosing(object obj, CancelEventArgs e)
        {
            this.ontoppifier.DisableOnTop = false;

            MyContext.IsCourseSettingsWindowOpen = false;
            SettingsWindow = null;
        }

        private void MyContext_SessionClosed()
        {
            if (!deferClose)
            {
                // Close is deferred to the next tick rather than called from inside the view
                // model's event.
                TimingUtils.NextTick(() => Close());
            }
            else
            {
                shouldCloseAfterMessage = true;
            }
        }

        /// <summary>
        /// First pass, while the session is open: the close is cancelled, and remote events are
        /// muted until the user answers. Yes calls CloseSession, whose SessionClosed eventually
        /// calls Close again; No unmutes remote events. Second pass: the most recent poll and the
        /// session are stopped through the gateway, then the teardown below runs.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (MyContext.IsInitialized && !MyContext.IsSessionClosed)
            {
                MyContext.IgnoreInstructorRemoteEvents = true;
                // The dialog runs on a later tick, so e.Cancel is set and Closing returns before
                // the question appears.
                TimingUtils.NextTick(() =>
                {
                    DialogResult result = System.Windows.Forms.MessageBox.Show("Are you sure you want to end your REEF Education session?", "End Session", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2, TaskModalOption);
                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        MyContext.CloseSession();
                    }
                    else
                    {
                        MyContext.IgnoreInstructorRemoteEvents = false;
                    }
                    return;
                });

                e.Cancel = true;
                return;
            }
            else
            {
                if (MyContext.MostRecentQuestion != null)
                {
                    App.GatewayClient.pollStop(MyContext.Session, MyContext.MostRecentQuestion);
                }

                App.GatewayClient.PollingSessionStop(MyContext.Session, MyContext.Course);
            }

            // Bounds are saved only for an initialized session, so a window that never connected
            // does not overwrite the last good position.
            if (MyContext.IsInitialized)
            {
                lastBounds = new Rect(Left, Top, Width, Height);
            }

            // The attendees window is closed if it wants to close with the session or the
            // participants panel is hidden; otherwise it is handed to listeners of
            // AttendeesWindowOwnershipReleased.
            if (this.AttendeesWindow.ShouldCloseOnSessionClose || !MyContext.ParticipantsWindowOpen)
            {
                // keep/close attendees window
                this.AttendeesWindow.ChangeMode(AttendeesViewModel.SessionMode.NONE);
                this.AttendeesWindow.Close();
            }
            else
            {
                // return the attendees window to the main window
                if (AttendeesWindowOwnershipReleased != null)
                {
                    Dispatcher.Invoke(AttendeesWindowOwnershipReleased, this.AttendeesWindow);
                }
            }

            if (this.ontoppifier != null)
            {
                // Unregistered explicitly before disposal because the attendees window may stay
                // open after this window is gone.
                ontoppifier.UnregisterWindow(this.AttendeesWindow);
                ontoppifier.Dispose();
            }

            // The setter returns the attendees window to NONE mode, makes it non-topmost and drops
            // the CloseCanceled subscription.
            this.AttendeesWindow = null;
            App.GatewayClient.GatewayEvent -= OnInstructorRemoteEvent;
            // Clearing the context disposes the view model through Window_DataContextChanged;
            // after this MyContext is null.
            this.DataContext = null;
            if (SessionClosed != null)
            {
                this.Dispatcher.BeginInvoke(SessionClosed);
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (this.Owner != null)
            {
                // Brings the owning window back into view once this session window has fully
                // closed.
                this.Owner.Show();
            }
        }

        void MyContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // PropertyChanged can still arrive after Window_Closing has cleared the DataContext.
            if (MyContext == null) // In the process of being closed, no longer have a context
            {
                return;
            }

            // These property names are plain strings and must match exactly what the view model
            // raises.
            if (e.PropertyName == "Expanded")
            {
                OnExpandedChanged();
            }
            else if (e.PropertyName == "ResultsWindowOpen")
            {
                OnResultsOpenChanged();
            }
            else if (e.PropertyName == "IsReconnecting")
            {
                OnReconnectingStateChanged();
            }
            else if (e.PropertyName == "ParticipantsWindowOpen")
            {
                OnParticipantWindowOpenChanged();
            }
        }

        void OnExpandedChanged()
        {
            // Expanded gives 151 by 191. Collapsed gives 30 by 200, and that size is applied on
            // the next tick rather than immediately.
            if (MyContext.Expanded)
            {
                this.Width = 151;
                this.Height = 191;
            }
            else
            {
                TimingUtils.NextTick(() =>
                    {
                        this.Width = 30;
                        this.Height = 200;
                    });
            }
        }

        /// <summary>
        /// Opening with no results windows creates one for MyContext.MostRecentQuestion, which must
        /// be non-null and present in QuestionAnswerDictionary or this throws. In every other case
        /// (closing, or opening with windows already present) the open and reconnecting state is
        /// pushed to each existing window. For example, ResultsWindowOpen true with one window open
        /// calls OnReconnectingChanged(true, IsReconnecting) on it.
        /// </summary>
        void OnResultsOpenChanged()
        {
            if (MyContext.ResultsWindowOpen && ResultsWindows.Count <= 0)
            {
                // A new id links the view model registered with MyContext to the ResultsWindow
                // built with it.
                Guid indentifier = Guid.NewGuid();

                ResultsWindowViewModel viewModel = MyContext.RegisterResultsModel(indentifier);
                viewModel.SelectedQuestionAnswerAdapter = MyContext.QuestionAnswerDictionary[MyContext.MostRecentQuestion.Identifier];


                ResultsWindow resultsWindow = new ResultsWindow(this, viewModel, indentifier, ontoppifier);
                resultsWindow.LastQuestionDeleted += MyContext_LastQuestionDeleted;
                resultsWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                resultsWindow.Show();
            }
            else
            {
                foreach (ResultsWindow resultsWindow in this.resultsWindows)
                {
                    resultsWindow.OnReconnectingChanged(MyContext.ResultsWindowOpen, MyContext.IsReconnecting);
                }
            }
        }

        void OnReconnectingStateChanged()
        {
            // While reconnecting, only the reconnecting window is visible; when the connection
            // returns, the two swap back.
            if (MyContext.IsReconnecting)
            {
                this.reconnectingWindow.Show();
                this.Hide();
            }
            else
            {
                this.Show();
                this.reconnectingWindow.Hide();
            }

            // Results windows must learn the new reconnecting state too. If results are flagged
            // open while no window exists, this call also creates one.
            OnResultsOpenChanged();
        }

        void OnParticipantWindowOpenChanged()
        {
            // The DataContext is cleared during closing, and MyContext would be null after that.
            if (DataContext == null)
            {
                return;
            }

            if (MyContext.ParticipantsWindowOpen)
            {
                if (this.AttendeesWindow != null)
                {
                    this.AttendeesWindow.Show();
                }
            }
            else
            {
                if (this.AttendeesWindow != null)
                {
                    this.AttendeesWindow.Hide();
                }
            }
        }

        /// <summary>
        /// Captures the screen that holds the polling window, not this one; the view model calls it
        /// through its TakeScreenshot delegate.
        /// </summary>
        public BitmapSource TakeScreenshot()
        {
            return this.ontoppifier.TakeScreenshot(ScreenFromWindow(this.pollingWindow));

        }

        static System.Windows.Forms.Screen ScreenFromWindow(Window window)
        {
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(window);
            // Screen.FromHandle returns the screen with the largest share of the window, or the
            // nearest screen if it is on none.
            return System.Windows.Forms.Screen.FromHandle(windowInteropHelper.Handle);
        }

        /// <summary>
        /// Copies only the working area, which excludes taskbars, into a 32bpp ARGB bitmap and
        /// converts it to a WPF BitmapSource; the width and height both come from that same
        /// rectangle.
        /// </summary>
        static BitmapSource CopyScreen(System.Windows.Forms.Screen screen)
        {
            Rectangle sourceRect = screen.WorkingArea;
            using (var bitmap = new Bitmap(sourceRect.Width, screen.WorkingArea.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen(screen.WorkingArea.Left, screen.WorkingArea.Top, 0, 0, bitmap.Size);
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(bitmap.GetHbitmap(), IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is still down, so both the event's button and
            // the live mouse state are checked.
            if (e.ChangedButton == MouseButton.Left && Mouse.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Errors are silenced while a reconnect is in progress, unless the session is already
        /// closed. Otherwise the message is shown with deferClose set, and the window closes
        /// afterwards if SessionClosed arrived during the dialog. The Toggle calls below also use
        /// this handler as their error callback.
        /// </summary>
        private void MyContext_Error(Exception err)
        {
            if (MyContext.IsReconnecting && !MyContext.IsSessionClosed)
            {
                return;
            }

            deferClose = true;
            string caption = "Session error";
            System.Windows.Forms.MessageBox.Show(err.Message, caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1, TaskModalOption);
            deferClose = false;

            if (shouldCloseAfterMessage)
            {
                Close();
            }
        }

        #region IResultsHostWindow Members

        public void RegisterResultWindow(ResultsWindow resultsWindow)
        {
            ResultsWindows.Add(resultsWindow);
            ontoppifier.RegisterWindow(resultsWindow);
        }

        /// <summary>
        /// Removing the last window sets ResultsWindowOpen to false. MyContext is checked because
        /// this can run after closing has cleared the DataContext.
        /// </summary>
        public void UnregisterResultWindow(ResultsWindow resultsWindow, PastSessionDelta pastSessionDelta)
        {
            resultsWindow.LastQuestionDeleted -= MyContext_LastQuestionDeleted;
            ResultsWindows.Remove(resultsWindow);
            ontoppifier.UnregisterWindow(resultsWindow);
            if (ResultsWindows.Count == 0 && MyContext != null)
            {
                MyContext.ResultsWindowOpen = false;
            }
        }

        /// <summary>
        /// Asks on a later tick with Cancel as the default, and deletes the question only on OK.
        /// </summary>
        public void ShowDeletionConfirmation(Guid questionId, string dialogText)
        {
            TimingUtils.NextTick(() =>
            {
                DialogResult result = System.Windows.Forms.MessageBox.Show(dialogText, "Delete Question", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2, TaskModalOption);
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    MyContext.DeleteQuestion(questionId);
                }
                return;
            });
        }
        #endregion

        #region HandleRemoteEvents
        public void OnInstructorRemoteEvent(object source, GatewayEventArgs e)
        {
            // Remote input is ignored while the end-session question, the delete dialog or the
            // settings dialog is up.
            if (MyContext.IgnoreInstructorRemoteEvents || MyContext.DeleteWindowOpen || MyContext.IsCourseSettingsWindowOpen)
            {
                return;
            }

            // Only the length (four) of this array is read, to wrap SelectedQuestionTypeIndex.
            uint[] p_questionTypes = new uint[] { POLLING_QUESTION_TYPE.MULTIPLE_CHOICE, POLLING_QUESTION_TYPE.SHORT_ANSWER, POLLING_QUESTION_TYPE.NUMERIC, POLLING_QUESTION_TYPE.TARGET };

            EventType type = e.GetInfo();
            switch (type)
            {
                case EventType.NEXT_QUESTION_TYPE:
                    // The polling window opens even when a question is active, but the type stays
                    // unchanged in that case.
                    MyContext.PollingWindowOpen = true;
                    if (MyContext.CurrentQuestionIsActive) { return; }
                    // Forward wrap: index 3 gives offset 4, and since 4 >= 4 it becomes 0.
                    uint offset = MyContext.SelectedQuestionTypeIndex + 1;
                    if (offset >= p_questionTypes.Length) { offset = 0; }
                    MyContext.SelectedQuestionTypeIndex = offset;
                    break;

                case EventType.PREV_QUESTION_TYPE:
                    MyContext.PollingWindowOpen = true;
                    if (MyContext.CurrentQuestionIsActive) { return; }
                    uint offset1 = MyContext.SelectedQuestionTypeIndex;
                    // The index is unsigned, so 0 is first raised to 4 and then decremented to 3,
                    // avoiding an underflow.
                    if (offset1 == 0) { offset1 = (uint)p_questionTypes.Length; }
                    MyContext.SelectedQuestionTypeIndex = offset1 - 1;
                    break;

                case EventType.TOGGLE_POLLING:
                    MyContext.PollingWindowOpen = true;
                    this.pollingWindow.TogglePolling();
                    break;
                
                case EventType.TOGGLE_RESULTS:
                    // Results can only be toggled once a question exists, which
                    // OnResultsOpenChanged needs when it creates a window.
                    if (MyContext.MostRecentQuestion != null)
                    {
                        MyContext.ResultsWindowOpen = !MyContext.ResultsWindowOpen;
                    }
                    break;

                case EventType.NEXT:
                    // With results open and exactly one results model, the highlight moves, but
                    // only after polling on that question is done. Otherwise a Right arrow key tap
                    // is sent through the gateway client. With results open but polling not
                    // finished, nothing happens.
                    if (MyContext.ResultsWindowOpen && MyContext.ResultModelDictionary.Count == 1)
                    {
                        ResultsWindowViewModel viewModel = MyContext.ResultModelDictionary.Values.First();
                        if (viewModel.SelectedQuestionIsDonePolling)
                        {
                            ResultsWindowHighLightRight();
                        }
                    }
                    else
                    {
                        Gateway.Client.SendKeyTap((int)Keys.Right);
                    }
                    break;

                case EventType.PREVIOUS:
                    // Mirrors NEXT, moving left or sending a Left arrow tap.
                    if (MyContext.ResultsWindowOpen && MyContext.ResultModelDictionary.Count == 1)
                    {
                        ResultsWindowViewModel viewModel = MyContext.ResultModelDictionary.Values.First();
                        if (viewModel.SelectedQuestionIsDonePolling)
                        {
                            ResultsWindowHighLightLeft();
                        }
                    }
                    else
                    {
                        Gateway.Client.SendKeyTap((int)Keys.Left);
                    }
                    break;

                case EventType.SELECT_ANSWER:
                    if (MyContext.ResultsWindowOpen && MyContext.ResultModelDictionary.Count == 1)
                    {
                        ResultsWindowViewModel viewModel = MyContext.ResultModelDictionary.Values.First();
                        if (viewModel.SelectedQuestionIsDonePolling)
                        {
                            int selectedIndex = viewModel.SelectedQuestionHighlightedAnswerIndex;
                            int count = viewModel.SelectedQuestionAnswerAdapter.QuestionAnswers.Count;
                            // -1 means no answer is highlighted.
                            if (viewModel.SelectedQuestionHighlightedAnswerIndex != -1)
                            {
                                if (viewModel.SelectedQuestionIsShortAnswer || viewModel.SelectedQuestionIsNumeric)
                                {
                                    // For short-answer and numeric questions, an index equal to
                                    // the answer count points one past the last answer and toggles
                                    // the "other" entry; the break here leaves the whole switch.
                                    if (selectedIndex == count)
                                    {
                                        MyContext.ToggleOtherAnswerForSelectedQuestion(MyContext_Error, viewModel.SelectedQuestionAnswerAdapter.QuestionId);
                                        break;
                                    }
                                }

                                List<String> list = new List<string>();

                                if (viewModel.SelectedQuestionAnswerAdapter.QuestionType == POLLING_QUESTION_TYPE.MULTIPLE_CHOICE)
                                {
                                    // The highlighted index is applied to the answer keys after
                                    // sorting, so the highlight order must match this sorted
                                    // order: for keys B, A, C sorted to A, B, C, index 1 marks B.
                                    list.AddRange(viewModel.SelectedQuestionAnswerAdapter.QuestionAnswers.Keys);
                                    list.Sort();

                                    String correctAnswer = list[viewModel.SelectedQuestionHighlightedAnswerIndex];
                                    MyContext.ToggleCorrectAnswerForSelectedQuestion(MyContext_Error, viewModel.SelectedQuestionAnswerAdapter.QuestionId, correctAnswer);
                                }
                                else if (viewModel.SelectedQuestionAnswerAdapter.QuestionType == POLLING_QUESTION_TYPE.SHORT_ANSWER ||
                                         viewModel.SelectedQuestionAnswerAdapter.QuestionType == POLLING_QUESTION_TYPE.NUMERIC)
                                {
                                    // Bucketed answers supply their answer text directly through
                                    // the highlighted item, so no sorting is needed.
                                    PollingBucketedAnswerDataGridAdapter answer = viewModel.SelectedQuestionHighlightedAnswerItem;
                                    MyContext.ToggleCorrectAnswerForSelectedQuestion(MyContext_Error, viewModel.SelectedQuestionAnswerAdapter.QuestionId, answer.Answer);
                                }

                            }
                        }
                    }
                    break;
            }
        }
        #endregion
    }
}
