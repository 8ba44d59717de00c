using System;
using System.Collections.Generic;
using System.Linq;

namespace Reef
{
    /// <summary>
    /// Answer counts, correct answers and scores of one quiz question, as the results window shows and grades them.
    /// </summary>
    public class QuizzingQuestionAnswerGraphAdapter
    {
        private static readonly string[] MULTIPLE_CHOICE_ANSWERS = { "a", "b", "c", "d", "e" };

        private Action onChanged;
        private List<string> correctAnswers = new List<string>();
        private Dictionary<string, float> questionScore = new Dictionary<string, float>();
        private Dictionary<string, int> questionAnswers = new Dictionary<string, int>();

        public QuizzingQuestionAnswerGraphAdapter(QuestionV5 question, Action onChanged)
        {
            Question = question;
            this.onChanged = onChanged;
        }

        public QuestionV5 Question { get; private set; }

        public List<string> CorrectAnswers
        {
            get { return correctAnswers; }
            set
            {
                correctAnswers = value ?? new List<string>();
                OnChanged();
            }
        }

        public Dictionary<string, float> QuestionScore
        {
            get { return questionScore; }
            set
            {
                questionScore = value ?? new Dictionary<string, float>();
                OnChanged();
            }
        }

        /// <summary>
        /// Number of responses per answer
        /// </summary>
        public Dictionary<string, int> QuestionAnswers
        {
            get { return questionAnswers; }
            set
            {
                questionAnswers = value ?? new Dictionary<string, int>();
                OnChanged();
            }
        }

        public bool IsGraded
        {
            get { return CorrectAnswers.Count > 0; }
        }

        /// <summary>
        /// One row per answer: every choice of a multiple choice question, then every other answer given or marked correct.
        /// </summary>
        public List<Answer> Answers
        {
            get
            {
                var keys = new List<string>();
                if (Question != null && Question.QuestionType == QuestionV5.QUESTION_TYPE_MULTIPLE_CHOICE)
                    keys.AddRange(MULTIPLE_CHOICE_ANSWERS);
                keys.AddRange(QuestionAnswers.Keys.Concat(CorrectAnswers).Where(k => !keys.Contains(k)).Distinct());

                return keys.Select(k => new Answer
                {
                    Key = k,
                    Count = QuestionAnswers.ContainsKey(k) ? QuestionAnswers[k] : 0,
                    IsCorrect = CorrectAnswers.Contains(k),
                    Score = QuestionScore.ContainsKey(k) ? QuestionScore[k] : 0
                }).ToList();
            }
        }

        private void OnChanged()
        {
            if (onChanged != null)
                onChanged();
        }

        public class Answer
        {
            public string Key { get; set; }
            public int Count { get; set; }
            public bool IsCorrect { get; set; }
            public float Score { get; set; }
        }
    }
}
