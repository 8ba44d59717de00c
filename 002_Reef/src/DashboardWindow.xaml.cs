/*
 * Runs the main dashboard window. It owns a view model, shows one dashboard page at a time in a
 * frame, and opens, tracks and tears down the child windows for quizzes, polling and quizzing
 * sessions, results, attendees, course settings, profile changes and errors. Most child windows
 * and pages are held through properties whose setters detach handlers from the old instance and
 * attach them to the new one, so assigning null is how a window or page is released. Sessions are
 * started on request from the model or a page, are built in a delegate passed to
 * TimingUtils.NextTick, and hide the dashboard once they are initialized. Closing a quizzing
 * session or the last results window shows the dashboard again. On close, pages and the model are
 * torn down in order, and then either a sign-out event or an exit event is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Reef.Gateway;
using Reef.Utilities;
using System.Diagnostics;
using System.Windows.Controls;
using System.Drawing;
using System.ComponentModel;


namespace Reef
{
    /// <summary>
    /// Represents the window containing all dashboard controls
    /// </summary>
    public partial class DashboardWindow: Window, IResultsHostWindow
    {
        #region Members
        /// <summary>
        /// Assigning a StartQuizWindow wires its session-created, closed and
        /// initialization-complete handlers and also calls Initialize on it. The window is shown
        /// modally only later, from QuizWindow_InitializationCompleteEvent. Assigning null detaches
        /// the old window's handlers without closing it. Because of the equality check, assigning
        /// the instance already held does nothing.
        /// </summary>
        private StartQuizWindow QuizWindow
        {
            get
            {
                return quizWindow;
            }
            set
            {
                if(quizWindow != value) {
                    if(quizWindow != null) {
                        quizWindow.QuizzingSessionCreated -= QuizzingSessionCreated;
                        quizWindow.Closed -= quizWindow_Closed;
                        quizWindow.InitializationCompleteEvent -= QuizWindow_InitializationCompleteEvent;
                    }
                    quizWindow = value;
                    if(quizWindow != null) {
                        quizWindow.QuizzingSessionCreated += QuizzingSessionCreated;
                        quizWindow.Closed += quizWindow_Closed;
                        quizWindow.InitializationCompleteEvent += QuizWindow_InitializationCompleteEvent;
                        quizWindow.Owner = this;
                        quizWindow.Initialize();
                    }
                }
            }
        }
        /// <summary>
        /// Holds the polling session while it starts and runs. Swapping the value moves the close,
        /// course-updated, initialization success and failure, and attendees-ownership handlers
        /// from the old window to the new one; null only detaches them. Owner is set later, in
        /// PollingSessionWindow_SessionInitializedEvent.
        /// </summary>
        private PollingSessionWindow PollingSessionWindow
        {
            get
            {
                return pollingSessionWindow;
            }
            set
            {
                if(pollingSessionWindow != value) {
                    if(pollingSessionWindow != null) {
                        pollingSessionWindow.SessionClosed -= PollingSessionClosed;
                        pollingSessionWindow.CourseUpdatedEvent -= this.OnCourseUpdatedEvent;
                        pollingSessionWindow.SessionInitializedEvent -= PollingSessionWindow_SessionInitializedEvent;
                        pollingSessionWindow.SessionInializationFailedEvent -= PollingSessionWindow_SessionInializationFailedEvent;
                        pollingSessionWindow.AttendeesWindowOwnershipReleased -= PollingSessionWindow_AttendeesWindowOwnershipReleased;
                    }
                    pollingSessionWindow = value;
                    if(pollingSessionWindow != null) {
                        pollingSessionWindow.SessionClosed += PollingSessionClosed;
                        pollingSessionWindow.CourseUpdatedEvent += this.OnCourseUpdatedEvent;
                        pollingSessionWindow.SessionInitializedEvent += PollingSessionWindow_SessionInitializedEvent;
                        pollingSessionWindow.SessionInializationFailedEvent += PollingSessionWindow_SessionInializationFailedEvent;
                        pollingSessionWindow.AttendeesWindowOwnershipReleased += PollingSessionWindow_AttendeesWindowOwnershipReleased;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same handler swap as PollingSessionWindow. Closing a quizzing session also
        /// brings the dashboard back, through QuizzingSessionClosed.
        /// </summary>
        private QuizzingSessionWindow QuizzingSessionWindow
        {
            get
            {
                return quizzingSessionWindow;
            }
            set
            {
                if(quizzingSessionWindow != value) {
                    if(quizzingSessionWindow != null) {
                        quizzingSessionWindow.SessionClosed -= QuizzingSessionClosed;
                        quizzingSessionWindow.CourseUpdatedEvent -= this.OnCourseUpdatedEvent;
                        quizzingSessionWindow.SessionInitializedEvent -= QuizzingSessionWindow_SessionInitializedEvent;
                        quizzingSessionWindow.SessionInializationFailedEvent -= QuizzingSessionWindow_SessionInializationFailedEvent;
                        quizzingSessionWindow.AttendeesWindowOwnershipReleased -= QuizzingSessionWindow_AttendeesWindowOwnershipReleased;
                    }
                    quizzingSessionWindow = value;
                    if(quizzingSessionWindow != null) {
                        quizzingSessionWindow.SessionClosed += QuizzingSessionClosed;
                        quizzingSessionWindow.CourseUpdatedEvent += this.OnCourseUpdatedEvent;
                        quizzingSessionWindow.SessionInitializedEvent += QuizzingSessionWindow_SessionInitializedEvent;
                        quizzingSessionWindow.SessionInializationFailedEvent += QuizzingSessionWindow_SessionInializationFailedEvent;
                        quizzingSessionWindow.AttendeesWindowOwnershipReleased += QuizzingSessionWindow_AttendeesWindowOwnershipReleased;
                    }
                }
            }
        }
        /// <summary>
        /// Only the Closed handler is tracked. It reloads the history page and shows the dashboard
        /// again.
        /// </summary>
        private QuizzingResultsWindow QuizResultsWindow
        {
            get
            {
                return quizResultsWindow;
            }
            set
            {
                if(quizResultsWindow != value) {
                    if(quizResultsWindow != null) {
                        quizResultsWindow.Closed -= QuizzingResultsWindow_Closed;
                    }
                    quizResultsWindow = value;
                    if(quizResultsWindow != null) {
                        quizResultsWindow.Closed += QuizzingResultsWindow_Closed;
                    }
                }
            }
        }
        /// <summary>
        /// This setter has no equality check. Assigning the window already held unsubscribes and
        /// then resubscribes its Closed handler, so it still ends with a single subscription, and
        /// Owner is set again.
        /// </summary>
        private ProfileChangeWindow ProfileChangeWindow
        {
            get
            {
                return profileChangeWindow;
            }
            set
            {
                if(profileChangeWindow != null) {
                    profileChangeWindow.Closed -= ProfileChangeWindow_Closed;
                }
                profileChangeWindow = value;
                if(profileChangeWindow != null) {
                    profileChangeWindow.Owner = this;
                    profileChangeWindow.Closed += ProfileChangeWindow_Closed;
                }
            }
        }
        /// <summary>
        /// A created course is reported through CourseCreatedWindowEvent into the same
        /// OnCourseUpdatedEvent path as course edits. The Closing handler sets this property to
        /// null, which removes the handlers.
        /// </summary>
        public CreateNewCourseWindow CreateNewCourseWindow
        {
            get
            {
                return createNewCourseWindow;
            }
            set
            {
                if(createNewCourseWindow != null) {
                    createNewCourseWindow.CourseCreatedWindowEvent -= this.OnCourseUpdatedEvent;
                    createNewCourseWindow.Closing -= this.OnAddCourseWindowClosing;
                }
                createNewCourseWindow = value;
                if(createNewCourseWindow != null) {
                    createNewCourseWindow.CourseCreatedWindowEvent += this.OnCourseUpdatedEvent;
                    createNewCourseWindow.Closing += this.OnAddCourseWindowClosing;
                    createNewCourseWindow.Owner = this;
                }
            }
        }

        /// <summary>
        /// Course edits flow into MyContext.OnCourseUpdated. Closing the window clears this
        /// property through CourseSettingsWindow_Closing.
        /// </summary>
        private CourseSettingsWindow CourseSettingsWindow
        {
            get
            {
                return courseSettingsWindow;
            }
            set
            {
                if(courseSettingsWindow != null) {
                    courseSettingsWindow.CourseUpdatedEvent -= this.OnCourseUpdatedEvent;
                    courseSettingsWindow.Closing -= CourseSettingsWindow_Closing;
                }
                courseSettingsWindow = value;
                if(courseSettingsWindow != null) {
                    courseSettingsWindow.Owner = this;
                    courseSettingsWindow.CourseUpdatedEvent += this.OnCourseUpdatedEvent;
                    courseSettingsWindow.Closing += CourseSettingsWindow_Closing;
                }
            }
        }

        /// <summary>
        /// At most one attendees window is tracked. Besides its Closing handler, the window's
        /// OnAttendanceInfoUpdated is added to the private AttendanceInfoUpdatedWindowEvent, so
        /// model attendance updates are relayed only to the window currently held. The session
        /// paths set Owner back to null right after assigning a new window here.
        /// </summary>
        private AttendeesWindow AttendeesWindow
        {
            get
            {
                return attendeesWindow;
            }
            set
            {
                if(attendeesWindow != null) {
                    attendeesWindow.Closing -= AttendeesWindowClosing;
                    AttendanceInfoUpdatedWindowEvent -= attendeesWindow.OnAttendanceInfoUpdated;
                }
                attendeesWindow = value;
                if(attendeesWindow != null) {
                    attendeesWindow.Closing += AttendeesWindowClosing;
                    AttendanceInfoUpdatedWindowEvent += attendeesWindow.OnAttendanceInfoUpdated;
                    attendeesWindow.Owner = this;
                }
            }
        }
        /// <summary>
        /// Holds the dialog opened by LaunchGradebookErrorEvent. Link_RequestNavigate and the OK
        /// callback close it through this property, and closing it sets the property back to null.
        /// </summary>
        private CustomErrorWindow CustomErrorWindow
        {
            get
            {
                return customErrorWindow;
            }
            set
            {
                if(customErrorWindow != null) {
                    customErrorWindow.Closing -= CustomErrorWindowClosing;
                }
                customErrorWindow = value;
                if(customErrorWindow != null) {
                    customErrorWindow.Closing += CustomErrorWindowClosing;
                    customErrorWindow.Owner = this;
                }
            }
        }
        /// <summary>
        /// The page is created on first read through the setter, so the AddNewCourse handler is
        /// attached to the instance that is returned. Replacing the page, or setting it to null,
        /// calls Cleanup on the old one, and Window_Closing relies on that. Reading the property
        /// after it was set to null creates a fresh page.
        /// </summary>
        private AddCoursePage AddCoursePage
        {
            get
            {
                if(addCoursePage == null)
                {
                    AddCoursePage = new AddCoursePage(MyContext);
                }
                return addCoursePage;
            }
            set
            {
                if(addCoursePage != value)
                {
                    if(addCoursePage != null)
                    {
                        addCoursePage.AddNewCourse -= AddNewCourse;
                        addCoursePage.Cleanup();
                    }
                    addCoursePage = value;
                    if(addCoursePage != null)
                    {
                        addCoursePage.AddNewCourse += AddNewCourse;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same lazy creation as AddCoursePage. The page's requests to start polling,
        /// start quizzing and edit the course are routed to this window's handlers.
        /// </summary>
        private CourseInfoPage CourseInfoPage
        {
            get
            {
                if(courseInfoPage == null)
                {
                    CourseInfoPage = new CourseInfoPage(MyContext);
                }
                return courseInfoPage;
            }
            set
            {
                if(courseInfoPage != value)
                {
                    if(courseInfoPage != null)
                    {
                        courseInfoPage.StartPollingSession -= StartPollingSession;
                        courseInfoPage.StartQuizzingSession -= StartQuizzingSession;
                        courseInfoPage.UpdateCourse -= UpdateCourse;
                        courseInfoPage.Cleanup();
                    }
                    courseInfoPage = value;
                    if(courseInfoPage != null)
                    {
                        courseInfoPage.StartPollingSession += StartPollingSession;
                        courseInfoPage.StartQuizzingSession += StartQuizzingSession;
                        courseInfoPage.UpdateCourse += UpdateCourse;
                    }
                }
            }
        }
        /// <summary>
        /// Caches one history page per course identifier, so each course keeps its own page between
        /// navigations. Assigning null unsubscribes every cached page and calls Cleanup on it
        /// before the map is dropped. If no map was ever created, assigning null matches the null
        /// field and nothing happens.
        /// </summary>
        private Dictionary<Guid, HistoryPageV2> HistoryPageMap
        {
            get
            {
                if(historyPageMap == null) {
                    historyPageMap = new Dictionary<Guid, HistoryPageV2>();
                }
                return historyPageMap;
            }
            set
            {
                if(historyPageMap != value) {
                    if(value == null) {
                        foreach(Guid key in historyPageMap.Keys) {
                            HistoryPageV2 historyPage = historyPageMap[key];
                            historyPage.CreatePollingResults -= CreatePollingResults;
                            historyPage.CreateQuizzingResults -= CreateQuizzingResults;
                            historyPage.Cleanup();
                        }
                    }
                    historyPageMap = value;
                }
            }
        }
        /// <summary>
        /// Requires a selected course, because SelectedCourseId.Value throws
        /// InvalidOperationException when it is null. The getter creates a page only when the
        /// course has none yet. The setter keeps the first page stored for a course; a later value
        /// for the same course is ignored and never subscribed. For example, courses A and B yield
        /// two pages, and switching back to A returns A's original page.
        /// </summary>
        private HistoryPageV2 CurrentHistoryPage
        {
            get
            {
                if(!HistoryPageMap.ContainsKey(MyContext.SelectedCourseId.Value)) {
                    CurrentHistoryPage = new HistoryPageV2(MyContext);
                }
                return HistoryPageMap[MyContext.SelectedCourseId.Value];
            }
            set
            {
                if(value != null) {
                    if(!HistoryPageMap.ContainsKey(MyContext.SelectedCourseId.Value)) {
                        HistoryPageV2 historyPage = value;
                        historyPage.CreatePollingResults += CreatePollingResults;
                        historyPage.CreateQuizzingResults += CreateQuizzingResults;
                        HistoryPageMap[MyContext.SelectedCourseId.Value] = historyPage;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same per-course cache as HistoryPageMap. Clearing it unsubscribes SolveConflict
        /// from each roster page and calls Cleanup on it.
        /// </summary>
        private Dictionary<Guid, RosterPage> RosterPageMap
        {
            get
            {
                if(rosterPageMap == null) {
                    rosterPageMap = new Dictionary<Guid, RosterPage>();
                }
                return rosterPageMap;
            }
            set
            {
                if(rosterPageMap != value) {
                    if(value == null) {
                        foreach(Guid key in rosterPageMap.Keys) {
                            RosterPage rosterPage = rosterPageMap[key];
                            rosterPage.SolveConflict -= SolveConflict;
                            rosterPage.Cleanup();
                        }
                    }
                    rosterPageMap = value;
                }
            }
        }
        /// <summary>
        /// Works like CurrentHistoryPage: there is one roster page per selected course, created on
        /// first read, with SolveConflict wired when the page is stored.
        /// </summary>
        private RosterPage CurrentRosterPage
        {
            get
            {
                if(!RosterPageMap.ContainsKey(MyContext.SelectedCourseId.Value)) {
                    CurrentRosterPage = new RosterPage(MyContext);
                }
                return RosterPageMap[MyContext.SelectedCourseId.Value];
            }
            set
            {
                if(value != null) {
                    if(!RosterPageMap.ContainsKey(MyContext.SelectedCourseId.Value)) {
                        RosterPage rosterPage = value;
                        rosterPage.SolveConflict += SolveConflict;
                        RosterPageMap[MyContext.SelectedCourseId.Value] = rosterPage;
                    }
                }
            }
        }
        /// <summary>
        /// Lazily created like AddCoursePage. The page's edit request opens ProfileChangeWindow
        /// through EditProfile.
        /// </summary>
        private ProfilePage ProfilePage
        {
            get
            {
                if(profilePage == null)
                {
                    ProfilePage = new ProfilePage(MyContext);
                }
                return profilePage;
            }
            set
            {
                if(profilePage != value)
                {
                    if(profilePage != null)
                    {
                        profilePage.EditProfile -= EditProfile;
                        profilePage.Cleanup();
                    }
                    profilePage = value;
                    if(profilePage != null)
                    {
                        profilePage.EditProfile += EditProfile;
                    }
                }
            }
        }
        /// <summary>
        /// Setting this navigates the frame and then refreshes the new page, so every navigation
        /// through NavigateToPage refreshes the page, even a cached one. Null navigates the frame
        /// to nothing and skips the refresh. Gateway events and mouse-down in the window are
        /// forwarded to whatever this property holds.
        /// </summary>
        private IDashboardPageBase CurrentPage
        {
            get
            {
                return currentPage;
            }
            set
            {
                currentPage = value;
                pageFrame.Navigate(currentPage);
                if(currentPage != null) {
                    currentPage.Refresh();
                }
            }
        }
        /// <summary>
        /// Raised from Window_Closing when the window closes without a sign-out.
        /// </summary>
        public event Action ExitAppEvent;
        /// <summary>
        /// Raised from Window_Closing after the model reports a sign-out.
        /// </summary>
        public event Action SignOutEvent;
        /// <summary>
        /// Private relay from the model's attendance updates to the attendees window.
        /// AttendanceInfoUpdatedEvent raises it on the dispatcher thread, and the AttendeesWindow
        /// setter adds and removes the held window's handler.
        /// </summary>
        private event Action<Guid, Guid?, CourseAttendanceInfoResponseDataV1, bool> AttendanceInfoUpdatedWindowEvent;

        /// <summary>
        /// Remembers the sidebar column width at the moment it is collapsed, so
        /// OnSidebarVisibleChanged can restore that width.
        /// </summary>
        private GridLength sidebarWidth;
        
        #region Private Properties
        /// <summary>
        /// Indicates whether or not the user is signing out or simply
        /// closing the application.
        /// </summary>
        private bool SigningOut
        {
            get;
            set;
        }
        
        /// <summary>
        /// Gets the dashboard's underlying view model.
        /// </summary>
        private DashboardViewModel MyContext
        {
            get
            {
                // The cast throws InvalidCastException if DataContext holds another type. It
                // returns null once Window_Closing has cleared DataContext.
                return (DashboardViewModel)this.DataContext;
            }
        }
        #endregion Private Properties
        #endregion Members

        #region Constructor
        /// <summary>
        /// Instantiates a <c>DashboardWindow</c> object.
        /// </summary>
        /// <param name="profile">The logged in instructor's profile.</param>
        public DashboardWindow(ProfileV3 profile): this(DashboardViewModel.DashboardContextualAction.NONE, null, profile) {}

        /// <summary>
        /// Results windows currently open for this host. The list is filled and emptied through
        /// RegisterResultWindow and UnregisterResultWindow.
        /// </summary>
        private List<ResultsWindow> resultsWindows = new List<ResultsWindow>();
        /// <summary>
        /// The view model is built from the profile, the contextual action and the optional course
        /// id. It must be assigned to DataContext before the calls that follow, because MyContext
        /// reads it back from there. The gateway subscription made here is undone in
        /// Window_Closing.
        /// </summary>
        public DashboardWindow(DashboardViewModel.DashboardContextualAction contextualAction, Guid? courseId, ProfileV3 profile) {
            InitializeComponent();
            DataContext = new DashboardViewModel(profile, contextualAction, courseId);
            MyContext.ResetGravatarImage();
            MyContext.LoadUserSettings();
            MyContext.PopulateCourseSidebar();

            App.GatewayClient.GatewayEvent += fwdGatewayEvent;
            pageFrame.NavigationService.Navigated += this.NavigationService_Navigated;
        }

        /// <summary>
        /// Removes the journal entry after each navigation, so back history does not build up in
        /// the frame. Pages stay alive only through the fields and maps of this window.
        /// </summary>
        private void NavigationService_Navigated(object sender, NavigationEventArgs e) {
            var frame = sender as Frame;
            frame.NavigationService.RemoveBackEntry();
        }

        /// <summary>
        /// Gateway events go only to the page on screen; cached pages that are not shown do not
        /// receive them.
        /// </summary>
        public void fwdGatewayEvent(Object source, GatewayEventArgs e) {
            CurrentPage.onGatewayEvent(e);
        }

        #endregion Constructor

        #region UIEventHandlers
        /// <summary>
        /// Handles attach and detach of the underlying model object.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both values are cast directly, so DataContext may hold only a DashboardViewModel or
            // null.
            DashboardViewModel oldModel = (DashboardViewModel) e.OldValue;
            DashboardViewModel newModel = (DashboardViewModel) e.NewValue;
            
            // The old model is detached from every handler and then disposed, so clearing
            // DataContext in Window_Closing releases the model as well.
            if(oldModel != null) {
                oldModel.PropertyChanged -= MyContext_PropertyChanged;
                oldModel.SignedOut -= MyContext_SignedOut;
                oldModel.Navigate -= NavigateToPage;
                oldModel.AttendanceInfoUpdatedEvent -= AttendanceInfoUpdatedEvent;
                oldModel.LaunchGradebookEvent -= this.LaunchGradebookEvent;
                oldModel.LaunchGradebookErrorEvent -= this.LaunchGradebookErrorEvent;
                oldModel.StartPollEvent -= this.StartPollEvent;
                oldModel.StartQuizEvent -= this.StartQuizEvent;
                oldModel.ErrorEvent -= this.ErrorEvent;
                oldModel.Dispose();
            }
            
            if(newModel != null) {
                newModel.PropertyChanged += MyContext_PropertyChanged;
                newModel.SignedOut += MyContext_SignedOut;
                newModel.Navigate += NavigateToPage;
                newModel.AttendanceInfoUpdatedEvent += AttendanceInfoUpdatedEvent;
                newModel.LaunchGradebookEvent += this.LaunchGradebookEvent;
                newModel.LaunchGradebookErrorEvent += this.LaunchGradebookErrorEvent;
                newModel.StartPollEvent += this.StartPollEvent;
                newModel.StartQuizEvent += this.StartQuizEvent;
                newModel.ErrorEvent += this.ErrorEvent;
            }
        }

        
        /// <summary>
        /// Uses the selected course. If no course matches, FirstOrDefault returns null, and that
        /// null is passed on to StartQuizWindow.
        /// </summary>
        private void StartQuizzingSession() {
            var selectedCourse = MyContext.Courses.FirstOrDefault(x =>  x.Identifier == MyContext.SelectedCourseId);
            StartQuizzingSession(selectedCourse);
        }
        
        /// <summary>
        /// Assigning QuizWindow wires its handlers and starts initialization. The dialog opens once
        /// initialization completes.
        /// </summary>
        private void StartQuizzingSession(CourseV7 selectedCourse) {
            QuizWindow = new StartQuizWindow(MyContext.Profile, selectedCourse);
        }

        /// <summary>
        /// Requests from the model name a course id, and ids that match no course are ignored.
        /// </summary>
        private void StartQuizEvent(Guid courseId) {
            var course = MyContext.Courses.FirstOrDefault(x => x.Identifier == courseId);
            if (course != null) {
                StartQuizzingSession(course);
            }
        }

        /// <summary>
        /// Model-requested poll. StartPollingSession ignores ids that match no course.
        /// </summary>
        private void StartPollEvent(Guid courseId) {
            StartPollingSession(courseId);
        }

        /// <summary>
        /// Shared by the course settings window, the course creation window and both session
        /// windows to push a changed course into the model.
        /// </summary>
        private void OnCourseUpdatedEvent(CourseV7 course) {
            MyContext.OnCourseUpdated(course);
        }

        /// <summary>
        /// Initialization failed. The spinner stops, and the window is shown and closed at a
        /// position far outside the visible screen. The property is then cleared so its handlers
        /// detach, and the user gets a message box.
        /// </summary>
        private void PollingSessionWindow_SessionInializationFailedEvent(Exception exception) {
            MyContext.SpinnerIsActive = false;

            //simulate a momentary flash of the 
            this.PollingSessionWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            this.PollingSessionWindow.Left = -10000;
            this.PollingSessionWindow.Top = -10000;
            this.PollingSessionWindow.Show();
            this.PollingSessionWindow.Close();

            this.PollingSessionWindow = null;
            System.Windows.MessageBox.Show("Unable to start session. Check your internet connection and try again.", "Start Session", MessageBoxButton.OK);
        }
        
        /// <summary>
        /// Initialization succeeded. The session window becomes owned by the dashboard and is
        /// shown, and the dashboard hides until another window brings it back.
        /// </summary>
        private void PollingSessionWindow_SessionInitializedEvent() {
            MyContext.SpinnerIsActive = false;
            this.PollingSessionWindow.Owner = this;
            this.PollingSessionWindow.Show();
            this.Hide();
        }
        
        /// <summary>
        /// Unlike the polling failure path, the quizzing window is only dropped; it is not shown
        /// off screen and closed.
        /// </summary>
        private void QuizzingSessionWindow_SessionInializationFailedEvent(Exception exception) {
            MyContext.SpinnerIsActive = false;
            this.QuizzingSessionWindow = null;
            System.Windows.MessageBox.Show("Unable to start session. Check your internet connection and try again.", "Start Session", MessageBoxButton.OK);
        }
        
        /// <summary>
        /// Same as the polling case. QuizzingSessionClosed shows the dashboard again later.
        /// </summary>
        private void QuizzingSessionWindow_SessionInitializedEvent() {
            MyContext.SpinnerIsActive = false;
            this.QuizzingSessionWindow.Owner = this;
            this.QuizzingSessionWindow.Show();
            this.Hide();
        }

		/// <summary>
		/// Dispatcher.Invoke runs the relay on this window's dispatcher thread and waits for it to
		/// finish, so the attendees window handler can touch its controls whichever thread raised
		/// the event. The null check skips the call when no attendees window is subscribed.
		/// </summary>
		private void AttendanceInfoUpdatedEvent(Guid courseId, Guid? attendanceId, CourseAttendanceInfoResponseDataV1 courseAttendanceInfo, bool isActive)
        {
            if (this.AttendanceInfoUpdatedWindowEvent != null) {
                this.Dispatcher.Invoke(this.AttendanceInfoUpdatedWindowEvent, courseId, attendanceId, courseAttendanceInfo, isActive);
            }
        }

        /// <summary>
        /// Builds the message as three inlines, with a link to the instructor web base in the
        /// middle, and shows it modally in CustomErrorWindow. The OK callback closes that window,
        /// and closing it clears the property through CustomErrorWindowClosing.
        /// </summary>
        private void LaunchGradebookErrorEvent() {
            Run run1 = new Run("REEF is having trouble launching the gradebook. You can also access your gradebook by signing in to ");
            Run run2 = new Run("REEF Education");
            Run run3 = new Run(" online.");
            Hyperlink link = new Hyperlink(run2) {
                NavigateUri = new System.Uri(ServerPath.GET_INSTRUCTOR_WEB_BASE()),
                TextDecorations = null
            };
            // Link_RequestNavigate opens the address and then closes the dialog.
            link.RequestNavigate += Link_RequestNavigate;

            List<Inline> text = new List<Inline>();
            text.Add(run1);
            text.Add(link);
            text.Add(run3);

            CustomErrorWindow = new CustomErrorWindow("Unable to launch Gradebook", text, SystemIcons.Error, "OK", null, (obj) => { CustomErrorWindow.Close(); }, null);
            CustomErrorWindow.ShowDialog();
        }

        /// <summary>
        /// Detaches itself from the clicked link and opens the address through the shell, so the
        /// system's default handler is used. It then closes the error dialog.
        /// </summary>
        private void Link_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (sender is Hyperlink)
            {
                Hyperlink link = sender as Hyperlink;
                link.RequestNavigate -= Link_RequestNavigate;
            }
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            CustomErrorWindow.Close();
        }

        /// <summary>
        /// A null token leads to the error dialog instead of a launch. Otherwise the address is the
        /// base, then "/launch/", the token and the fixed query. For token "abc" and a null course
        /// id, the string ends in "/launch/abc?=gradebook&amp;courseId=", because a null Guid?
        /// concatenates as an empty string.
        /// </summary>
        private void LaunchGradebookEvent(UuidToken token, Guid? courseId) {
            if (token != null)
            {
                Process.Start(new ProcessStartInfo(ServerPath.GET_INSTRUCTOR_WEB_BASE() + "/launch/" + token.Token + "?=gradebook&courseId=" + courseId) { UseShellExecute = true });
            }
            else
            {
                this.LaunchGradebookErrorEvent();
            }
        }

        private void ErrorEvent(Exception error) {
            ErrorMessage.Show(error);
        }

        /// <summary>
        /// Responds to updates to the underlying model.
        /// </summary>
        private void MyContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only two property names are handled here, and the strings must match the names the
            // model raises.
            if(e.PropertyName == "IsSidebarEnabled") {
                OnSidebarVisibleChanged();
            }
            else if(e.PropertyName == "SelectedCourseAdapter") {
                OnSelectedCourseAdapterChanged(); 
            }
        }
        
        /// <summary>
        /// Marks the close as a sign-out before closing, so Window_Closing raises SignOutEvent
        /// instead of ExitAppEvent.
        /// </summary>
        private void MyContext_SignedOut() {
            SigningOut = true;
            this.Close();
        }

        /// <summary>
        /// Collapsing saves the current width first, and reopening restores that saved width rather
        /// than a fixed value. The saved value is set only by a collapse.
        /// </summary>
        private void OnSidebarVisibleChanged() {
            if(MyContext.IsSidebarEnabled) {
                sidebarColumn.Width = sidebarWidth;
            }
            else {
                sidebarWidth = sidebarColumn.Width;
                sidebarColumn.Width = new GridLength(0);
            }
        }
        
        /// <summary>
        /// An open attendees window for a different course is closed when the selection changes,
        /// and its Closing handler then clears AttendeesWindow. A window for the same course stays
        /// open.
        /// </summary>
        private void OnSelectedCourseAdapterChanged() {
            if(AttendeesWindow != null) {
                Guid? windowCourseId = AttendeesWindow.CurrentCourseId;
                Guid? myContextCourseId = MyContext.SelectedCourseId;
                if(windowCourseId != myContextCourseId) {
                    AttendeesWindow.Close();
                }
            }
        }
        
        /// <summary>
        /// Handles the closing of this window.
        /// </summary>
        private void Window_Closing(object sender, EventArgs e)
        {
            // The teardown runs in this order. Gateway and navigation handlers are removed first,
            // so no late event is forwarded to a page being destroyed. Cached pages are then
            // nulled so their setters call Cleanup, and the frame is emptied. After that the model
            // is detached, account data is cleared and the attendees window is closed. The
            // sign-out or exit event is raised last.
            App.GatewayClient.GatewayEvent -= fwdGatewayEvent;
            pageFrame.NavigationService.Navigated -= this.NavigationService_Navigated;
            
            // Destroy all pages
            this.AddCoursePage = null;
            this.CourseInfoPage = null;
            this.ProfilePage = null;
            this.HistoryPageMap = null;
            this.RosterPageMap = null;
            // Destroy current page
            this.CurrentPage = null;

            // Destroy context
            this.DataContext = null;

            // Account data is cleared on both sign-out and a plain exit.
            UserAccountData.Instance.ClearData();
            
            if(this.AttendeesWindow != null) {
                AttendeesWindow.Close();
            }

            // SigningOut is set only by MyContext_SignedOut.
            if(this.SigningOut)
            {
                if (this.SignOutEvent != null)
                {
                    this.SignOutEvent();
                }
            }
            else
            {
                if (this.ExitAppEvent != null)
                {
                    this.ExitAppEvent();
                }
            }
        }

        /// <summary>
        /// Each child-window closing handler clears its property, which removes this window's
        /// handlers and drops the reference.
        /// </summary>
        public void OnAddCourseWindowClosing(Object obj, CancelEventArgs e) {
            CreateNewCourseWindow = null;
        }

        private void AttendeesWindowClosing(object sender, CancelEventArgs e) {
            AttendeesWindow = null;
        }

        private void CustomErrorWindowClosing(object sender, CancelEventArgs e) {
            CustomErrorWindow = null;
        }

        private void CourseSettingsWindow_Closing(object sender, CancelEventArgs e) {
            CourseSettingsWindow = null;
        }

        /// <summary>
        /// Opens course creation modally for the profile's institution. A created course reaches
        /// the model through OnCourseUpdatedEvent.
        /// </summary>
        public void AddNewCourse(object sender, RoutedEventArgs e)
        {
            CreateNewCourseWindow = new CreateNewCourseWindow(MyContext.Profile.InstitutionName);
            CreateNewCourseWindow.ShowDialog();
        }

        /// <summary>
        /// Looks up the course the same way as StartQuizzingSession, so selectedCourse is null if
        /// no course matches.
        /// </summary>
        private void UpdateCourse(object sender, RoutedEventArgs e) {
            var selectedCourse = MyContext.Courses.FirstOrDefault(x => x.Identifier == MyContext.SelectedCourseId);
            CourseSettingsWindow = new CourseSettingsWindow(selectedCourse, false, false);
            CourseSettingsWindow.ShowDialog();
        }

        /// <summary>
        /// A session window hands the attendees window back when it releases it. Assigning the
        /// window here re-attaches the Closing handler and the attendance relay and makes the
        /// dashboard its owner again.
        /// </summary>
        private void QuizzingSessionWindow_AttendeesWindowOwnershipReleased(AttendeesWindow attendeesWindow) {
            AttendeesWindow = attendeesWindow;
        }

        private void PollingSessionWindow_AttendeesWindowOwnershipReleased(AttendeesWindow attendeesWindow) {
            AttendeesWindow = attendeesWindow;
        }

        /// <summary>
        /// Starts a new polling session for the selected course.
        /// </summary>
        private void StartPollingSession()
        {
            // Does nothing when no course is selected.
            if(MyContext.SelectedCourseId.HasValue) {
                StartPollingSession(MyContext.SelectedCourseId.Value);
            }
        }
        
        /// <summary>
        /// Course ids that match no course are ignored. The spinner is turned on at once, and the
        /// session is built inside a delegate passed to TimingUtils.NextTick rather than inline.
        /// </summary>
        private void StartPollingSession(Guid courseId)
        {
            var course = MyContext.Courses.FirstOrDefault(x => x.Identifier == courseId);

            if(course != null) {
                MyContext.SpinnerIsActive = true;

                // useExisting tells the session window whether an attendees window was already
                // open. A new attendees window gets the attendance info cached for the course, or
                // a null info and id if nothing is cached, and is left without an owner.
                Action createPollingSession = () => {
                    bool useExisting = true;
                    CourseAttendanceInfoResponseDataV1 attendanceInfo = null;
                    if(MyContext.CourseAttendanceInfoMap.ContainsKey(course.Identifier)) {
                        attendanceInfo = MyContext.CourseAttendanceInfoMap[course.Identifier];
                    }
                    Guid? attendanceId = attendanceInfo == null ? null : new Guid?(attendanceInfo.Identifier);
                    if(AttendeesWindow == null) {
                        AttendeesWindow = new AttendeesWindow(course.Identifier, attendanceId, attendanceInfo);
                        AttendeesWindow.Owner = null;
                        useExisting = false;
                    }
                    PollingSessionWindow = new PollingSessionWindow(AttendeesWindow, useExisting, course, MyContext.Profile);
                    // The outcome handlers for this call are wired by the property setter above,
                    // and both of them turn the spinner off.
                    PollingSessionWindow.Initialize();
                };

                TimingUtils.NextTick(createPollingSession);
            }
        }
        
        /// <summary>
        /// Drops the reference and detaches its handlers.
        /// </summary>
        private void PollingSessionClosed()
        {
           PollingSessionWindow = null;
        }
        
        /// <summary>
        /// Drops the session window and shows the dashboard, which was hidden when the session
        /// started.
        /// </summary>
        private void QuizzingSessionClosed()
        {
            QuizzingSessionWindow = null;
            this.Show();
        }
        #endregion UI Event Handlers

        #region UIControlEventHandlers

        /// <summary>
        /// Deletes the selected course.
        /// </summary>
        private void DeleteCourse(object sender, RoutedEventArgs e)
        {
            // The default button is Cancel, so the course is deleted only on an explicit OK.
            StringBuilder deleteMessage = new StringBuilder();
            deleteMessage.Append("Are you sure you want to delete this course?\n\n");
            deleteMessage.Append("The course will be removed from your course list and archived on our servers. ");
            deleteMessage.Append("Students will still have access to the course on their devices but will not be able to join sessions. ");

            MessageBoxResult messageResult = MessageBox.Show(deleteMessage.ToString(), "Delete Course", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);

            if(messageResult == MessageBoxResult.OK)
            {
                MyContext.DeleteSelectedCourse();
            }
        }

        /// <summary>
        /// Runs when the start-quiz dialog produces a session. The dialog is released first. The
        /// quizzing session window is then built in a delegate passed to TimingUtils.NextTick,
        /// reusing or creating the attendees window the same way as StartPollingSession. The course
        /// comes from the current selection.
        /// </summary>
        private void QuizzingSessionCreated(QuizzingSession quizzingSession) {
            QuizWindow = null;

            var course = MyContext.Courses.FirstOrDefault(x => x.Identifier == MyContext.SelectedCourseId);
            
            MyContext.SpinnerIsActive = true;

            TimingUtils.NextTick(() => {
                bool useExisting = true;
                CourseAttendanceInfoResponseDataV1 attendanceInfo = null;

                if(MyContext.CourseAttendanceInfoMap.ContainsKey(course.Identifier))
                {
                    attendanceInfo = MyContext.CourseAttendanceInfoMap[course.Identifier];
                }
                Guid? attendanceId = attendanceInfo == null ? null : new Guid?(attendanceInfo.Identifier);
                if (AttendeesWindow == null) {
                    AttendeesWindow = new AttendeesWindow(course.Identifier, attendanceId, attendanceInfo);
                    AttendeesWindow.Owner = null;
                    useExisting = false;
                }
                QuizzingSessionWindow = new QuizzingSessionWindow(AttendeesWindow, useExisting, quizzingSession, course, MyContext.Profile);
                QuizzingSessionWindow.Initialize();

                // Resets the course page's session selection once the session window has been
                // created.
                this.CourseInfoPage.ResetSessionSelectionIndex();
            });
        }

        /// <summary>
        /// Fires only while the dialog is still held. QuizzingSessionCreated detaches the dialog
        /// first, so this covers a dialog closed before any session was created.
        /// </summary>
        private void quizWindow_Closed(Object sender, EventArgs e) {
            QuizWindow = null;
            this.CourseInfoPage.ResetSessionSelectionIndex();
        }

        /// <summary>
        /// The null check covers a dialog that was released before its initialization finished.
        /// </summary>
        private void QuizWindow_InitializationCompleteEvent() {
            if(QuizWindow != null) {
                QuizWindow.ShowDialog();
            }
        }

        #region Results Creation Handlers

        /// <summary>
        /// Each results window gets a new Guid, under which the polling model registers a results
        /// view model. When there are questions, the first sorted question's adapter is
        /// preselected; the lookup throws KeyNotFoundException if that question has no entry. The
        /// dashboard hides, and it reappears only when UnregisterResultWindow sees the last results
        /// window go.
        /// </summary>
        public void CreatePollingResults(PollingSessionViewModel model)
        {
            Guid resultsWindowId = Guid.NewGuid();

            ResultsWindowViewModel resultsViewModel = model.RegisterResultsModel(resultsWindowId);

            if(model.SortedQuestions.Count > 0) {
                QuestionV5 firstQuestion = model.SortedQuestions.First();
                if(firstQuestion != null) {
                    resultsViewModel.SelectedQuestionAnswerAdapter = model.QuestionAnswerDictionary[firstQuestion.Identifier];
                }
            }
            resultsViewModel.SlidePanelOpen = true;

            ResultsWindow resultsWindow = new ResultsWindow(this, resultsViewModel, resultsWindowId, null);
            // LastQuestionDeleted closes every registered results window, and
            // UnregisterResultWindow detaches this handler again.
            resultsWindow.LastQuestionDeleted += this.MyContext_LastQuestionDeleted;
            resultsWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            resultsWindow.Show();
            this.Hide();
            if(this.AttendeesWindow != null) {
                this.AttendeesWindow.Close();
            }
        }

        /// <summary>
        /// The quizzing results window is owned by the dashboard, is not topmost and has its own
        /// taskbar entry. The screen-share warning is turned off on the model before the window is
        /// shown.
        /// </summary>
        private void CreateQuizzingResults(QuizzingSessionViewModel model)
        {
            model.ScreenShareWarningIsShowing = false;
            QuizzingResultsWindow resultsWindow = new QuizzingResultsWindow(model);
            resultsWindow.Topmost = false;
            resultsWindow.ShowInTaskbar = true;
            QuizResultsWindow = resultsWindow;
            QuizResultsWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            QuizResultsWindow.Owner = this;
            QuizResultsWindow.Show();
            this.Hide();
            if(this.AttendeesWindow != null) {
                this.AttendeesWindow.Close();
            }
        }

        /// <summary>
        /// Reloads the history page for the selected course before the dashboard is shown. Like
        /// CurrentHistoryPage, this needs a selected course.
        /// </summary>
        private void QuizzingResultsWindow_Closed(Object sender, EventArgs e) {
            this.CurrentHistoryPage.ReloadSessions();
            QuizResultsWindow = null;
            this.Show();
        }

        #endregion

        #region ProfileChange

        private void ProfileChangeWindow_Closed(object sender, EventArgs e) {
            this.ProfileChangeWindow = null;
        }

        /// <summary>
        /// Opens the profile editor modally. Closing it clears ProfileChangeWindow.
        /// </summary>
        public void EditProfile(ProfileModel model)
        {
            ProfileChangeWindow = new ProfileChangeWindow(model);
            ProfileChangeWindow.ShowDialog();
        }

        #endregion ProfileChange

        #region Online Enrollment Handlers
        
        /// <summary>
        /// Roster conflicts are handled in a modal window bound to the conflict model. That window
        /// is not tracked in a field.
        /// </summary>
        public void SolveConflict(RosterConflictViewModel model) {
            RosterConflictWindow rosterConflictWindow = new RosterConflictWindow();
            rosterConflictWindow.DataContext = model;
            rosterConflictWindow.Owner = this;
            rosterConflictWindow.ShowDialog();
        }

        #endregion Online Enrollment Handlers

        #region Menu Handlers

        /// <summary>
        /// Shows the dashboard again after the About window closes.
        /// </summary>
        private void AboutMenuWindow_Closed(object sender, EventArgs e) {
            this.Show();
        }

        #endregion Menu Handlers
        #endregion UIControlEventHandlers

        #region Private Methods
        #region Page Navigation

        /// <summary>
        /// Maps a page type to its cached instance. Null empties the frame but leaves CurrentPage
        /// unchanged, and types not listed are ignored. The history and roster instances depend on
        /// the selected course.
        /// </summary>
        private void NavigateToPage(Type page) {
            if (page == null) {
                pageFrame.Navigate(null);
            } else if(page == typeof(AddCoursePage)) {
                CurrentPage = AddCoursePage;
            } else if(page == typeof(CourseInfoPage)) {
                CurrentPage = CourseInfoPage;
            } else if(page == typeof(HistoryPageV2)) {
                CurrentPage = CurrentHistoryPage;
            } else if(page == typeof(RosterPage)) {
                CurrentPage = CurrentRosterPage;
            } else if(page == typeof(ProfilePage)) {
                CurrentPage = ProfilePage;
            }
        }

        #endregion Page Navigation
        #region Page Fields

        /// <summary>
        /// Backing fields for the properties above. A null value means the window or page is not
        /// currently held.
        /// </summary>
        private StartQuizWindow quizWindow;
        private PollingSessionWindow pollingSessionWindow;
        private QuizzingSessionWindow quizzingSessionWindow;
        private QuizzingResultsWindow quizResultsWindow;
        private ProfileChangeWindow profileChangeWindow;
        private CreateNewCourseWindow createNewCourseWindow;
        private CourseSettingsWindow courseSettingsWindow;
        private AttendeesWindow attendeesWindow;
        private CustomErrorWindow customErrorWindow;
        private AddCoursePage addCoursePage;
        private CourseInfoPage courseInfoPage;
        private Dictionary<Guid, HistoryPageV2> historyPageMap;
        private Dictionary<Guid, RosterPage> rosterPageMap;
        private ProfilePage profilePage;
        private IDashboardPageBase currentPage;

        #endregion Page Fields

        #region Page Events

        #endregion Page Events
        #endregion Private Methods

        #region UIControlEvents

        /// <summary>
        /// Hands the gradebook launch to the model.
        /// </summary>
        private void LauchGradebook_MouseDown(object sender, MouseButtonEventArgs e)
        {
            MyContext.LaunchGradebook();
        }

        /// <summary>
        /// Acts only when an archived course is selected.
        /// </summary>
        private void Unarchive_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(MyContext.SelectedArchivedCourseAdapter != null) {
                MyContext.UnarchiveCourse(MyContext.SelectedArchivedCourseAdapter.CourseId); 
            }
        }

        /// <summary>
        /// Needs a selected course with active attendance and an attendance id. An existing
        /// attendees window is reused as it is. A new one is owned by the dashboard through the
        /// setter, unlike the ownerless windows created for sessions.
        /// </summary>
        private void ViewAttendees_MouseDown(object sender, MouseButtonEventArgs e) {
            if(MyContext.SelectedCourseAdapter != null) {
                if(MyContext.SelectedCourseAdapter.IsAttendanceActive) {
                    if(MyContext.SelectedCourseAdapter.AttendanceId.HasValue) {
                        if(this.AttendeesWindow == null) {
                            CourseAttendanceInfoResponseDataV1 attendanceInfo = null;
                            if(MyContext.CourseAttendanceInfoMap.ContainsKey(MyContext.SelectedCourseAdapter.CourseId)) {
                                attendanceInfo = MyContext.CourseAttendanceInfoMap[MyContext.SelectedCourseAdapter.CourseId];
                            }
                            this.AttendeesWindow = new AttendeesWindow(MyContext.SelectedCourseAdapter.CourseId, MyContext.SelectedCourseAdapter.AttendanceId.Value, attendanceInfo);
                        }
                        this.AttendeesWindow.Show();
                    }
                }
            }
        }

        /// <summary>
        /// The base OnMouseDown is not called; the click is passed to the current page instead.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e) {
            if(this.CurrentPage != null) {
                this.CurrentPage.FireMouseDown();
            }
        }

        /// <summary>
        /// The About window is modal and owned by the dashboard, and its Closed handler shows the
        /// dashboard again.
        /// </summary>
        private void AboutMenu_Click(object sender, RoutedEventArgs e) {
            AboutWindow aboutMenuWindow = new AboutWindow() { DataContext = new AboutWindowViewModel() };
            aboutMenuWindow.Closed += AboutMenuWindow_Closed;
            aboutMenuWindow.Owner = this;
            aboutMenuWindow.ShowDialog();
        }

        /// <summary>
        /// Iterates over a copy, because a window that is closing may unregister itself and remove
        /// its entry from resultsWindows during the loop.
        /// </summary>
        public void MyContext_LastQuestionDeleted() {
            List<ResultsWindow> copyResultsWindow = new List<ResultsWindow>(ResultsWindows);
            for(int i = 0; i < copyResultsWindow.Count; i++) {
                copyResultsWindow[i].Close();
            }
        }

        /// <summary>
        /// Adds a results window to the list that UnregisterResultWindow and
        /// MyContext_LastQuestionDeleted work on.
        /// </summary>
        public void RegisterResultWindow(ResultsWindow resultsWindow) {
            this.resultsWindows.Add(resultsWindow);
        }

        public List<ResultsWindow> ResultsWindows {
            get {
                return this.resultsWindows;
            }
        }

        /// <summary>
        /// When the last results window leaves, the history page for the selected course receives
        /// the past-session change and the dashboard is shown. With two windows open, the first
        /// call leaves Count at 1 and changes nothing; only the second call reaches 0.
        /// </summary>
        public void UnregisterResultWindow(ResultsWindow resultsWindow, PastSessionDelta pastSessionDelta) {
            resultsWindow.LastQuestionDeleted -= MyContext_LastQuestionDeleted;
            resultsWindows.Remove(resultsWindow);


            if(this.resultsWindows.Count <= 0) {
                this.CurrentHistoryPage.UpdatePastSession(pastSessionDelta);
                this.Show();
            }
        }

        /// <summary>
        /// Attendance checks are enabled whenever the dashboard gains focus.
        /// </summary>
        private void Window_Activated(object sender, EventArgs e) {
            MyContext.EnableAttendanceCheck();
        }

        /// <summary>
        /// BeginInvoke defers the visibility test until the current work on the dispatcher, such as
        /// a Hide call, has finished. Checks stop only when the dashboard is no longer visible, for
        /// example while hidden for a session, and not when focus merely moves to another window.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e) {
            this.Dispatcher.BeginInvoke(new Action(() => {
                if(this.Visibility != System.Windows.Visibility.Visible) {
                    MyContext.DisableAttendanceCheck();
                }
            }));
        }

        #endregion UIControlEvents
    }
}
