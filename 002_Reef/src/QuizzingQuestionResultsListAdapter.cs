using System;

namespace Reef
{
    /// <summary>
    /// One row of the results window's question list.
    /// </summary>
    public class QuizzingQuestionResultsListAdapter
    {
        public QuizzingQuestionResultsListAdapter(QuestionV5 question, bool graded)
        {
            QuestionId = question.Identifier;
            QuestionNumberText = "Question " + question.QuestionNumber;
            switch (question.QuestionType)
            {
                case QuestionV5.QUESTION_TYPE_MULTIPLE_CHOICE: QuestionTypeText = "Multiple Choice"; break;
                case QuestionV5.QUESTION_TYPE_SHORT_TEXT: QuestionTypeText = "Short Answer"; break;
                case QuestionV5.QUESTION_TYPE_NUMERIC: QuestionTypeText = "Numeric"; break;
                default: QuestionTypeText = "Unknown Type"; break;
            }
            IsGraded = graded;
        }

        public Guid QuestionId { get; private set; }
        public string QuestionNumberText { get; private set; }
        public string QuestionTypeText { get; private set; }
        public bool IsGraded { get; private set; }
    }
}
