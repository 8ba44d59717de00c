/*
 * View model for the selected course's detail panel and its session-start controls. It finds the
 * course in the parent dashboard model by matching SelectedCourseId and caches it until
 * OnParentModelChanged clears the cache. Every display property reads through SelectedCourse and
 * falls back to an empty string or false when no course is found. Meeting times come per weekday
 * from the course's MeetingTimeForDayOfWeek. The session mode index sets the start button's text
 * and, through StartSession, which of the two start events is raised. UpdateClickerIcon tracks the
 * clicker base's connect state from gateway events.
 */
using System;
using System.Linq;
using System.Windows;
using Reef.Utilities;

using ReefUI.Utilities;
using Reef.Gateway;

namespace Reef
{
    public class CourseInfoModel : SubModelBase
    {
        public static string StartPollingSessionText = "Start Polling Session";
        public static string StartQuizzingSessionText = "Start Quizzing Session";

        #region Session Modes

        /// <summary>
        /// Values for SelectedSessionModeIndex; only these two have meaning.
        /// </summary>
        public const int POLLING_SESSION_MODE = 0;
        public const int QUIZZING_SESSION_MODE = 1;

        #endregion

        #region Private Variables

        /// <summary>
        /// Cache for SelectedCourse; null means the course is looked up again on the next read.
        /// </summary>
        private CourseV7 selectedCourse;
        private int selectedSessionModeIndex;
        /// <summary>
        /// The ClickerBaseConnected setter writes this field, and UpdateClickerIcon also writes it
        /// directly.
        /// </summary>
        private bool clickerBaseConnected;

        #endregion

        #region Notification Properties
        /// <summary>
        /// The cached course came from the previous parent's course list, so it is dropped; the
        /// next read of SelectedCourse repeats the lookup.
        /// </summary>
        public override void OnParentModelChanged()
        {
            this.selectedCourse = null;
            this.NotifyPropertiesChanged();
        }

