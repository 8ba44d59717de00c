/*
 * Backs the quiz settings form. Its text and radio-button properties read and write straight into
 * the held ReefQuiz, and each write raises change notifications for every derived property it can
 * affect. Save runs IsFormValid and may then stop to raise a warning event that the window
 * answers; otherwise it calls UpdateQuizSettings, which sends the quiz to the credentialed REST
 * API and reports success or failure through events. PointsPerQuestionString is the text the user
 * edits, and its setter parses it into PointsPerQuestion, so the string and the quiz field agree
 * only while the text parses. The Course and Quiz setters both reset that string, so whichever is
 * assigned later decides its value.
 */
using Reef.Services;
using Reef.Utilities;
using ReefClientAPI.Services.Implementations;
using ReefUI.Utilities;
using System;
using System.Linq.Expressions;
using System.Reflection;


namespace Reef
{
    public class QuizSettingsViewModel : ObservableValidationObject, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// The quiz being edited. Every settings property reads and writes this object directly,
        /// and the constructor fills it, so it is non-null unless something assigns null.
        /// </summary>
        private ReefQuiz quiz;
        private CourseV7 course;

        private bool quizStarted;
        private bool isSavedSession;

        /// <summary>
        /// Raw text of the points field, kept apart from the float so that unparsable input such as
        /// "2.x" stays visible and IsFormValid can report it.
        /// </summary>
        private string pointsPerQuestionString;

        public Guid SessionId { get; set; }

        /// <summary>
        /// CurrentQuestionCount, AnyQuestionIsGraded and AnyQuestionHasFeedback describe the
        /// session's existing questions. Save compares them with the new count to decide whether to
        /// warn before questions would be dropped.
        /// </summary>
        public int CurrentQuestionCount { get; set; }

        public bool AnyQuestionIsGraded { get; set; }

        public bool AnyQuestionHasFeedback { get; set; }

        public event Action<FullSessionState> QuizSettingsUpdatedEvent;

        public event Action QuizSettingsUpdateFailedEvent;

        public event Action UpdateQuizWarningEvent;

        public event Action ShowClickerWarningDialogEvent;

        public ReefQuiz Quiz
        {
            get
            {
                return this.quiz;
            }
            set
            {
                if (this.quiz != value)
                {
                    this.quiz = value;
                    // A new quiz changes every shown value, so each dependent property is
                    // announced.
                    this.OnPropertyChanged(() => this.Quiz);
                    this.OnPropertyChanged(() => this.QuizName);
                    this.OnPropertyChanged(() => this.NumberOfQuestions);
                    this.OnPropertyChanged(() => this.PointsPerQuestion);
                    this.OnPropertyChanged(() => this.MultipleChoiceIsSelected);
                    this.OnPropertyChanged(() => this.ShortAnswerIsSelected);
                    this.OnPropertyChanged(() => this.NumericIsSelected);
                    this.OnPropertyChanged(() => this.SaveButtonIsActive);
                    // Syncs the text field to the new quiz's points; for example, a quiz with 2
                    // points per question yields "2".
                    PointsPerQuestionString = "" + PointsPerQuestion;
                }
            }
        }

        public CourseV7 Course
        {
            get
            {
                return course;
            }
            set
            {
                course = value;
                // Stamps the course id onto whatever quiz is held at this moment; a quiz assigned
                // afterwards does not receive it here.
                if (this.Quiz != null && course != null)
                {
                    Quiz.CourseId = course.Identifier;
                }
                if (course != null && course.QuizzingSettings != null)
                {
                    // Seeds the points text with the course default, which the string setter
                    // parses into the held quiz. For example, a default of 1 makes the quiz 1
                    // point per question until the text changes or a new Quiz is assigned.
                    PointsPerQuestionString = "" + course.QuizzingSettings.PointsPerQuestions;
                }
            }
        }

        public bool QuizStarted
        {
            get
            {
                return quizStarted;
            }
            set
            {
                if (this.quizStarted != value)
                {
                    this.quizStarted = value;
                    this.OnPropertyChanged(() => this.QuizStarted);
                    // Both editability flags depend on QuizStarted, so they are re-announced with
                    // it.
                    this.OnPropertyChanged(() => this.IsNumberOfQuestionsEditable);
                    this.OnPropertyChanged(() => this.IsDefaultQuestionTypeEditable);
                }
            }
        }

        public bool IsSavedSession
        {
            get
            {
                return this.isSavedSession;
            }
            set
            {
                if (this.isSavedSession != value)
                {
                    this.isSavedSession = value;
                    this.OnPropertyChanged(() => this.IsSavedSession);
                    this.OnPropertyChanged(() => this.IsNumberOfQuestionsEditable);
                    this.OnPropertyChanged(() => this.IsDefaultQuestionTypeEditable);
                }
            }
        }

