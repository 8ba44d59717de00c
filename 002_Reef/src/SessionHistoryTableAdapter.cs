/*
 * Wraps a past session as a row for a history table, exposing display-ready fields that fall back
 * to fixed defaults when no session is set.
 */
using System;

namespace Reef {
    public class SessionHistoryTableAdapter {
        private PastSession session;

        public string SessionName { get { return (Session != null) ? Session.Name : ""; } }
        /// <summary>
        /// A missing session gives -1, so neither the polling nor the quizzing flag is set.
        /// </summary>
        public int SessionType { get { return (Session != null) ? Session.SessionType : -1; } }
        public bool IsPollingSession { get { return SessionType == 2;  } }
        public bool IsQuizzingSession { get { return SessionType == 3; } }
        public string GradedString
        {
            get
            {
                // Shows a check mark only when there is at least one question and all of them are
                // graded, so zero questions shows a dash.
                return ((GradedQuestionCount >= QuestionCount) && QuestionCount > 0) ? "✓" : "-";
            }
        }
        public int GradedQuestionCount { get { return (Session != null) ? Session.GradedQuestionCount : 0; } }
        public int QuestionCount { get { return (Session != null) ? Session.QuestionCount : 0; } }
        /// <summary>
        /// Without a session the date is the current time, read anew on each access.
        /// </summary>
        public DateTime StartDate { get { return (Session != null) ? Session.StartDate : DateTime.Now; } }
        public string StartDateString { get { return (Session != null) ? Session.StartDate.ToString("MMM. d, yyyy (h:mm tt)") : DateTime.Now.ToString("MMM. d, yyyy (h:mm tt)"); } }
        /// <summary>
        /// A session with no end date counts as open.
        /// </summary>
        public bool IsSessionOpen { get { return (Session != null) ? (Session.EndDate == null) : false; } }
        public bool SessionResultsViewable { get { return (Session != null) ? Session.ResultsViewable : false; } }
        public bool SessionQuestionScreenshotsViewable { get { return (Session != null) ? Session.QuestionScreenshotsViewable : false; } }

        public PastSession Session { get { return session; } set { session = value; } }

        public SessionHistoryTableAdapter(PastSession s)
        {
            this.Session = s;
        }
    }
}