        /// <summary>
        /// An empty property name tells bindings that every property may have changed.
        /// </summary>
        private void NotifyPropertiesChanged()
        {
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Returns null when no parent model is set; otherwise it returns the cached course or
        /// looks one up.
        /// </summary>
        public CourseV7 SelectedCourse
        {
            get
            {
                if (this.ParentModel == null)
                {
                    return null;
                }

                // A failed lookup leaves the cache null, so each read retries until a matching
                // course appears in Courses. Once found, the course stays cached until
                // OnParentModelChanged, even if SelectedCourseId changes.
                if (this.selectedCourse == null)
                {
                    // FirstOrDefault returns null when no course has that Identifier; if several
                    // match, the first in list order wins.
                    this.selectedCourse = this.ParentModel.Courses.FirstOrDefault(x => x.Identifier == this.ParentModel.SelectedCourseId);
                }
                return this.selectedCourse;
            }
        }  
        public int SelectedSessionModeIndex
        {
            get { return this.selectedSessionModeIndex; }
            set
            {
                this.selectedSessionModeIndex = value;
                this.OnPropertyChanged(() => this.SelectedSessionModeIndex);
                // StartSessionText is computed from this index, so its change must be announced
                // too, or the bound button keeps its old label.
                this.OnPropertyChanged(() => this.StartSessionText);
            }
        }
        public string StartSessionText
        {
            get { return this.SessionModeIndexToButtonText(this.SelectedSessionModeIndex); }
        }
        public bool ClickerBaseConnected
        {
            get
            {
                return this.clickerBaseConnected;
            }
            set
            {
                // Notifies only on an actual change; assigning the same value again raises
                // nothing.
                if (this.clickerBaseConnected != value)
                {
                    this.clickerBaseConnected = value;
                    this.OnPropertyChanged(() => this.ClickerBaseConnected);
                }
            }
        }
        /// <summary>
        /// These display properties return an empty string or false when SelectedCourse is null, so
        /// bindings show blanks instead of failing.
        /// </summary>
        public string CourseName
        {
            get
            {
                if (this.SelectedCourse == null)
                {
                    return "";
                }

                return this.SelectedCourse.CourseName;
            }
        }
        public bool IsCourseArchived
        {
            get
            {
                if (this.SelectedCourse == null)
                {
                    return false;
                }

                return this.SelectedCourse.IsArchived;
            }
        }
        public string CourseInstitution
        {
            get
            {
                if (this.SelectedCourse == null)
                {
                    return "";
                }

                return this.SelectedCourse.InstitutionName;
            }
        }
        public bool IsCourseIDPopulated
        {
            get
            {
                if (this.SelectedCourse == null)
                {
                    return false;
                }
                // Null and empty ids both count as not populated.
                return !String.IsNullOrEmpty(this.SelectedCourse.CourseId);
            }
        }
        public string CourseID
        {
            get
            {
                if (this.SelectedCourse == null)
                {
                    return "";
                }
                return this.SelectedCourse.CourseId;
            }
        }
        public bool IsCourseTermPopulated
        {
            get
            {
                if (this.SelectedCourse == null)
                {
                    return false;
                }
                return !String.IsNullOrEmpty(this.SelectedCourse.Term);

            }
        }
        public string CourseTerm
        {
            get
            {
                if (this.SelectedCourse == null)
                {
                    return "";
                }
                return this.SelectedCourse.Term;
            }
        }
        public string CourseStartDate
        {
            get
            {
                if (this.SelectedCourse == null)
                {
                    return "";
                }

                // Long month name, two-digit day and four-digit year: day 3 of March gives "March
                // 03, " followed by the year. Month names follow the current culture.
                return this.SelectedCourse.StartDate.ToString("MMMM dd, yyyy");
            }
        }
        public string CourseEndDate
        {
            get
            {
                if (this.SelectedCourse == null)
                {
                    return "";
                }

                return this.SelectedCourse.EndDate.ToString("MMMM dd, yyyy");
            }
        }
        public bool CourseMondayEnabled
        {
            get
            {
                // MeetingTimes is checked first, so MeetingTimeForDayOfWeek is never called on a
                // course without a meeting list; a day counts as enabled when that method returns
                // a value.
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return false;
                }

                return this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Monday) != null;
            }
        }
        public string CourseMondayTime
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return "";
                }

                // The result is cast to DateTime only after the null check, and only its time of
                // day is shown: 14:05 gives "2:05 PM" under an English culture.
                var meetingTime = this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Monday);
                if (meetingTime != null)
                {
                    return ((DateTime)meetingTime).ToString("h:mm tt");
                }
                return "";
            }
        }
        
        /// <summary>
        /// Tuesday through Sunday repeat the Monday pair, each with its own DayOfWeek value.
        /// </summary>
        public bool CourseTuesdayEnabled
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return false;
                }

                return this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Tuesday) != null;
            }
        }
        public string CourseTuesdayTime
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return "";
                }

                var meetingTime = this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Tuesday);
                if (meetingTime != null)
                {
                    return ((DateTime)meetingTime).ToString("h:mm tt");
                }
                return "";
            }
        }
        

        public bool CourseWednesdayEnabled
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return false;
                }

                return this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Wednesday) != null;
            }
        }

        public string CourseWednesdayTime
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return "";
                }

                var meetingTime = this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Wednesday);
                if (meetingTime != null)
                {
                    return ((DateTime)meetingTime).ToString("h:mm tt");
                }
                return "";
            }
        }

        
        public bool CourseThursdayEnabled
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return false;
                }

                return this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Thursday) != null;
            }
        }

        public string CourseThursdayTime
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return "";
                }

                var meetingTime = this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Thursday);
                if (meetingTime != null)
                {
                    return ((DateTime)meetingTime).ToString("h:mm tt");
                }
                return "";
            }
        }
        

        public bool CourseFridayEnabled
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return false;
                }

                return this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Friday) != null;
            }
        }

        public string CourseFridayTime
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return "";
                }

                var meetingTime = this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Friday);
                if (meetingTime != null)
                {
                    return ((DateTime)meetingTime).ToString("h:mm tt");
                }
                return "";
            }
        }

        public bool CourseSaturdayEnabled
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return false;
                }

                return this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Saturday) != null;
            }
        }

        public string CourseSaturdayTime
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return "";
                }

                var meetingTime = this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Saturday);
                if (meetingTime != null)
                {
                    return ((DateTime)meetingTime).ToString("h:mm tt");
                }
                return "";
            }
        }

        public bool CourseSundayEnabled
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return false;
                }

                return this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Sunday) != null;
            }
        }

        public string CourseSundayTime
        {
            get
            {
                if (this.SelectedCourse == null || this.SelectedCourse.MeetingTimes == null)
                {
                    return "";
                }

                var meetingTime = this.SelectedCourse.MeetingTimeForDayOfWeek(DayOfWeek.Sunday);
                if (meetingTime != null)
                {
                    return ((DateTime)meetingTime).ToString("h:mm tt");
                }
                return "";
            }
        }

        /// <summary>
        /// True when no weekday has a meeting time. This includes having no selected course or a
        /// null MeetingTimes, since every Enabled property then returns false.
        /// </summary>
        public bool IsNoDisplayedTimeValue
        {
            get
            {
                return (!this.CourseMondayEnabled &&
                        !this.CourseTuesdayEnabled &&
                        !this.CourseWednesdayEnabled &&
                        !this.CourseThursdayEnabled &&
                        !this.CourseFridayEnabled &&
                        !this.CourseSaturdayEnabled &&
                        !this.CourseSundayEnabled);
            }
        }
        #endregion

        #region Constructors

        public CourseInfoModel()
        {
            // The command properties raise no change notification, so they are built here before
            // any view binds to them.
            this.InitializeCommands();
        }

        #endregion

        #region Notification Events

        /// <summary>
        /// Raised through the base class's InvokeEvent when a session of that kind is requested.
        /// </summary>
        public event Action StartPollingSessionEvent;
        public event Action StartQuizzingSessionEvent;
        #endregion

        #region Commands
        public RelayCommand LegacyStartPollingSessionCommand
        {
            get;
            private set;
        }

        public RelayCommand StartSessionCommand
        {
            get;
            private set;
        }

        #endregion

        #region Command Functionality

        protected void InitializeCommands()
        {
            // The legacy command always starts a poll; StartSessionCommand follows
            // SelectedSessionModeIndex.
            this.LegacyStartPollingSessionCommand = new RelayCommand(this.StartPollingSession);
            this.StartSessionCommand = new RelayCommand(this.StartSession);
        }

        #endregion

        #region Helper Functions
        /// <summary>
        /// Maps 1 to the quizzing text and every other index to the polling text, including
        /// negative or unknown ones; 0 and 7 both give "Start Polling Session".
        /// </summary>
        private string SessionModeIndexToButtonText(int index)
        {
            switch (index)
            {
                case CourseInfoModel.POLLING_SESSION_MODE:
                    return "Start Polling Session";
                case CourseInfoModel.QUIZZING_SESSION_MODE:
                    return "Start Quizzing Session";
            }
            return "Start Polling Session";
        }

        /// <summary>
        /// Sets the backing field directly, then always raises the change notification, even when
        /// the state did not change. For event types other than CONNECT and DISCONNECT the flag
        /// keeps its value.
        /// </summary>
        public void UpdateClickerIcon(GatewayEventArgs e)
        {
            switch (e.GetInfo())
            {
                case EventType.CONNECT:
                    this.clickerBaseConnected = true;
                    break;
                case EventType.DISCONNECT:
                    this.clickerBaseConnected = false;
                    break;

            }
            this.OnPropertyChanged(() => this.ClickerBaseConnected);
        }

        #endregion

        #region Helper Private

        /// <summary>
        /// Treats null and any value of zero or less as no time: 0 and -5 give false, while 1 gives
        /// true.
        /// </summary>
        private bool IsDisplayedTimeValue(long? time)
        {
            if (time == null)
            {
                return false;
            }
            if (((long)time) <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        #endregion



        /// <summary>
        /// The parameter matches the RelayCommand action signature and is not used.
        /// </summary>
        private void StartPollingSession(object param)
        {
            this.InvokeEvent(this.StartPollingSessionEvent);
        }

        private void StartQuizzingSession()
        {
            this.InvokeEvent(this.StartQuizzingSessionEvent);
        }

        /// <summary>
        /// Dispatches on the current mode: 0 raises StartPollingSessionEvent, 1 raises
        /// StartQuizzingSessionEvent, and any other index raises nothing.
        /// </summary>
        public void StartSession(object param)
        {
            switch (this.SelectedSessionModeIndex)
            {
                case POLLING_SESSION_MODE:
                    this.StartPollingSession(null);
                    break;
                case QUIZZING_SESSION_MODE:
                    this.StartQuizzingSession();
                    break;
            }
        }
    }
}
