/*
 * Holds one quiz participant's identity, connection state and answer progress as a bindable grid
 * row, and raises property change notifications whenever a value really changes. The three Update
 * overloads are the entry points: two fill identity from either attendance data or a session
 * participant, and the third copies the whole progress state. Each setter returns early on an
 * equal value; otherwise it stores the value and notifies both the property itself and the derived
 * properties that read it. HasAnsweredText and QuestionsAnsweredSortValue are computed on every
 * read from the stored fields, so they only need notifications and keep no state of their own.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Reef.Utilities;

namespace Reef
{
    public class QuizzingParticipantsDataGridAdapter : AttendanceParticipantIdentifiable, SessionParticipantIdentifiable, INotifyPropertyChanged
    {
        private Guid m_UserId;
        private string m_Name;
        private bool m_CurrentlyConnected;
        private bool m_QuizStarted;
        private bool m_HasSubmitted;
        private bool m_IsLastVoteFromClicker;
        private int m_QuestionsAnswered;
        private int m_TotalQuestions;

        /// <summary>
        /// The attribute targets the compiler-generated delegate field, so serializing a row leaves
        /// out its subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public QuizzingParticipantsDataGridAdapter()
        {
        }

        /// <summary>
        /// A row of the quiz participant table; progressChanged runs whenever the row's sort value changes afterwards.
        /// </summary>
        public QuizzingParticipantsDataGridAdapter(Participant participant, bool quizStarted, bool hasSubmitted, bool isLastVoteFromClicker,
            int questionsAnswered, int totalQuestions, bool currentlyConnected, Action progressChanged)
        {
            Update(participant);
            Update(quizStarted, hasSubmitted, isLastVoteFromClicker, questionsAnswered, totalQuestions, currentlyConnected);
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "QuestionsAnsweredSortValue" && progressChanged != null)
                    progressChanged();
            };
        }

        public Guid UserId
        {
            get { return m_UserId; }
            set
            {
                if (EqualityComparer<Guid>.Default.Equals(m_UserId, value))
                {
                    return;
                }

                m_UserId = value;

                // Id simply returns UserId, so a change here has to notify bindings to Id as well.
                OnPropertyChanged("Id");
                OnPropertyChanged("UserId");
            }
        }

        public string Name
        {
            get { return m_Name; }
            set
            {
                // The comparison is ordinal, so a name that differs only in letter case still
                // counts as a change and is notified.
                if (string.Equals(m_Name, value, StringComparison.Ordinal))
                {
                    return;
                }

                m_Name = value;

                // IsUnassociatedClicker is computed from Name, so it is notified along with it.
                OnPropertyChanged("IsUnassociatedClicker");
                OnPropertyChanged("Name");
            }
        }

        public bool CurrentlyConnected
        {
            get { return m_CurrentlyConnected; }
            set
            {
                if (m_CurrentlyConnected == value)
                {
                    return;
                }
                m_CurrentlyConnected = value;
                OnPropertyChanged("CurrentlyConnected");
            }
        }

        public bool QuizStarted
        {
            get { return m_QuizStarted; }
            set
            {
                if (m_QuizStarted == value)
                {
                    return;
                }

                m_QuizStarted = value;

                // The sort value does not read QuizStarted, so this setter notifies only the
                // display text.
                OnPropertyChanged("HasAnsweredText");
                OnPropertyChanged("QuizStarted");
            }
        }

        public bool HasSubmitted
        {
            get { return m_HasSubmitted; }
            set
            {
                if (m_HasSubmitted == value)
                {
                    return;
                }

                m_HasSubmitted = value;

                OnPropertyChanged("HasAnsweredText");
                OnPropertyChanged("QuestionsAnsweredSortValue");
                OnPropertyChanged("HasSubmitted");
            }
        }

        public bool IsLastVoteFromClicker
        {
            get { return m_IsLastVoteFromClicker; }
            set
            {
                if (m_IsLastVoteFromClicker == value)
                {
                    return;
                }

                m_IsLastVoteFromClicker = value;

                OnPropertyChanged("HasAnsweredText");
                OnPropertyChanged("QuestionsAnsweredSortValue");
                OnPropertyChanged("IsLastVoteFromClicker");
            }
        }

        public int QuestionsAnswered
        {
            get { return m_QuestionsAnswered; }
            set
            {
                if (m_QuestionsAnswered == value)
                {
                    return;
                }

                m_QuestionsAnswered = value;

                OnPropertyChanged("HasAnsweredText");
                OnPropertyChanged("QuestionsAnsweredSortValue");
                OnPropertyChanged("QuestionsAnswered");
            }
        }

        public int TotalQuestions
        {
            get { return m_TotalQuestions; }
            set
            {
                if (m_TotalQuestions == value)
                {
                    return;
                }

                m_TotalQuestions = value;

                OnPropertyChanged("HasAnsweredText");
                OnPropertyChanged("QuestionsAnsweredSortValue");
                OnPropertyChanged("TotalQuestions");
            }
        }

        public bool IsUnassociatedClicker
        {
            get
            {
                // True when the trimmed name has no space. "A1B2C3" gives one part and is true,
                // while "Ann Lee" gives two and is false. An empty name also gives one part and is
                // true. A null name compares null with 1 and is false.
                return Name?.Trim().Split(' ').Length == 1;
            }
        }

        public string HasAnsweredText
        {
            get
            {
                // The not-started check comes first, so a row shows "-" before the quiz starts
                // even if its other flags say it is done.
                if (!QuizStarted)
                {
                    return "-";
                }

                // A row counts as complete when it has submitted, or when its last vote came from
                // a clicker and it has answered every question. Otherwise, 3 answered out of 5
                // shows "3 of 5".
                if (HasSubmitted || (IsLastVoteFromClicker && QuestionsAnswered == TotalQuestions))
                {
                    return "✓";
                }

                return QuestionsAnswered + " of " + TotalQuestions;
            }
        }

        public int QuestionsAnsweredSortValue
        {
            get
            {
                // This uses the same completion test as HasAnsweredText. A complete row returns
                // one more than the total, so it sorts above any partial count. With 5 questions,
                // a submitted row gives 6 and a row with 4 answers gives 4.
                if (HasSubmitted || (IsLastVoteFromClicker && QuestionsAnswered == TotalQuestions))
                {
                    return TotalQuestions + 1;
                }

                return QuestionsAnswered;
            }
        }

        public Guid Id
        {
            get { return UserId; }
        }

        public void Update(AttendanceParticipantResponseV1 attendanceParticipantResponseV1)
        {
            UserId = attendanceParticipantResponseV1.UserId;
            // A non-empty unregistered clicker id is used as the name in place of first and last
            // name. The first/last form always contains a space, so it reads as associated unless
            // the trimmed name has no space, for example when the last name is empty.
            Name = string.IsNullOrEmpty(attendanceParticipantResponseV1.NonRegisteredClickerId)
                ? attendanceParticipantResponseV1.FirstName + " " + attendanceParticipantResponseV1.LastName
                : attendanceParticipantResponseV1.NonRegisteredClickerId;
        }

        public void Update(Participant participant)
        {
            UserId = participant.Identifier;
            Name = participant.Name;
        }

        /// <summary>
        /// Each assignment notifies on its own, so a full update can raise HasAnsweredText several
        /// times. Bindings may also read it between assignments.
        /// </summary>
        public void Update(bool quizStarted, bool hasSubmitted, bool isLastVoteFromClicker, int questionsAnswered, int totalQuestions, bool currentlyConnected)
        {
            QuizStarted = quizStarted;
            HasSubmitted = hasSubmitted;
            IsLastVoteFromClicker = isLastVoteFromClicker;
            QuestionsAnswered = questionsAnswered;
            TotalQuestions = totalQuestions;
            CurrentlyConnected = currentlyConnected;
        }

        public virtual void InnerOnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The raise is wrapped in a delegate and passed to the interceptor along with the
            // property name, instead of being raised directly here.
            PropertyChangedNotificationInterceptor.Intercept(this, () => InnerOnPropertyChanged(propertyName), propertyName);
        }
    }
}
