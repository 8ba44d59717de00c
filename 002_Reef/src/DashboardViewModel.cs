/*
 * Backs a course dashboard. It keeps the course list loaded through the credentialed API and
 * derives two sidebar lists of adapters from it, one for active courses and one for archived ones.
 * It also tracks the single selected course and decides which page the view shows. Changes to
 * Courses flow through Courses_CollectionChanged into the sidebar lists, their counts and the
 * selection. Selection changes flow through OnAnyCourseAdapterPropertyChanged into SwitchMode,
 * which raises Navigate. A DispatcherTimer checks attendance for one active course per tick in
 * round-robin order. Asynchronous calls toggle SpinnerIsActive, log failures and raise events.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Net;
using ReefUI.Utilities;
using System.Collections.Generic;
using System.Windows.Threading;
using Reef.Utilities;
using Reef.Services;

namespace Reef
{
    /// <summary>
    /// Notifications go through the base OnPropertyChanged. Derived properties such as
    /// ShowDashboardModeBar have no backing field, so whichever setter changes their inputs
    /// re-announces them.
    /// </summary>
    public class DashboardViewModel : ObservableValidationObject
    {
        #region BACKING_FIELDS

        /// <summary>
        /// The normal gap between attendance checks. A shorter interval is used only briefly, so
        /// that a newly selected course is checked soon, and the tick handler restores this value.
        /// </summary>
        private static readonly TimeSpan AttendanceCheckTimespan = new TimeSpan(0, 0, 10);

        /// <summary>
        /// Pack URI of the bundled placeholder image. GravatarPath falls back to it whenever a
        /// candidate URL fails the HEAD check.
        /// </summary>
        public const string GRAVATAR_DEFAULT_PATH = "/REEF Education;component/Resources/Dashboard_Default_Profile_Icon.png";

        // For gravatar
        private const string GRAVATAR_PATH = "http://www.gravatar.com/avatar/";
        /// <summary>
        /// The requested avatar size, sent as the s query parameter, so HashEmail ends its URLs
        /// with .png?s=130.
        /// </summary>
        private const int PROFILE_DIM = 130;

        private string gravatarPath = GRAVATAR_DEFAULT_PATH;
        /// <summary>
        /// Built by Courses_CollectionChanged from Courses. Non-archived courses go here, and
        /// courses whose IsArchived flag is set go to the archived list below.
        /// </summary>
        private RangeObservableCollection<CourseSidebarAdapter> courseSidebarAdapterList;
        private RangeObservableCollection<CourseSidebarAdapter> archivedCourseSidebarAdapterList;
        private int courseCount;
        private int archivedCourseCount;
        private RangeObservableCollection<CourseV7> courses;
        private ProfileV3 profile;
        /// <summary>
        /// Starts as None, the enum default. SwitchMode(None) never writes it, so once set it only
        /// moves between the other modes.
        /// </summary>
        private ViewMode currentViewMode;
        /// <summary>
        /// The two selections are kept exclusive: each selection setter, when given a non-null
        /// adapter, nulls the other's field.
        /// </summary>
        private CourseSidebarAdapter selectedCourseAdapter;
        private bool isCourseExpanded;
        private CourseSidebarAdapter selectedArchivedCourseAdapter;
        private bool isArchivedCourseExpanded;
        /// <summary>
        /// A one-shot action requested at construction. AttemptCourseContextualAction carries it
        /// out after the course list loads, then resets it to NONE and null.
        /// </summary>
        private DashboardContextualAction ContextualAction { get; set; }
        private Guid? ContextualActionCourseId { get; set; }
        private bool isSidebarEnabled;

        /// <summary>
        /// Round-robin cursor holding the id of the course checked last. NextRoundRobinCourseId
        /// moves on from it, and selecting a course rewinds it by one so the selected course is
        /// checked next.
        /// </summary>
        private Guid? LastCourseIdCheckedForAttendance;
        /// <summary>
        /// True from the moment a status request is sent until its callback runs, so ticks in
        /// between skip and only one request is outstanding.
        /// </summary>
        private bool AttendanceCheckInProgress;
        /// <summary>
        /// Null while attendance checks are disabled. Always assign it through
        /// AttendanceCheckTimer, so the old timer is stopped and unhooked.
        /// </summary>
        private DispatcherTimer attendanceCheckTimer;

        #endregion BACKING_FIELDS

        #region BINDING_FIELDS

        /// <summary>
        /// The count handler is attached in the constructor to the collection created there, not in
        /// this setter.
        /// </summary>
        public RangeObservableCollection<CourseSidebarAdapter> CourseSidebarAdapterList
        {
            get
            {
                return courseSidebarAdapterList;
            }

            set
            {
                courseSidebarAdapterList = value;
                OnPropertyChanged(() => CourseSidebarAdapterList);
            }
        }

        public RangeObservableCollection<CourseSidebarAdapter> ArchivedCourseSidebarAdapterList
        {
            get
            {
                return archivedCourseSidebarAdapterList;
            }
            set
            {
                archivedCourseSidebarAdapterList = value;
                OnPropertyChanged(() => ArchivedCourseSidebarAdapterList);
            }
        }

        /// <summary>
        /// Kept in step with the sidebar list by its CollectionChanged handler. The equality check
        /// avoids repeat notifications, and CourseCountString is announced with the count because
        /// it has no field of its own.
        /// </summary>
        public int CourseCount
        {
            get
            {
                return courseCount;
            }
            set
            {
                if (courseCount != value)
                {
                    courseCount = value;
                    OnPropertyChanged(() => CourseCount);
                    OnPropertyChanged(() => CourseCountString);
                }
            }
        }

        public string CourseCountString
        {
            get
            {
                // For example, a count of 3 gives COURSES (3).
                return "COURSES (" + CourseCount + ")";
            }
        }

        public int ArchivedCourseCount
        {
            get
            {
                return archivedCourseCount;
            }
            set
            {
                if (archivedCourseCount != value)
                {
                    archivedCourseCount = value;
                    OnPropertyChanged(() => ArchivedCourseCount);
                    OnPropertyChanged(() => ArchivedCourseCountString);
                }
            }
        }

        public string ArchivedCourseCountString
        {
            get
            {
                // For example, 2 archived courses give ARCHIVE (2).
                return "ARCHIVE (" + ArchivedCourseCount + ")";
            }
        }

        /// <summary>
        /// The setter moves the Courses_CollectionChanged subscription from the old collection to
        /// the new one, so only the current collection drives the sidebar. It raises no property
        /// change and does not build adapters for items already in the new collection.
        /// </summary>
        public RangeObservableCollection<CourseV7> Courses
        {
            get
            {
                return courses;
            }
            set
            {
                if (courses != null)
                {
                    courses.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Courses_CollectionChanged);
                }

                courses = value;

                if (courses != null)
                {
                    courses.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Courses_CollectionChanged);
                }
            }
        }

        /// <summary>
        /// Latest attendance details per course id. Entries are written only when an active
        /// session's info loads, and they are not removed when attendance ends.
        /// </summary>
        public Dictionary<Guid, CourseAttendanceInfoResponseDataV1> CourseAttendanceInfoMap { get; set; }

        public ProfileV3 Profile
        {
            get
            {
                return profile;
            }
            set
            {
                // FullName is computed from Profile, so it is announced together with it.
                profile = value;
                OnPropertyChanged(() => Profile);
                OnPropertyChanged(() => FullName);
            }
        }

        public string GravatarPath
        {
            get
            {
                return gravatarPath;
            }
            set
            {
                // The candidate is checked with a synchronous HEAD request before it is stored, so
                // this setter waits on the network. A URL that answers anything but 200 OK, or
                // throws, is replaced by the bundled default.
                gravatarPath = GravatarPathIsValid(value) ? value : GRAVATAR_DEFAULT_PATH;

                OnPropertyChanged(() => GravatarPath);
            }
        }

        public ViewMode CurrentViewMode
        {
            get
            {
                return currentViewMode;
            }

            set
            {
                if (currentViewMode != value)
                {
                    // Only a real change notifies. The flags announced below are all computed from
                    // the mode, so they are re-announced here.
                    currentViewMode = value;

                    OnPropertyChanged(() => CurrentViewMode);
                    OnPropertyChanged(() => ShowProfileGroup);
                    OnPropertyChanged(() => ShowDashboardModeBar);

                    OnPropertyChanged(() => IsCourseMode);
                    OnPropertyChanged(() => IsHistoryMode);
                    OnPropertyChanged(() => IsRosterMode);
                }
            }
        }

        /// <summary>
        /// Two-way binding target. The getter compares the mode, but the setter ignores the value
        /// and always switches to Course, so assigning false also switches.
        /// </summary>
        public bool IsCourseMode
        {
            get
            {
                return CurrentViewMode == ViewMode.Course;
            }
            set
            {
                SwitchMode(ViewMode.Course);
            }
        }

        /// <summary>
        /// Same pattern as IsCourseMode, for the history page.
        /// </summary>
        public bool IsHistoryMode
        {
            get
            {
                return CurrentViewMode == ViewMode.History;
            }
            set
            {
                SwitchMode(ViewMode.History);
            }
        }

        /// <summary>
        /// Same pattern as IsCourseMode, for the roster page.
        /// </summary>
        public bool IsRosterMode
        {
            get
            {
                return CurrentViewMode == ViewMode.Roster;
            }
            set
            {
                SwitchMode(ViewMode.Roster);
            }
        }

        /// <summary>
        /// True only on the profile page, which SwitchMode reaches after clearing both selections.
        /// </summary>
        public bool ShowProfileGroup
        {
            get
            {
                return CurrentViewMode == ViewMode.Profile;
            }
        }

        public bool IsCourseArchiveWarningBannerShowing
        {
            get
            {
                return ShowDashboardModeBar && SelectedArchivedCourseAdapter != null;
            }
        }

        /// <summary>
        /// Reads the adapter's IsAttendanceActive, which this class does not observe, so the
        /// attendance callback re-announces this property after updating the adapter.
        /// </summary>
        public bool IsCourseAttendanceBannerShowing
        {
            get
            {
                return ShowDashboardModeBar && SelectedCourseAdapter != null && SelectedCourseAdapter.IsAttendanceActive;
            }
        }

        /// <summary>
        /// True while either list has a selection. IsDeleteCourseEnabled and IsEditCourseEnabled
        /// use the same test.
        /// </summary>
        public bool ShowDashboardModeBar
        {
            get
            {
                return SelectedCourseAdapter != null
                    || SelectedArchivedCourseAdapter != null;
            }
        }

        /// <summary>
        /// The setters keep at most one selection, so this returns the id of whichever one is set,
        /// or null when nothing is selected. PopulateCourseSidebar captures it before reloading.
        /// </summary>
        public Guid? SelectedCourseId
        {
            get
            {
                if (SelectedCourseAdapter != null)
                {
                    return SelectedCourseAdapter.CourseId;
                }
                else if (SelectedArchivedCourseAdapter != null)
                {
                    return SelectedArchivedCourseAdapter.CourseId;
                }
                return null;
            }
        }

        public CourseSidebarAdapter SelectedCourseAdapter
        {
            get
            {
                return selectedCourseAdapter;
            }
            set
            {
                // The archived selection is cleared through its field rather than its property, so
                // no second round of mode switching runs; OnAnyCourseAdapterPropertyChanged then
                // announces both properties. Setting null leaves the archived selection as it is.
                if (selectedCourseAdapter != value)
                {
                    selectedCourseAdapter = value;
                    if (selectedCourseAdapter != null)
                    {
                        selectedArchivedCourseAdapter = null;
                        // A newly selected active course always expands its sidebar group.
                        IsCourseExpanded = true;
                    }
                    // Also runs for null, which sends the view to the blank page.
                    OnAnyCourseAdapterPropertyChanged(selectedCourseAdapter);
                }
            }
        }

        public bool IsCourseExpanded
        {
            get
            {
                return isCourseExpanded;
            }
            set
            {
                if (isCourseExpanded != value)
                {
                    isCourseExpanded = value;
                    OnPropertyChanged(() => IsCourseExpanded);
                }
            }
        }

        public CourseSidebarAdapter SelectedArchivedCourseAdapter
        {
            get
            {
                return selectedArchivedCourseAdapter;
            }
            set
            {
                // Mirror of SelectedCourseAdapter for the archived list: a non-null value clears
                // the active selection's field and expands the archive group.
                if (selectedArchivedCourseAdapter != value)
                {
                    selectedArchivedCourseAdapter = value;
                    if (selectedArchivedCourseAdapter != null)
                    {
                        selectedCourseAdapter = null;
                        IsArchivedCourseExpanded = true;
                    }
                    OnAnyCourseAdapterPropertyChanged(selectedArchivedCourseAdapter);
                }
            }

        }
        
        public bool IsArchivedCourseExpanded
        {
            get
            {
                return isArchivedCourseExpanded;
            }
            set
            {
                if (isArchivedCourseExpanded != value)
                {
                    isArchivedCourseExpanded = value;
                    OnPropertyChanged(() => IsArchivedCourseExpanded);
                }
            }
        }

        public bool IsDeleteCourseEnabled
        {
            get
            {
                return SelectedCourseAdapter != null || SelectedArchivedCourseAdapter != null;
            }
        }

        public bool IsEditCourseEnabled
        {
            get
            {
                return SelectedCourseAdapter != null || SelectedArchivedCourseAdapter != null;
            }
        }

        /// <summary>
        /// The central reaction to a selection change. A null adapter blanks the page without
        /// changing CurrentViewMode. Otherwise it speeds up the attendance check for a selected
        /// active course, navigates to a course page, and remembers the choice under the profile
        /// email. In every case it re-announces each property derived from the selection.
        /// </summary>
        private void OnAnyCourseAdapterPropertyChanged(CourseSidebarAdapter adpater)
        {
            if (adpater == null)
            {
                // No course is going to be selected
                SwitchMode(ViewMode.None);
            }
            else
            {
                // Only for an active selection while checks are enabled. Example: with active
                // courses A, B, C and B selected, the cursor becomes A. The replacement timer
                // fires after 500 ms, so the next tick checks B, and that tick restores the 10
                // second interval.
                if (SelectedCourseAdapter != null && AttendanceCheckTimer != null)
                {
                    LastCourseIdCheckedForAttendance = PrevRoundRobinCourseId(SelectedCourseAdapter.CourseId, CourseSidebarAdapterList);
                    AttendanceCheckTimer = new DispatcherTimer
                    {
                        Interval = new TimeSpan(0, 0, 0, 0, milliseconds: 500)
                    };
                }

                // Any CourseSidebarAdapter property selection change should switch us to viewing that course...
                // if we aren't on a screen which shows courses
                if (!CurrentModeShowsCourseSidebar())
                {
                    // From the Profile, AddCourse or None mode, selecting a course opens its info
                    // page.
                    IsCourseMode = true;
                }
                else
                {
                    // Already on a course page: the mode is unchanged, but Navigate is raised
                    // again so the same page type shows the newly selected course.
                    SwitchMode(CurrentViewMode);
                }

                // PopulateCourseSidebar reads this back through CredentialsCache.LoadCourse as its
                // fallback selection. Profile must not be null here.
                CredentialsCache.SaveCourse(Profile.Email, adpater.CourseId);
            }

            // Raised on every call, even when nothing derived actually changed.
            OnPropertyChanged(() => ShowDashboardModeBar);

            OnPropertyChanged(() => IsCourseAttendanceBannerShowing);
            OnPropertyChanged(() => IsCourseArchiveWarningBannerShowing);

            OnPropertyChanged(() => SelectedCourseAdapter);
            OnPropertyChanged(() => SelectedArchivedCourseAdapter);
            OnPropertyChanged(() => IsDeleteCourseEnabled);
            OnPropertyChanged(() => IsEditCourseEnabled);
        }

        public bool IsSidebarEnabled
        {
            get
            {
                return isSidebarEnabled;
            }
            set
            {
                if (isSidebarEnabled != value)
                {
                    isSidebarEnabled = value;
                    OnPropertyChanged(() => IsSidebarEnabled);
                }
            }
        }

        public string FullName
        {
            get
            {
                if (Profile != null)
                {
                    return Profile.FirstName + " " + Profile.LastName;
                }
                return "";
            }
        }

        /// <summary>
        /// Assigning stops and unhooks any previous timer before attaching the new one, and a
        /// non-null timer starts at once. Assigning null therefore turns polling off, and assigning
        /// a fresh timer is how the interval is changed.
        /// </summary>
        private DispatcherTimer AttendanceCheckTimer
        {
            get
            {
                return attendanceCheckTimer;
            }
            set
            {
                if (attendanceCheckTimer != null)
                {
                    attendanceCheckTimer.Stop();
                    attendanceCheckTimer.Tick -= new EventHandler(AttendanceCheckTimer_Tick);
                }

                attendanceCheckTimer = value;

                if (attendanceCheckTimer != null)
                {
                    attendanceCheckTimer.Tick += new EventHandler(AttendanceCheckTimer_Tick);
                    attendanceCheckTimer.Start();
                }
            }
        }

        #endregion

        #region INVOCATION_LISTS

        public event Action SignedOut;
        public event Action<Type> Navigate;
        /// <summary>
        /// Arguments are the course id, the attendance id, the attendance info (null when the
        /// session is not active), and whether the session is active.
        /// </summary>
        public event Action<Guid, Guid?, CourseAttendanceInfoResponseDataV1, bool> AttendanceInfoUpdatedEvent;
        /// <summary>
        /// Raised with the launch token and the selected active course id, which is null when
        /// nothing or only an archived course is selected.
        /// </summary>
        public event Action<UuidToken, Guid?> LaunchGradebookEvent;
        public event Action LaunchGradebookErrorEvent;
        public event Action<Guid> StartPollEvent;
        public event Action<Guid> StartQuizEvent;

        /// <summary>
        /// Carries a user-facing message for a failed request; the failure itself is logged
        /// separately.
        /// </summary>
        public event Action<Exception> ErrorEvent;

        #endregion INVOCATION_LISTS

        #region COMMANDS

        public RelayCommand SignOutCommand { get; private set; }
        public RelayCommand SelectProfileCommand { get; private set; }
        public RelayCommand RefreshCommand { get; private set; }

        /// <summary>
        /// Called by the parameterless constructor; calling it again replaces the command objects.
        /// </summary>
        public void InitializeCommands()
        {
            SignOutCommand = new RelayCommand(SignOut);
            SelectProfileCommand = new RelayCommand(SelectProfile);
            RefreshCommand = new RelayCommand(Refresh);
        }

        #endregion COMMANDS

        #region CTORS

        /// <summary>
        /// Builds empty collections and hooks their handlers before anything can change them, then
        /// starts the attendance timer, so the first check comes about 10 seconds after
        /// construction. Profile stays null here, and it must be set before any course is selected.
        /// </summary>
        public DashboardViewModel()
        {
            ContextualAction = DashboardContextualAction.NONE;

            IsSidebarEnabled = true;
            IsCourseExpanded = true;

            Courses = new RangeObservableCollection<CourseV7>();
            CourseAttendanceInfoMap = new Dictionary<Guid, CourseAttendanceInfoResponseDataV1>();
            CourseSidebarAdapterList = new RangeObservableCollection<CourseSidebarAdapter>();
            CourseSidebarAdapterList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(CourseSidebarAdapterList_CollectionChanged);
            ArchivedCourseSidebarAdapterList = new RangeObservableCollection<CourseSidebarAdapter>();
            ArchivedCourseSidebarAdapterList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ArchivedCourseSidebarAdapterList_CollectionChanged);

            // Create the timer for checking attendance in a round-robin fashion
            AttendanceCheckTimer = new DispatcherTimer
            {
                Interval = AttendanceCheckTimespan
            };
            
            InitializeCommands();
        }

        /// <summary>
        /// Profile is assigned after the base constructor has run, so the FullName notification
        /// fires. The contextual action waits until PopulateCourseSidebar finishes loading.
        /// </summary>
        public DashboardViewModel(ProfileV3 profile, DashboardContextualAction contextualAction, Guid? contextualActionCourseId) : this()
        {
            Profile = profile;

            ContextualAction = contextualAction;
            ContextualActionCourseId = contextualActionCourseId;
        }

        #endregion CTORS

        #region CHANGE_HANDLERS

        /// <summary>
        /// Recomputes the count from the list itself rather than from the event arguments, so adds,
        /// removes, resets and range adds all give the right total.
        /// </summary>
        private void CourseSidebarAdapterList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CourseCount = CourseSidebarAdapterList != null ? CourseSidebarAdapterList.Count : 0;
        }

        private void ArchivedCourseSidebarAdapterList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ArchivedCourseCount = ArchivedCourseSidebarAdapterList != null ? ArchivedCourseSidebarAdapterList.Count : 0;
        }
        
        /// <summary>
        /// Mirrors each change to Courses into the two sidebar lists, then drops selections whose
        /// course is gone and shows the add-course page when no courses remain. New adapters are
        /// always appended with AddRange, so sidebar order follows the order in which changes
        /// arrive, not the index in Courses.
        /// </summary>
        private void Courses_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Reset rebuilds both lists from the whole collection, with one AddRange per list.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                CourseSidebarAdapterList.Clear();
                ArchivedCourseSidebarAdapterList.Clear();

                List<CourseSidebarAdapter> activeCourses = new List<CourseSidebarAdapter>();
                List<CourseSidebarAdapter> archivedCourses = new List<CourseSidebarAdapter>();
                if (Courses != null)
                {
                    foreach (CourseV7 course in Courses)
                    {
                        if (course.IsArchived)
                        {
                            archivedCourses.Add(new CourseSidebarAdapter(course));
                        }
                        else
                        {
                            activeCourses.Add(new CourseSidebarAdapter(course));
                        }
                    }
                }
                CourseSidebarAdapterList.AddRange(activeCourses);
                ArchivedCourseSidebarAdapterList.AddRange(archivedCourses);
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                // Replace finds the old adapter by the new item's id and removes it from whichever
                // list holds it, then appends a new adapter to the list that matches IsArchived. A
                // course whose archived flag changed moves between the lists, and even an
                // unchanged course moves to the end of its list.
                List<CourseSidebarAdapter> addCourseSidebarAdapterList = new List<CourseSidebarAdapter>();
                List<CourseSidebarAdapter> addArchivedCourseSidebarAdapterList = new List<CourseSidebarAdapter>();

                for (int i = 0; i < e.NewItems.Count; i++) {
                    CourseV7 course = (CourseV7) e.NewItems[i];
                    CourseSidebarAdapter adapter = CourseSidebarAdapterList.FirstOrDefault(x => x.CourseId == course.Identifier);
                    if (adapter != null)
                    {
                        CourseSidebarAdapterList.Remove(adapter);
                    }
                    adapter = ArchivedCourseSidebarAdapterList.FirstOrDefault(x => x.CourseId == course.Identifier);
                    if (adapter != null)
                    {
                        ArchivedCourseSidebarAdapterList.Remove(adapter);
                    }

                    if (course.IsArchived)
                    {
                        addArchivedCourseSidebarAdapterList.Add(new CourseSidebarAdapter(course));
                    }
                    else
                    {
                        addCourseSidebarAdapterList.Add(new CourseSidebarAdapter(course));
                    }
                }

                CourseSidebarAdapterList.AddRange(addCourseSidebarAdapterList);
                ArchivedCourseSidebarAdapterList.AddRange(addArchivedCourseSidebarAdapterList);
            }
            else
            {
                // Add, Remove and Move land here. Old items are removed by id and new items are
                // appended, so a Move re-adds the course at the end of its list.
                if (e.OldItems != null)
                {
                    foreach (CourseV7 course in e.OldItems)
                    {
                        CourseSidebarAdapter adapter = CourseSidebarAdapterList.FirstOrDefault(item => item.CourseId == course.Identifier);
                        if (adapter != null)
                        {
                            CourseSidebarAdapterList.Remove(adapter);
                        }
                        adapter = ArchivedCourseSidebarAdapterList.FirstOrDefault(item => item.CourseId == course.Identifier);
                        if (adapter != null)
                        {
                            ArchivedCourseSidebarAdapterList.Remove(adapter);
                        }
                    }
                }

                if (e.NewItems != null)
                {
                    List<CourseSidebarAdapter> addCourseSidebarAdapterList = new List<CourseSidebarAdapter>();
                    List<CourseSidebarAdapter> addArchivedCourseSidebarAdapterList = new List<CourseSidebarAdapter>();
                    foreach (CourseV7 course in e.NewItems)
                    {
                        if (course.IsArchived)
                        {
                            addArchivedCourseSidebarAdapterList.Add(new CourseSidebarAdapter(course));
                        }
                        else
                        {
                            addCourseSidebarAdapterList.Add(new CourseSidebarAdapter(course));
                        }
                    }
                    CourseSidebarAdapterList.AddRange(addCourseSidebarAdapterList);
                    ArchivedCourseSidebarAdapterList.AddRange(addArchivedCourseSidebarAdapterList);
                }
            }
            
            // A selection survives as long as its course id is still in Courses, even if its
            // adapter object was replaced. Clearing it runs OnAnyCourseAdapterPropertyChanged,
            // which blanks the page.
            if (SelectedCourseAdapter != null)
            {
                var findCourseWithId = Courses.FirstOrDefault(x => x.Identifier == SelectedCourseAdapter.CourseId);
                if (findCourseWithId == null)
                {
                    SelectedCourseAdapter = null;
                }
            }

            if (SelectedArchivedCourseAdapter != null)
            {
                var findCourseWithId = Courses.FirstOrDefault(x => x.Identifier == SelectedArchivedCourseAdapter.CourseId);
                if (findCourseWithId == null)
                {
                    SelectedArchivedCourseAdapter = null;
                }
            }

            // With no courses left, the add-course page is shown unless the Profile page is
            // showing or AddCourse is already current.
            if (Courses.Count == 0)
            {
                // Switching to AddCourse sets SelectedCourseAdapter to null, which calls SwitchMode(None)
                if (CurrentModeShowsCourseSidebar() || CurrentViewMode == ViewMode.None)
                {
                    SwitchMode(ViewMode.AddCourse);
                }
            }
        }

        #endregion CHANGE_HANDLERS

        #region EVENT_HANDLERS

        /// <summary>
        /// One step of the round-robin. It picks the next active course after the cursor and asks
        /// for its attendance status, with at most one request in flight.
        /// </summary>
        private void AttendanceCheckTimer_Tick(object sender, EventArgs e)
        {
            // Don't check for attendance when the system is sending a message in an async call and we're waiting for
            // a response
            if (SpinnerIsActive || AttendanceCheckInProgress)
            {
                return;
            }

            // Even if the timer was initially (at the time of the check)
            // faster than AttendanceCheckTimespan, the adapter's in-progress
            // check "greedy-locked" the course, preventing any other course
            // from being checked. Now that the check has finished, we need to
            // reset the timer's frequency if it got fast, and continue the
            // cycle.
            if (AttendanceCheckTimer.Interval < AttendanceCheckTimespan)
            {
                AttendanceCheckTimer = new DispatcherTimer
                {
                    Interval = AttendanceCheckTimespan
                };
            }

            // Get the next item in the round-robin
            LastCourseIdCheckedForAttendance = NextRoundRobinCourseId(LastCourseIdCheckedForAttendance, new Collection<CourseV7>(Courses.Where(x => !x.IsArchived).ToList()));

            // The cursor was just advanced over the non-archived courses in Courses order, so
            // archived courses are never checked. Example: cursor B among A, B, C gives C, and
            // cursor C wraps to A. An empty list gives null, and nothing is checked.
            if (LastCourseIdCheckedForAttendance != null)
            {
                var adapter = CourseSidebarAdapterList.FirstOrDefault(x => x.CourseId == LastCourseIdCheckedForAttendance.Value);
                // The adapter can be missing when the course is not in the active sidebar list.
                // The tick then only advances the cursor.
                if (adapter != null)
                {
                    adapter.IsCheckingForAttendance = true; // Spinner on course item gets enabled in view
                    AttendanceCheckInProgress = true;

                    DependencyResolver.Instance.CredentialedRestApi.GetAttendanceStatusForCourse(LastCourseIdCheckedForAttendance.Value, (courseAttendanceSessionStatusV1, error, payload) =>
                    {
                        // Cleared at once so the next tick may start another request, while the
                        // spinner and the results wait for the delay below.
                        AttendanceCheckInProgress = false;

                        // Results are applied 1000 ms after the response, which keeps the
                        // per-course spinner visible for at least that long.
                        InvokeAfterDelay(
                            milliseconds: 1000,
                            action: () =>
                            {
                                adapter.IsCheckingForAttendance = false; // Spinner on course item gets disabled in view
                                // On failure the adapter keeps its previous attendance state and
                                // no event is raised.
                                if (error != null)
                                {
                                    payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                                    EventLogger.Logger.LogEventPayload(payload);

                                    return;
                                }

                                adapter.IsAttendanceActive = courseAttendanceSessionStatusV1.Active;
                                adapter.AttendanceId = courseAttendanceSessionStatusV1.AttendanceId;

                                // Details are fetched only for an active session; an inactive one
                                // is reported straight away.
                                UpdateAttendanceInfoForCourse(adapter.CourseId, adapter.AttendanceId, adapter.IsAttendanceActive);

                                OnPropertyChanged(() => IsCourseAttendanceBannerShowing);
                            }
                        );
                    });
                }
            }
        }

        #endregion EVENT_HANDLERS

        #region METHODS

        /// <summary>
        /// Reports attendance for one course through AttendanceInfoUpdatedEvent. An inactive
        /// session raises the event at once with null info. An active one loads the info first,
        /// caches it in CourseAttendanceInfoMap, then raises the event. An active session needs a
        /// non-null attendanceId, since Value is read.
        /// </summary>
        private void UpdateAttendanceInfoForCourse(Guid courseId, Guid? attendanceId, bool isActive)
        {
            if (!isActive)
            {
                // Course attendance is not active
                InvokeEvent(AttendanceInfoUpdatedEvent,
                    courseId,
                    attendanceId,
                    null,
                    isActive);
                return;
            }

            DependencyResolver.Instance.CredentialedRestApi.GetAttendanceInfo(attendanceId.Value, (courseAttendanceInfo, error, payload) =>
            {
                if (error != null)
                {
                    payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    EventLogger.Logger.LogEventPayload(payload);

                    return;
                }

                CourseAttendanceInfoMap[courseId] = courseAttendanceInfo;

                InvokeEvent(AttendanceInfoUpdatedEvent,
                    courseId,
                    attendanceId,
                    courseAttendanceInfo,
                    isActive);
            });
        }

        /// <summary>
        /// Does nothing while a timer exists, and the constructor creates one, so this only takes
        /// effect after DisableAttendanceCheck.
        /// </summary>
        public void EnableAttendanceCheck()
        {
            // Only create the timer if the timer is null (i.e. attendance checks are not already enabled)
            if (AttendanceCheckTimer == null)
            {
                AttendanceCheckTimer = new DispatcherTimer
                {
                    Interval = AttendanceCheckTimespan // Check for attendance every 10 seconds while active
                };
            }
        }

        public void DisableAttendanceCheck()
        {
            // Setting null stops the timer and detaches its tick handler.
            // LastCourseIdCheckedForAttendance is kept, so re-enabling resumes after the same
            // course.
            AttendanceCheckTimer = null;
        }

        /// <summary>
        /// Returns the id after currentItem, wrapping to the start. An id that is not found makes
        /// IndexOf receive null and return -1, so (-1 + 1) % n selects the first course. A null
        /// cursor also gives the first course, and a null or empty collection gives null.
        /// </summary>
        static Guid? NextRoundRobinCourseId(Guid? currentItem, Collection<CourseV7> courseCollection)
        {
            if (courseCollection == null || courseCollection.Count == 0)
            {
                return null;
            }

            if (currentItem != null)
            {
                int currentIndex = courseCollection.IndexOf(courseCollection.FirstOrDefault(x => x.Identifier == currentItem.Value));
                return courseCollection.ElementAt((currentIndex + 1) % courseCollection.Count).Identifier;
            }
            else
            {
                return courseCollection.ElementAt(0).Identifier;
            }
        }

        /// <summary>
        /// Returns the id before currentItem, wrapping to the end. Adding Count before the modulo
        /// keeps the index non-negative: with 3 items, index 0 gives (0 + 3 - 1) % 3 = 2. An absent
        /// id yields index -1, giving (-1 + n - 1) % n, which is 1 when 3 items remain.
        /// </summary>
        static Guid? PrevRoundRobinCourseId(Guid? currentItem, Collection<CourseSidebarAdapter> courseCollection)
        {
            if (courseCollection == null || courseCollection.Count == 0)
            {
                return null;
            }

            if (currentItem != null)
            {
                int currentIndex = courseCollection.IndexOf(courseCollection.FirstOrDefault(x => x.CourseId == currentItem.Value));
                return courseCollection.ElementAt((currentIndex + courseCollection.Count - 1) % courseCollection.Count).CourseId;
            }
            else
            {
                return courseCollection.ElementAt(0).CourseId;
            }
        }

        /// <summary>
        /// Rebuilds the avatar URL from the profile email. The GravatarPath setter then checks it
        /// over the network and may store the default instead.
        /// </summary>
        public void ResetGravatarImage()
        {
            GravatarPath = HashEmail();
        }

        /// <summary>
        /// Builds the Gravatar URL from the MD5 of the trimmed, lower-cased email. The 16 hash
        /// bytes become 32 lower-case hex characters through the x2 format. The d=404 option makes
        /// the service answer 404 when no avatar exists, which GravatarPathIsValid treats as
        /// invalid. Requires Profile and its Email to be non-null.
        /// </summary>
        private string HashEmail()
        {
            MD5 md5 = MD5.Create();

            // Convert the input string to a byte array and compute the hash. 
            byte[] data = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(Profile.Email.Trim().ToLowerInvariant()));

            // Create a new Stringbuilder to collect the bytes 
            // and create a string.
            System.Text.StringBuilder sBuilder = new System.Text.StringBuilder();

            // Loop through each byte of the hashed data  
            // and format each one as a hexadecimal string. 
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString(format: "x2"));
            }

            // Return the hexadecimal string. 
            return GRAVATAR_PATH + sBuilder.ToString() + ".png?s=" + PROFILE_DIM + "&r=pg&d=404";
        }

        /// <summary>
        /// Sends a HEAD request and accepts only 200 OK. HttpWebRequest.GetResponse throws for
        /// error statuses such as 404. Any exception, including one from a string that does not
        /// form an HTTP request, yields false.
        /// </summary>
        public bool GravatarPathIsValid(string url)
        {
            try
            {
                HttpWebRequest req = WebRequest.Create(url) as HttpWebRequest;
                req.Method = "HEAD";
                HttpWebResponse response = req.GetResponse() as HttpWebResponse;
                bool result = response.StatusCode == HttpStatusCode.OK;
                response.Close();
                return result;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clean up so that disposed ViewModel does not update CourseSidebarAdapterList
        /// </summary>
        public override void Dispose()
        {
            // Stopping the timer first prevents further ticks and attendance requests from this
            // instance.
            AttendanceCheckTimer = null;

            CourseSidebarAdapterList.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(this.CourseSidebarAdapterList_CollectionChanged);
            ArchivedCourseSidebarAdapterList.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(ArchivedCourseSidebarAdapterList_CollectionChanged);
        }

        /// <summary>
        /// Selects the course with this id in whichever list holds it, looking in the active list
        /// first. Clearing the active selection first makes reselecting the same active adapter
        /// still run the full change, since the setters ignore equal values. If the id is in
        /// neither list, the active selection stays cleared.
        /// </summary>
        public void SetSelectedSidebarItem(Guid courseId)
        {
            // This causes OnAnyCourseAdapterPropertyChanged to get called...
            SelectedCourseAdapter = null;

            var adapter = CourseSidebarAdapterList.FirstOrDefault(x => x.CourseId == courseId);
            if (adapter != null)
            {
                SelectedCourseAdapter = adapter;
                return;
            }

            adapter = ArchivedCourseSidebarAdapterList.FirstOrDefault(x => x.CourseId == courseId);
            if (adapter != null)
            {
                SelectedArchivedCourseAdapter = adapter;
            }
        }

        #endregion METHODS

        #region HANDLERS

        private void SelectProfile(object ignore)
        {
            // The Profile mode clears both selections inside SwitchMode before navigating.
            SwitchMode(ViewMode.Profile);
        }

        /// <summary>
        /// Reloads the profile, then the course list and the avatar. The spinner flag also pauses
        /// attendance ticks while the request runs.
        /// </summary>
        private void Refresh(object ignore)
        {
            SpinnerIsActive = true;

            DependencyResolver.Instance.CredentialedRestApi.LoadProfile((profile, err, payload) =>
            {
                SpinnerIsActive = false;
                if (err != null)
                {
                    payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    EventLogger.Logger.LogEventPayload(payload);

                    InvokeEvent(ErrorEvent, new Exception("Failed to refresh. Check your internet connection and try again."));
                    return;
                }
                Profile = profile;
                PopulateCourseSidebar();
                ResetGravatarImage();
            });
        }

        /// <summary>
        /// Only a course already in Courses is sent; an unknown id does nothing. On success the
        /// local item is looked up again, because Courses may have changed during the request, and
        /// replaced in place. The Replace handling moves its adapter to the list matching the
        /// returned IsArchived flag before it is selected.
        /// </summary>
        public void UnarchiveCourse(Guid courseId)
        {
            CourseV7 course = Courses.FirstOrDefault(x => x.Identifier == courseId);
            if (course == null)
            {
                return;
            }

            SpinnerIsActive = true;

            DependencyResolver.Instance.CredentialedRestApi.UnarchiveCourse(course.Identifier, (updatedCourse, error, payload) =>
            {
                SpinnerIsActive = false;
                if (error != null)
                {
                    payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    payload.CourseId = courseId.ToString();
                    EventLogger.Logger.LogEventPayload(payload);

                    InvokeEvent(ErrorEvent, new Exception("Failed to unarchive course. Check your internet connection and try again."));
                    return;
                }

                CourseV7 localCourse = Courses.FirstOrDefault(x => x.Identifier == courseId);
                if (localCourse != null)
                {
                    Courses[Courses.IndexOf(localCourse)] = updatedCourse;
                }

                SetSelectedSidebarItem(courseId);
            });
        }

        /// <summary>
        /// Requests a launch token and hands it out with the selected active course. A failure
        /// raises LaunchGradebookErrorEvent rather than ErrorEvent.
        /// </summary>
        public void LaunchGradebook()
        {
            SpinnerIsActive = true;
            DependencyResolver.Instance.CredentialedRestApi.GetInstructorWebLaunchToken((token, error, payload) =>
            {
                SpinnerIsActive = false;

                if (error != null)
                {
                    payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    EventLogger.Logger.LogEventPayload(payload);

                    InvokeEvent(LaunchGradebookErrorEvent);
                    return;
                }

                InvokeEvent(LaunchGradebookEvent, token, SelectedCourseAdapter?.CourseId);
            });
        }

        #endregion HANDLERS

        #region ENUMS

        /// <summary>
        /// None stands for no course page. SwitchMode uses it only to blank the view and never
        /// stores it.
        /// </summary>
        public enum ViewMode
        {
            None, Course, History, Roster, Profile, AddCourse
        };

        #endregion ENUMS

        #region MODE_METHODS

        /// <summary>
        /// Stores the mode (except None) and raises Navigate with its page type, even when the mode
        /// did not change. Profile and AddCourse clear both selections first. When a selection was
        /// set, that runs OnAnyCourseAdapterPropertyChanged, whose SwitchMode(None) raises a blank
        /// navigation before the page navigation.
        /// </summary>
        private void SwitchMode(ViewMode mode)
        {
            if (mode != ViewMode.None)
            {
                CurrentViewMode = mode;
            }

            switch (mode)
            {
                #region CourseInfoPage
                case ViewMode.Course:

                    InvokeEvent(Navigate, typeof(CourseInfoPage));

                    break;
                #endregion CourseInfoPage

                #region HistoryPage
                case ViewMode.History:

                    InvokeEvent(Navigate, typeof(HistoryPageV2));

                    break;
                #endregion HistoryPage

                #region RosterPage
                case ViewMode.Roster:

                    InvokeEvent(Navigate, typeof(RosterPage));

                    break;
                #endregion RosterPage

                #region ProfilePage
                case ViewMode.Profile:

                    SelectedCourseAdapter = null;
                    SelectedArchivedCourseAdapter = null;

                    InvokeEvent(Navigate, typeof(ProfilePage));

                    break;
                #endregion ProfilePage

                #region AddCoursePage
                case ViewMode.AddCourse:

                    SelectedCourseAdapter = null;
                    SelectedArchivedCourseAdapter = null;

                    InvokeEvent(Navigate, typeof(AddCoursePage));

                    break;
                #endregion AddCoursePage

                #region Blank
                case ViewMode.None:

                    // Raises Navigate with null in place of a page type.
                    InvokeEvent(Navigate, new object[] { null });

                    break;
                #endregion Blank

                default:
                    break;
            }
        }

        /// <summary>
        /// The course, history and roster pages are tied to a selected course; Profile, AddCourse
        /// and None are not.
        /// </summary>
        private bool CurrentModeShowsCourseSidebar()
        {
            return CurrentViewMode == ViewMode.Course
                || CurrentViewMode == ViewMode.History
                || CurrentViewMode == ViewMode.Roster;
        }

        #endregion MODE_METHODS

        /// <summary>
        /// Replaces the course with the same id, or appends it if it is new, then selects it by id.
        /// A replace needs the reselect because the old adapter object left the sidebar while its
        /// id was still selected.
        /// </summary>
        public void OnCourseUpdated(CourseV7 updatedCourse)
        {
            var course = Courses.FirstOrDefault(x => x.Identifier == updatedCourse.Identifier);

            if (course != null)
            {
                int index = Courses.IndexOf(course);
                Courses[index] = updatedCourse;
                SetSelectedSidebarItem(updatedCourse.Identifier);
            }
            else
            {
                Courses.Add(updatedCourse);
                SetSelectedSidebarItem(updatedCourse.Identifier);
            }
        }

        /// <summary>
        /// Reloads the course list and reconciles Courses with it item by item, rather than
        /// resetting. Each removal, replacement and addition therefore flows through
        /// Courses_CollectionChanged. It then restores a selection and runs any pending contextual
        /// action.
        /// </summary>
        public void PopulateCourseSidebar()
        {
            // Store the active course ID and set it back as the active one after reload
            Guid? lastSelectedId = SelectedCourseId;

            SpinnerIsActive = true;

            DependencyResolver.Instance.CredentialedRestApi.LoadCreatedCourses((courseCollection, err, payload) =>
            {
                SpinnerIsActive = false;
                if (err != null)
                {
                    payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    EventLogger.Logger.LogEventPayload(payload);
                    InvokeEvent(ErrorEvent, new Exception("Unable to reload courses"));
                    return;
                }

                // Remove items in Courses that are no longer in courseCollection
                List<CourseV7> removedCourses = new List<CourseV7>();
                foreach (var course in Courses)
                {
                    var added = courseCollection.Courses.FirstOrDefault((c) => c.Identifier == course.Identifier);
                    if (added == null)
                    {
                        removedCourses.Add(course);
                    }
                }

                // Danger: Any non-deep copied object that has a reference to an object in Courses...
                // is now null ref.
                foreach (CourseV7 removeCourse in removedCourses)
                {
                    Courses.Remove(removeCourse);
                }

                // Add items recently created
                List<CourseV7> courseToAddList = new List<CourseV7>();
                // Existing courses are replaced in place, raising Replace, while new ones are
                // collected for a single AddRange.
                foreach (var course in courseCollection.Courses)
                {
                    var oldCourse = Courses.FirstOrDefault((c) => c.Identifier == course.Identifier);
                    if (oldCourse != null)
                    {
                        int oldCourseIndex = Courses.IndexOf(oldCourse);
                        Courses[oldCourseIndex] = course;
                    }
                    else
                    {
                        courseToAddList.Add(course);
                    }
                }

                // Danger: Any non-deep copied object that has a
                // reference to an object in Courses... e.g .SelectedCourse
                Courses.AddRange(courseToAddList);

                // Each of the three blocks repeats the mode test because a selection can change
                // CurrentViewMode. For example, in None mode the first successful
                // SetSelectedSidebarItem switches to Course mode.
                if (CurrentModeShowsCourseSidebar() || CurrentViewMode == ViewMode.None)
                {
                    // An empty list goes to the add-course page and stops here, but the contextual
                    // action still gets its chance.
                    if (Courses.Count == 0)
                    {
                        SwitchMode(ViewMode.AddCourse);
                        AttemptCourseContextualAction();
                        return;
                    }
                }

                if (CurrentModeShowsCourseSidebar() || CurrentViewMode == ViewMode.None)
                {
                    if (lastSelectedId.HasValue)
                    {
                        SetSelectedSidebarItem(lastSelectedId.Value);
                    }
                }

                if (CurrentModeShowsCourseSidebar() || CurrentViewMode == ViewMode.None)
                {
                    if (SelectedCourseAdapter == null && SelectedArchivedCourseAdapter == null)
                    {
                        // lastSelectedCourse (saved to file) -> first course
                        Guid? lastSelectedCourse = CredentialsCache.LoadCourse(Profile.Email);
                        if (lastSelectedCourse != null)
                        {
                            SetSelectedSidebarItem(lastSelectedCourse.Value);
                        }

                        // Default select the first course if haven't done so at this point
                        if (SelectedCourseAdapter == null && SelectedArchivedCourseAdapter == null && Courses.Count > 0)
                        {
                            // Courses[0] can be an archived course; SetSelectedSidebarItem then
                            // finds it in the archived list.
                            SetSelectedSidebarItem(Courses[0].Identifier);
                        }
                    }
                }

                // On the add-course page with courses present, the first active course is
                // preferred, else the first archived one. Selecting it switches the view to Course
                // mode, since AddCourse does not show the sidebar.
                if (CurrentViewMode == ViewMode.AddCourse && SelectedCourseAdapter == null && SelectedArchivedCourseAdapter == null)
                {
                    if (CourseSidebarAdapterList != null && CourseSidebarAdapterList.Count > 0)
                    {
                        SelectedCourseAdapter = CourseSidebarAdapterList.FirstOrDefault();
                    }
                    else if (ArchivedCourseSidebarAdapterList != null && ArchivedCourseSidebarAdapterList.Count > 0)
                    {
                        SelectedArchivedCourseAdapter = ArchivedCourseSidebarAdapterList.FirstOrDefault();
                    }
                }

                AttemptCourseContextualAction();

            });
        }

        /// <summary>
        /// Runs the pending action at most once: both fields are cleared before dispatching, so a
        /// later reload finds nothing to do. With no course id, or with NONE as the action, the
        /// call only clears the fields.
        /// </summary>
        private void AttemptCourseContextualAction()
        {
            if (ContextualActionCourseId == null)
            {
                ContextualAction = DashboardContextualAction.NONE;
                return;
            }

            var _contextualAction = ContextualAction;
            Guid _contextualActionCourseId = ContextualActionCourseId.Value;
            ContextualAction = DashboardContextualAction.NONE;
            ContextualActionCourseId = null;

            switch(_contextualAction)
            {
                case DashboardContextualAction.START_POLL:
                    SetSelectedSidebarItem(_contextualActionCourseId);
                    InvokeEvent(StartPollEvent, _contextualActionCourseId);
                    break;
                case DashboardContextualAction.START_QUIZ:
                    SetSelectedSidebarItem(_contextualActionCourseId);
                    InvokeEvent(StartQuizEvent, _contextualActionCourseId);
                    break;
            }
        }

        public enum DashboardContextualAction
        {
            NONE, START_POLL, START_QUIZ
        };

        /// <summary>
        /// Deletes the selected course, active or archived, and then selects a neighbour. The list
        /// and the id are captured before the request because the selection may change while it
        /// runs.
        /// </summary>
        public void DeleteSelectedCourse()
        {
            if (SelectedCourseAdapter == null && SelectedArchivedCourseAdapter == null)
            {
                return;
            }

            bool deletedCourseWasActive = SelectedCourseAdapter != null;
            Guid courseId = deletedCourseWasActive ? SelectedCourseAdapter.CourseId : SelectedArchivedCourseAdapter.CourseId;

            SpinnerIsActive = true;

            DependencyResolver.Instance.CredentialedRestApi.DeleteCourse(courseId, (obj, err, payload) =>
            {
                SpinnerIsActive = false;
                if (err != null)
                {
                    payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    payload.CourseId = courseId.ToString();
                    EventLogger.Logger.LogEventPayload(payload);

                    InvokeEvent(ErrorEvent, new Exception("Unable to delete course"));
                    return;
                }

                // Removing the course from Courses also removes its adapter and clears the
                // now-missing selection through Courses_CollectionChanged. That may already switch
                // to the add-course page when no courses remain.
                var course = Courses.FirstOrDefault(x => x.Identifier == courseId);
                if (course != null)
                {
                    Courses.Remove(course);
                }

                Guid? prevCourseId = null;

                // Picks a course from the same list as the deleted one. The deleted id is no
                // longer in that list, so PrevRoundRobinCourseId works from index -1.
                if (deletedCourseWasActive)
                {
                    prevCourseId = PrevRoundRobinCourseId(courseId, CourseSidebarAdapterList);
                }
                else
                {
                    prevCourseId = PrevRoundRobinCourseId(courseId, ArchivedCourseSidebarAdapterList);
                }

                if (prevCourseId != null)
                {
                    // SetSelectedSidebarItem handles course existence in active/archived collections
                    SetSelectedSidebarItem(prevCourseId.Value);
                    return;
                }

                // Reached only when that list is now empty: fall back to the first course of the
                // other list, or leave nothing selected.
                CourseSidebarAdapter newSidebarItem = null;

                if (deletedCourseWasActive)
                {
                    newSidebarItem = ArchivedCourseSidebarAdapterList.FirstOrDefault();
                    if (newSidebarItem != null)
                    {
                        SelectedArchivedCourseAdapter = newSidebarItem;
                        return;
                    }
                }
                else
                {
                    newSidebarItem = CourseSidebarAdapterList.FirstOrDefault();
                    if (newSidebarItem != null)
                    {
                        SelectedCourseAdapter = newSidebarItem;
                        return;
                    }
                }
            });
        }

        /// <summary>
        /// Loads account settings into UserAccountData.Instance.Settings. Missing settings or a
        /// failed request leave the current value untouched, and no error event is raised.
        /// </summary>
        public void LoadUserSettings()
        {
            SpinnerIsActive = true;

            DependencyResolver.Instance.CredentialedRestApi.LoadSettings((resultSettings, err, payload) =>
            {
                SpinnerIsActive = false;
                if (err != null)
                {
                    // A user without settings is not logged as an error
                    if (payload.Status != 404)
                    {
                        payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        EventLogger.Logger.LogEventPayload(payload);
                    }
                }
                else
                {
                    if (resultSettings != null && resultSettings.Settings != null)
                    {
                        // Update Locally
                        UserAccountData.Instance.Settings = resultSettings.Settings;
                    }
                }
            });
        }

        /// <summary>
        /// Clears stored credentials and the remember-me setting, saves the settings, ends the
        /// credential service, then raises SignedOut. The timer and the selection are not touched
        /// here.
        /// </summary>
        public void SignOut(object ignore)
        {
            CredentialsCache.ClearAccountCredentials();
            Reef.Properties.Settings.Default.RememberMeCheckBox = false;
            Reef.Properties.Settings.Default.Save();
            DependencyResolver.Instance.EndCredentialsService();

            InvokeEvent(SignedOut);
        }
    }
}