        public string QuizName
        {
            get
            {
                if (Quiz != null)
                {
                    return Quiz.Name;
                }
                else
                {
                    return "";
                }
            }
            set
            {
                // Writes are ignored while no quiz is held, so the name cannot exist apart from a
                // quiz.
                if (Quiz != null && Quiz.Name != value)
                {
                    Quiz.Name = value;
                    OnPropertyChanged(() => QuizName);
                    // Clears any submit error IsFormValid set on this field as soon as the user
                    // edits it.
                    RemoveSubmitError(() => QuizName);
                    OnPropertyChanged(() => SaveButtonIsActive);
                }
            }
        }

        public int NumberOfQuestions
        {
            get
            {
                if (Quiz != null)
                    return Quiz.NumberOfQuestions;
                return 0;
            }
            set
            {
                if ((Quiz != null) && (Quiz.NumberOfQuestions != value))
                {
                    Quiz.NumberOfQuestions = value;
                    OnPropertyChanged(() => NumberOfQuestions);
                    RemoveSubmitError(() => NumberOfQuestions);
                    OnPropertyChanged(() => SaveButtonIsActive);
                }
            }
        }

        /// <summary>
        /// False once the session is saved or the quiz has started; only a fresh, unstarted session
        /// may change the question count.
        /// </summary>
        public bool IsNumberOfQuestionsEditable
        {
            get
            {
                if (IsSavedSession)
                    return false;
                return !QuizStarted;
            }
        }

        public string PointsPerQuestionString
        {
            get
            {
                return pointsPerQuestionString;
            }
            set
            {
                if (pointsPerQuestionString != value)
                {
                    pointsPerQuestionString = value;
                    float parsedValue;
                    // Only a successful parse reaches the quiz. For example, "2.5" sets 2.5, while
                    // "" or "abc" leaves the previous points in place and IsFormValid later
                    // rejects the text.
                    if (float.TryParse(pointsPerQuestionString, out parsedValue))
                    {
                        PointsPerQuestion = parsedValue;
                    }
                    OnPropertyChanged(() => PointsPerQuestionString);
                    RemoveSubmitError(() => PointsPerQuestionString);
                }
            }
        }

        public float PointsPerQuestion
        {
            get
            {
                if (Quiz != null)
                    return Quiz.PointsPerQuestions;
                return 0;
            }
            set
            {
                if ((Quiz != null) && (Quiz.PointsPerQuestions != value))
                {
                    Quiz.PointsPerQuestions = value;
                    OnPropertyChanged(() => PointsPerQuestion);
                }
            }
        }

        public bool MultipleChoiceIsSelected
        {
            get
            {
                // The three radio properties share Quiz.DefaultQuestionType, and each getter tests
                // for its own constant.
                return ((Quiz != null) && (Quiz.DefaultQuestionType == Constants.QUIZ_MULTIPLE_CHOICE));
            }
            set
            {
                // A false write, as sent when a radio button is cleared, is ignored, so clearing
                // one button does not overwrite the type the newly checked button set.
                if ((Quiz != null) && value)
                {
                    Quiz.DefaultQuestionType = Constants.QUIZ_MULTIPLE_CHOICE;
                    OnPropertyChanged(() => MultipleChoiceIsSelected);
                }
            }
        }

        public bool ShortAnswerIsSelected
        {
            get
            {
                return ((Quiz != null) && (Quiz.DefaultQuestionType == Constants.QUIZ_SHORT_ANSWER));
            }
            set
            {
                if ((Quiz != null) && value)
                {
                    Quiz.DefaultQuestionType = Constants.QUIZ_SHORT_ANSWER;
                    OnPropertyChanged(() => ShortAnswerIsSelected);
                }
            }
        }

        public bool NumericIsSelected
        {
            get
            {
                return ((Quiz != null) && (Quiz.DefaultQuestionType == Constants.QUIZ_NUMERIC));
            }
            set
            {
                if ((Quiz != null) && value)
                {
                    Quiz.DefaultQuestionType = Constants.QUIZ_NUMERIC;
                    OnPropertyChanged(() => NumericIsSelected);
                }
            }
        }

        public bool IsDefaultQuestionTypeEditable
        {
            get
            {
                if (IsSavedSession)
                    return false;
                return !QuizStarted;
            }
        }
        
