/*
 * Hosts a view model for one course's attendance and session, and lets the caller push course,
 * participant, quiz and attendance updates into it through public methods that each do nothing
 * once DataContext is gone. The constructor creates the model. Replacing or clearing DataContext
 * moves the progress-event subscription to the new model and disposes the old one. While a polling
 * or quizzing session runs, the window refuses to close and reports that through CloseCanceled.
 * Progress events from the model resize the star-sized grid columns that draw the progress bars.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;

namespace Reef
{
    public partial class AttendeesWindow : Window
    {
        /// <summary>
        /// Cast of DataContext, which is null when no model is set, so callers test DataContext
        /// before using it.
        /// </summary>
        private AttendeesViewModel MyContext { get { return (AttendeesViewModel)DataContext; } }

        /// <summary>
        /// Raised synchronously through the dispatcher each time a close is refused because a
        /// session is running.
        /// </summary>
        public event Action CloseCanceled;
        public Guid? CurrentCourseId { get { return DataContext != null ? MyContext.CourseId : (Guid?)null; } }

        public CourseAttendanceInfoResponseDataV1 LastCourseAttendanceInfo
        {
            get { return DataContext != null ? MyContext.CourseAttendanceInfo : null; }
        }

        public bool ShouldCloseOnSessionClose
        {
            get
            {
                // True only while the model reports no attendance being taken, and false when
                // there is no model.
                return (DataContext != null) ? MyContext.CurrentAttendanceMode == AttendeesViewModel.AttendanceMode.NO_ATTENDANCE : false;
            }
        }

        public AttendeesWindow(Guid courseId, Guid? attendanceId, CourseAttendanceInfoResponseDataV1 courseAttendanceInfo)
        {
            InitializeComponent();

            DataContext = new AttendeesViewModel(courseId, attendanceId, courseAttendanceInfo);
        }

        #region Event handlers

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // With no model there is no session to protect, so the close goes ahead.
            if (MyContext == null) return;

            if (MyContext.CurrentSessionMode == AttendeesViewModel.SessionMode.POLLING || MyContext.CurrentSessionMode == AttendeesViewModel.SessionMode.QUIZZING)
            {
                // The window stays open until ChangeMode moves the session out of polling or
                // quizzing.
                e.Cancel = true;
                if (CloseCanceled != null)
                    Dispatcher.Invoke(CloseCanceled, new object[0]);
            }
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AttendeesViewModel oldModel = (AttendeesViewModel)e.OldValue;
            AttendeesViewModel newModel = (AttendeesViewModel)e.NewValue;

            if (oldModel != null)
            {
                // Unsubscribe before disposing so the released model no longer holds this window's
                // handler.
                oldModel.ParticipantsProgressPercentUpdatedEvent -= ParticipantsProgressPercentUpdatedEvent;
                oldModel.Dispose();
            }

            if (newModel != null)
                newModel.ParticipantsProgressPercentUpdatedEvent += ParticipantsProgressPercentUpdatedEvent;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Dropping the model turns every later update call into a no-op through its
            // DataContext check.
            DataContext = null;
        }

        #endregion

        public void ChangeMode(AttendeesViewModel.SessionMode sessionMode)
        {
            if (DataContext == null) return;

            MyContext.CurrentSessionMode = sessionMode;

            // Returning to NONE also clears the per-session data the model keeps.
            if (sessionMode == AttendeesViewModel.SessionMode.NONE)
                MyContext.ResetSessionData();
        }

        public void OnQuizStartedUpdated(bool quizStarted)
        {
            if (DataContext == null) return;

            MyContext.QuizStarted = quizStarted;
        }

        public void OnTotalQuizQuestionCountUpdated(int totalQuizQuestionCount)
        {
            if (DataContext == null) return;

            MyContext.TotalQuizQuestionCount = totalQuizQuestionCount;
        }

        public void OnParticipantProgressUpdated(Dictionary<Guid, int> currentParticipantQuestionProgress)
        {
            if (DataContext == null) return;

            MyContext.CurrentParticipantQuestionProgress = currentParticipantQuestionProgress;
        }

        public void OnParticipantsUpdated(ICollection<Participant> participants)
        {
            if (DataContext == null) return;

            MyContext.Participants = participants;
        }

        public void OnAllParticipantsUpdated(Collection<Participant> allParticipants)
        {
            if (DataContext == null) return;

            MyContext.AllParticipants = allParticipants;
        }

        public void OnSubmittedParticipantsUpdated(Collection<Guid> submittedParticipants)
        {
            if (DataContext == null) return;

            MyContext.SubmittedParticipants = submittedParticipants;
        }

        public void OnCurrentParticipantQuizProgressUpdated(Dictionary<Guid, VoteProgress> currentParticipantProgress)
        {
            if (DataContext == null) return;

            MyContext.CurrentParticipantQuizProgress = currentParticipantProgress;
        }

        public void OnAttendanceParticipantJoinEvent(List<AttendeesViewModel.AttendanceParticipantJoinEvent> attendanceParticipantJoinEvents)
        {
            if (DataContext == null) return;

            // A null list never reaches the model, but a list with no matching events still
            // reaches it as an empty list.
            if (attendanceParticipantJoinEvents != null)
            {
                List<AttendanceParticipantResponseV1> filteredAttendaceList = new List<AttendanceParticipantResponseV1>();
                foreach (var eventInfo in attendanceParticipantJoinEvents)
                {
                    // Keeps only events for this course and this attendance, so while there is no
                    // current attendance id every event is dropped.
                    if (MyContext.CourseId == eventInfo.CourseId && MyContext.AttenanceId.HasValue &&
                        MyContext.AttenanceId.Value == eventInfo.AttendanceId)
                    {
                        filteredAttendaceList.Add(eventInfo.AttendanceParticipantResponse);
                    }
                }

                MyContext.OnAttendanceParticipantJoinEvent(filteredAttendaceList);
            }
        }

        public void OnAttendanceInfoUpdated(Guid courseId, Guid? attendanceId, CourseAttendanceInfoResponseDataV1 courseAttendanceInfo, bool isActive)
        {
            if (DataContext == null) return;

            // Updates for other courses are ignored.
            if (MyContext.CourseId == courseId)
            {
                // An active attendance replaces the id and info. An ended one closes the window if
                // no session is running, and otherwise clears both so the running session can
                // continue.
                if (isActive)
                {
                    MyContext.AttenanceId = attendanceId;
                    MyContext.CourseAttendanceInfo = courseAttendanceInfo;
                }
                else if (MyContext.CurrentSessionMode == AttendeesViewModel.SessionMode.NONE)
                    Close();
                else
                {
                    MyContext.AttenanceId = null;
                    MyContext.CourseAttendanceInfo = null;
                }
            }
        }

        public void ReconnectingWindowVisibleEvent(bool visible, bool participantsOpen)
        {
            // Hidden while reconnecting, and on reconnect it reappears only if participantsOpen is
            // true, otherwise it stays hidden.
            if (visible)
                Hide();
            else if (participantsOpen)
                Show();
        }

        public void ParticipantsProgressPercentUpdatedEvent()
        {
            if (DataContext == null) return;

            MyContext.OnParticipantsProgressPercentUpdatedEvent();
        }

        private void ParticipantsProgressPercentUpdatedEvent(int effectiveAnswers, int effectiveTotalAnswers)
        {
            // A zero total yields 0 instead of dividing by zero. For example, 3 of 8 gives 0.375,
            // which rounds to 38 percent, and 5 of 4 gives 125, which is clamped to 100.
            var progress = effectiveTotalAnswers > 0 ? ((float)effectiveAnswers / effectiveTotalAnswers) : 0;
            int percent = (int)Math.Round(100 * progress);
            percent = Math.Max(percent, 0);
            percent = Math.Min(percent, 100);
            // Each bar is a pair of star columns sized percent and 100 minus percent, so the
            // filled part takes that share of the row, and the attendance and session bars get the
            // same values.
            progressColumnAttendance.Width = new GridLength(percent, GridUnitType.Star);
            progressColumn.Width = new GridLength(percent, GridUnitType.Star);
            progressColumnComplimentAttendance.Width = new GridLength(100 - percent, GridUnitType.Star);
            progressColumnCompliment.Width = new GridLength(100 - percent, GridUnitType.Star);
            // The completion fill is used only when every expected answer is in and at least one
            // was expected.
            if (effectiveAnswers >= effectiveTotalAnswers && effectiveTotalAnswers > 0)
            {
                progressRectAttendance.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x69, 0xAA, 0x12));
                progressRect.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x69, 0xAA, 0x12));
            }
            else
            {
                progressRectAttendance.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(46, 139, 202));
                progressRect.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(46, 139, 202));
            }
        }

        private void dataGrid_SelectedCellsChanged(object sender, System.Windows.Controls.SelectedCellsChangedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            // THis removes the blue highlighting of the first cell.
            dataGrid.UnselectAllCells();
            // Clearing both cell and row selection after every change keeps the grid from ever
            // showing a selection, and the code treats sender as a DataGrid.
            dataGrid.UnselectAll();
        }
    }
}
