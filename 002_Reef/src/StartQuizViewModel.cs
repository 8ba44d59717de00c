/*
 * Holds the state of the new-quiz form on top of a ReefQuiz that most properties read and write
 * directly, raising change notices for binding. Initialize asks the REST API for the course's quiz
 * count to build a suggested name, then raises InitializationComplete. StartSession validates the
 * form, sets a submit error on the first failing field, and sends the quiz to CreateQuiz. It then
 * raises QuizzingSessionCreatedEvent with the new identifier, or ErrorEvent on failure. Points per
 * question are edited as text and copied into the float only when the text parses. Setters and
 * OnSubmitErrorChanged re-raise StartSessionButtonIsActive.
 */
using Reef.Services;
using Reef.Utilities;
using ReefClientAPI.Services.Implementations;
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

namespace Reef
{
    public class StartQuizViewModel : ObservableValidationObject, IDataErrorInfo
    {
        /// <summary>
        /// IsFormValid rejects counts above this. The window separately warns above 99 questions
        /// before calling StartSession.
        /// </summary>
        public const int MAX_ALLOWED_QUESTIONS = 200;
        public event Action InitializationComplete;
        public event Action<string> ErrorEvent;
        public event Action<QuizzingSession> QuizzingSessionCreatedEvent;
        public ProfileV3 Profile { get; set; }

        /// <summary>
        /// Quiz is set once in the constructor and never replaced, so every instance built here has
        /// one.
        /// </summary>
        private ReefQuiz Quiz { get; set; }
        private CourseV7 course;
        public CourseV7 Course
        {
            get
            {
                return course;
            }
            set
            {
                course = value;
                // The setter copies the course identifier into the quiz. When the course has
                // quizzing settings, it also seeds the points text, which in turn updates
                // PointsPerQuestion.
                if (Quiz != null)
                {
                    Quiz.CourseId = course.Identifier;
                }
                if (course != null && course.QuizzingSettings != null)
                {
                    // Going through the string setter keeps text and float in step, e.g. settings
                    // of 2.5 give the text "2.5" and PointsPerQuestion 2.5.
                    PointsPerQuestionString = course.QuizzingSettings.PointsPerQuestions.ToString();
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
                return "";
            }
            set
            {
                // An unchanged value does nothing, so no notices fire and any existing submit
                // error stays.
                if (Quiz != null && Quiz.Name != value)
                {
                    Quiz.Name = value;
                    OnPropertyChanged(() => QuizName);
                    OnPropertyChanged(() => StartSessionButtonIsActive);
                    // Editing the field clears its submit error so the old message no longer
                    // blocks the start button.
                    RemoveSubmitError(() => QuizName);
                }
            }
        }
        public int NumberOfQuestions
        {
            get
            {
                if (Quiz != null)
                {
                    return Quiz.NumberOfQuestions;
                }
                return 0;
            }
            set
            {
                if (Quiz != null && Quiz.NumberOfQuestions != value)
                {
                    Quiz.NumberOfQuestions = value;
                    OnPropertyChanged(() => NumberOfQuestions);
                    OnPropertyChanged(() => StartSessionButtonIsActive);
                    RemoveSubmitError(() => NumberOfQuestions);
                }
            }

        }
        string pointsPerQuestionString;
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

                    float newPoints;
                    // Unparseable text such as "" or "1.2.3" is kept as typed but leaves
                    // PointsPerQuestion at its last good value. IsFormValid rejects such text at
                    // submit.
                    if (float.TryParse(pointsPerQuestionString, out newPoints))
                    {
                        PointsPerQuestion = newPoints;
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
                {
                    return Quiz.PointsPerQuestions;
                }
                return 0;
            }
            set
            {
                // Only the float is notified. The text is rewritten from it later, in
                // StartSession.
                if (Quiz != null && Quiz.PointsPerQuestions != value)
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
                if (Quiz != null)
                {
                    return Quiz.DefaultQuestionType == (int)QuizQuestionType.MULTIPLE_CHOICE;
                }
                return false;
            }
            set
            {
                if (Quiz != null)
                {
                    // Setting false does nothing; deselection follows when another option writes
                    // DefaultQuestionType.
                    if (value)
                    {
                        Quiz.DefaultQuestionType = (int)QuizQuestionType.MULTIPLE_CHOICE;
                        OnPropertyChanged(() => MultipleChoiceIsSelected);
                    }
                }
            }
        }
        public bool ShortAnswerIsSelected
        {
            get
            {
                if (Quiz != null)
                {
                    return Quiz.DefaultQuestionType == (int)QuizQuestionType.SHORT_ANSWER;
                }
                return false;
            }
            set
            {
                if (Quiz != null)
                {
                    if (value)
                    {
                        Quiz.DefaultQuestionType = (int)QuizQuestionType.SHORT_ANSWER;
                        OnPropertyChanged(() => ShortAnswerIsSelected);
                    }
                }
            }
        }
        public bool NumericIsSelected
        {
            get
            {
                if (Quiz != null)
                {
                    return (int)QuizQuestionType.NUMERIC == Quiz.DefaultQuestionType;
                }
                return false;
            }
            set
            {
                if (Quiz != null)
                {
                    if (value)
                    {
                        Quiz.DefaultQuestionType = (int)QuizQuestionType.NUMERIC;
                        OnPropertyChanged(() => NumericIsSelected);
                    }
                }
            }
        }

