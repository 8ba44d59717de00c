namespace Reef
{
    /// <summary>
    /// The default question type of a quiz, numbered as ReefQuiz.DefaultQuestionType is.
    /// </summary>
    public enum QuizQuestionType
    {
        MULTIPLE_CHOICE = ReefQuiz.DEFAULT_QUESTION_TYPE_MULTIPLE_CHOICE,
        SHORT_ANSWER = ReefQuiz.DEFAULT_QUESTION_TYPE_SHORT_ANSWER,
        NUMERIC = ReefQuiz.DEFAULT_QUESTION_TYPE_NUMERIC
    }
}
