namespace Reef
{
    public static class Constants
    {
        // Quiz default question types, numbered as ReefQuiz.DefaultQuestionType is
        public const int QUIZ_MULTIPLE_CHOICE = ReefQuiz.DEFAULT_QUESTION_TYPE_MULTIPLE_CHOICE;
        public const int QUIZ_SHORT_ANSWER = ReefQuiz.DEFAULT_QUESTION_TYPE_SHORT_ANSWER;
        public const int QUIZ_NUMERIC = ReefQuiz.DEFAULT_QUESTION_TYPE_NUMERIC;

        // Quiz limits, the same as a new quiz gets in StartQuizViewModel
        public const int QUIZZING_MAX_QUESTIONS = 200;
        public const int QUIZZING_MIN_POINTS = 1;
        public const int QUIZZING_MAX_POINTS = 999;
    }
}