        /// <summary>
        /// Requires a non-empty name and an empty CurrentErrorMessage; OnSubmitErrorChanged
        /// re-announces it whenever the submit error changes.
        /// </summary>
        public bool SaveButtonIsActive
        {
            get
            {
                return (!String.IsNullOrEmpty(QuizName)
                    && String.IsNullOrEmpty(this.CurrentErrorMessage));
            }
        }

        public RelayCommand SaveCommand { get; set; }

        public QuizSettingsViewModel()
        {
            // Starts with an empty quiz so every property has an object to read before the window
            // supplies the real one.
            Quiz = new ReefQuiz();
            SaveCommand = new RelayCommand(Save);
        }

        public override void OnSubmitErrorChanged()
        {
            OnPropertyChanged(() => SaveButtonIsActive);
        }

        /// <summary>
        /// Checks the fields in order and stops at the first failure, setting a single submit error
        /// on the field concerned. For example, a blank name is the only error reported even if the
        /// count is also 0.
        /// </summary>
        private bool IsFormValid()
        {
            if (string.IsNullOrWhiteSpace(QuizName))
            {
                SetSubmitError(() => QuizName, "Quiz name is required.");
                return false;
            }
            // A count of 0 counts as missing rather than as too small.
            if (NumberOfQuestions == 0)
            {
                SetSubmitError(() => NumberOfQuestions, "Number of questions is required.");
                return false;
            }
            if (NumberOfQuestions > Constants.QUIZZING_MAX_QUESTIONS)
            {
                SetSubmitError(() => NumberOfQuestions, "Quiz cannot exceed " + Constants.QUIZZING_MAX_QUESTIONS + " questions.");
                return false;
            }
            if (string.IsNullOrWhiteSpace(PointsPerQuestionString))
            {
                SetSubmitError(() => PointsPerQuestionString, "Points per question is required.");
                return false;
            }
            float floatResult = 0;
            if (!float.TryParse(PointsPerQuestionString, out floatResult))
            {
                SetSubmitError(() => PointsPerQuestionString, "Points per question is required.");
                return false;
            }
            // Reads the float already written by the string setter, which equals floatResult once
            // the parse above has succeeded.
            if (PointsPerQuestion < Constants.QUIZZING_MIN_POINTS || PointsPerQuestion > Constants.QUIZZING_MAX_POINTS)
            {
                SetSubmitError(() => PointsPerQuestionString, "Points per question must be between " + Constants.QUIZZING_MIN_POINTS + " and " + Constants.QUIZZING_MAX_POINTS + ".");
                return false;
            }
            return true;
        }

        /// <summary>
        /// The order matters: validation, then the question-loss warning, then the clicker warning.
        /// Each warning returns without saving and leaves the window to call UpdateQuizSettings if
        /// the user agrees.
        /// </summary>
        private void Save(object ignore)
        {
            if (!IsFormValid())
                return;

            // Warns only when shrinking would drop questions that carry grades or feedback. For
            // example, going from 10 existing questions to 8 with one graded raises the warning,
            // while going from 8 to 10 does not.
            if ((AnyQuestionIsGraded || AnyQuestionHasFeedback) && CurrentQuestionCount > Quiz.NumberOfQuestions)
            {
                InvokeEvent(UpdateQuizWarningEvent);
                return;
            }

            // Above 99 questions, and only while the gateway client reports a connection, the
            // clicker-limit warning is raised instead of saving.
            if (App.GatewayClient.RefreshedConnectedState() && NumberOfQuestions > 99)
            {
                InvokeEvent(ShowClickerWarningDialogEvent);
                return;
            }

            UpdateQuizSettings();
        }

        /// <summary>
        /// Public so the window can resume a save after the user accepts a warning; it sends the
        /// quiz without any validation of its own.
        /// </summary>
        public void UpdateQuizSettings()
        {
            // The spinner stays on until the API callback runs, whichever way it ends.
            SpinnerIsActive = true;
            DependencyResolver.Instance.CredentialedRestApi.EditQuizSettings(Quiz, SessionId, delegate(FullSessionState state, Exception err, IReefEventLogNetworkErrorPayload payload)
            {
                SpinnerIsActive = false;
                if (err != null)
                {
                    // Fills the error payload with session context for the event log; the course
                    // id falls back to "missing" when no course is set.
                    payload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    payload.SessionId = SessionId.ToString();
                    payload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    payload.CourseId = Course != null ? Course.Identifier.ToString() : "missing";
                    EventLogger.Logger.LogEventPayload(payload);
                    InvokeEvent(QuizSettingsUpdateFailedEvent);
                }
                else
                {
                    // Passes the returned session state on; the window forwards it and closes.
                    InvokeEvent(QuizSettingsUpdatedEvent, state);
                }
            });
        }
    }
}