        public bool StartSessionButtonIsActive
        {
            get
            {
                // Both a non-empty name and an empty current error message are needed.
                return !string.IsNullOrEmpty(QuizName) && string.IsNullOrEmpty(CurrentErrorMessage);
            }
        }

        public StartQuizViewModel()
        {
            Quiz = new ReefQuiz();
            // Setting "1" also sets PointsPerQuestion to 1 through the parse in the string setter,
            // and multiple choice becomes the default type.
            PointsPerQuestionString = "1";
            MultipleChoiceIsSelected = true;
        }

        public StartQuizViewModel(ProfileV3 profile, CourseV7 course) : this()
        {
            Profile = profile;
            // Course is assigned after this(), so Quiz already exists to take the course id and
            // course points.
            Course = course;
        }
        public void Initialize()
        {
            SpinnerIsActive = true;
            DependencyResolver.Instance.CredentialedRestApi.QuizCountForCourse(Course.Identifier, delegate (QuizCountResponse countResponse, Exception err, IReefEventLogNetworkErrorPayload payload)
            {
                SpinnerIsActive = false;
                // On error there is no usable countResponse, so the count stays 0 and the name
                // starts at "Quiz 1".
                int numQuizzes = 0;

                if (err != null)
                {
                    payload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    payload.CourseId = Course?.Identifier.ToString() ?? "missing";
                    EventLogger.Logger.LogEventPayload(payload);

                    InvokeEvent(ErrorEvent, "Failed to get quiz count. Using default quiz name.");
                }
                else
                {
                    numQuizzes = countResponse.Count;
                }

                // For example, 3 existing quizzes give "Quiz 4 - " followed by today's short date
                // in the current culture.
                QuizName = "Quiz " + (numQuizzes + 1) + " - " + System.DateTime.Now.ToShortDateString();

                InvokeEvent(InitializationComplete);
            });
        }

        public override void OnSubmitErrorChanged()
        {
            // Recomputes the button state whenever a submit error is set or cleared.
            OnPropertyChanged(() => StartSessionButtonIsActive);
        }

        /// <summary>
        /// Checks run in order and return at the first failure, so one call sets at most one new
        /// error.
        /// </summary>
        private bool IsFormValid()
        {
            if (string.IsNullOrWhiteSpace(QuizName))
            {
                SetSubmitError(() => QuizName, "Quiz name is required.");
                return false;
            }

            if (NumberOfQuestions == 0)
            {
                SetSubmitError(() => NumberOfQuestions, "Number of questions is required.");
                return false;
            }

            // For example, 200 passes and 201 fails.
            if (NumberOfQuestions > MAX_ALLOWED_QUESTIONS)
            {
                SetSubmitError(() => NumberOfQuestions, "Quiz cannot exceed " + MAX_ALLOWED_QUESTIONS + " questions.");
                return false;
            }

            if (string.IsNullOrWhiteSpace(PointsPerQuestionString))
            {
                SetSubmitError(() => PointsPerQuestionString, "Points per question is required.");
                return false;
            }

            // The range check below reads PointsPerQuestion, which the string setter already
            // updated whenever this same text parsed.
            if (!float.TryParse(PointsPerQuestionString, out float newPointValue))
            {
                SetSubmitError(() => PointsPerQuestionString, "Points per question is required.");
                return false;
            }

            // Both bounds are inclusive: 1 and 999 pass, while 0.5 and 1000 fail.
            if (PointsPerQuestion < Constants.QUIZZING_MIN_POINTS || PointsPerQuestion > Constants.QUIZZING_MAX_POINTS)
            {
                SetSubmitError(() => PointsPerQuestionString, "Points per question must be between 1 and 999.");
                return false;
            }

            return true;
        }

        public void StartSession()
        {
            bool isFormValid = IsFormValid();
            if (!isFormValid)
            {
                return;
            }
            // Rewrites the text from the float so the box shows the value being sent, e.g. "01.50"
            // becomes "1.5".
            PointsPerQuestionString = PointsPerQuestion.ToString();
            SpinnerIsActive = true;
            // The quiz is sent as held, with name, count, points, type and course id all written
            // through the properties above.
            DependencyResolver.Instance.CredentialedRestApi.CreateQuiz(Quiz, delegate (CreateQuizResponse createQuizResponse, Exception err, IReefEventLogNetworkErrorPayload payload)
            {
                SpinnerIsActive = false;

                if (err != null)
                {
                    payload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
                    payload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    payload.CourseId = Course?.Identifier.ToString() ?? "missing";
                    EventLogger.Logger.LogEventPayload(payload);
                    InvokeEvent(ErrorEvent, "Could not create quiz.");
                }
                else
                {
                    // The session pairs the local quiz with the identifier returned by the server.
                    InvokeEvent(QuizzingSessionCreatedEvent, new QuizzingSession(Quiz, createQuizResponse.Identifier));
                }
            });
        }
    }
}
