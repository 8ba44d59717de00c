namespace Reef
{
    /// <summary>
    /// Question types of a poll, numbered as QuestionV5.QUESTION_TYPE_*; UNGRADED marks an adapter with no question yet.
    /// </summary>
    public static class POLLING_QUESTION_TYPE
    {
        public const ushort UNGRADED = 0;
        public const ushort MULTIPLE_CHOICE = 1;
        public const ushort NUMERIC = 2;
        public const ushort SHORT_ANSWER = 3;
        public const ushort TARGET = 5;
    }
}
