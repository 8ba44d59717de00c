/*
 * Quiz settings bound to JSON: name, course, optional dates, question count, points per question,
 * default question type, a UTC offset string, and whether ungraded questions are scored. Copy
 * makes an independent duplicate. ReefQuizFromSessionState builds a quiz from the session info of
 * a FullSessionState.
 */
using Newtonsoft.Json;
using System;

namespace Reef
{
    
    [Serializable]
    public class ReefQuiz
    {
        /// <summary>
        /// Codes meant for DefaultQuestionType, though the property itself accepts any int.
        /// </summary>
        public const int DEFAULT_QUESTION_TYPE_MULTIPLE_CHOICE = 1;
        public const int DEFAULT_QUESTION_TYPE_SHORT_ANSWER    = 2;
        public const int DEFAULT_QUESTION_TYPE_NUMERIC         = 3;

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("courseId")]
        public Guid CourseId { get; set; }

        [JsonProperty("startDate")]
        public DateTime? StartDate { get; set; }

        [JsonProperty("endDate")]
        public DateTime? EndDate { get; set; }

        [JsonProperty("numberOfQuestions")]
        public int NumberOfQuestions { get; set; }

        [JsonProperty("pointsPerQuestion")]
        public float PointsPerQuestions { get; set; }

        [JsonProperty("defaultQuestionType")]
        public int DefaultQuestionType { get; set; }
		
		[JsonProperty("utcOffset")]
		public string UtcOffset { get; set; }

        [JsonProperty("scoringUngradedQuestionsEnabled")]
        public bool ScoringUngradedQuestionsEnabled { get; set; }

        /// <summary>
        /// Every field is a value type, a nullable value or a string, so this field-by-field copy
        /// shares nothing mutable with the source.
        /// </summary>
        public ReefQuiz Copy()
        {
            ReefQuiz r = new ReefQuiz();
            r.Name = Name;
            r.CourseId = CourseId;
            r.StartDate = StartDate;
            r.EndDate = EndDate;
            r.NumberOfQuestions = NumberOfQuestions;
            r.PointsPerQuestions = PointsPerQuestions;
            r.DefaultQuestionType = DefaultQuestionType;
            r.UtcOffset = UtcOffset;
            r.ScoringUngradedQuestionsEnabled = ScoringUngradedQuestionsEnabled;
            return r;
        }

        /// <summary>
        /// Reads state.SessionInfo without null checks, so a null state or SessionInfo throws
        /// NullReferenceException.
        /// </summary>
        public static ReefQuiz ReefQuizFromSessionState(FullSessionState state)
        {
            ReefQuiz quiz = new ReefQuiz ();
            quiz.Name = state.SessionInfo.SessionName;
            quiz.CourseId = state.SessionInfo.CourseIdentifier;
            // StartDate, UtcOffset and ScoringUngradedQuestionsEnabled are not taken from the
            // state, so they stay null, null and false.
            quiz.EndDate = state.SessionInfo.EndDate;
            quiz.NumberOfQuestions = state.SessionInfo.QuestionCount;
            quiz.PointsPerQuestions = state.SessionInfo.DefaultPointsPerQuestion;
            quiz.DefaultQuestionType = state.SessionInfo.DefaultQuestionType;
            return quiz;
        }
    }
}
