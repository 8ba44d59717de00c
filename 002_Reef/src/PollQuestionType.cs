namespace Reef
{
    /// <summary>
    /// Question types of a poll, numbered as QuestionV5.QUESTION_TYPE_*.
    /// </summary>
    public enum PollQuestionType
    {
        MultipleChoice = POLLING_QUESTION_TYPE.MULTIPLE_CHOICE,
        Numeric = POLLING_QUESTION_TYPE.NUMERIC,
        ShortAnswer = POLLING_QUESTION_TYPE.SHORT_ANSWER,
        Target = POLLING_QUESTION_TYPE.TARGET
    }
}
