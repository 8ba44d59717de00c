using System.Collections.Generic;
using Reef;
using Xunit;

namespace ReefTests
{
    // StartQuizViewModel and QuizSettingsViewModel derive from ViewModelBase (a WPF Dispatcher), so their
    // validation and the 99-question clicker warning (App.GatewayClient) run only with WPF; these tests cover
    // the numbering and limits they apply.
    public class QuizTests
    {
        [Fact]
        public void QuizQuestionTypesAndLimitsFollowReefQuizAndStartQuiz()
        {
            Assert.Equal(ReefQuiz.DEFAULT_QUESTION_TYPE_MULTIPLE_CHOICE, (int)QuizQuestionType.MULTIPLE_CHOICE);
            Assert.Equal(ReefQuiz.DEFAULT_QUESTION_TYPE_SHORT_ANSWER, (int)QuizQuestionType.SHORT_ANSWER);
            Assert.Equal(ReefQuiz.DEFAULT_QUESTION_TYPE_NUMERIC, (int)QuizQuestionType.NUMERIC);
            Assert.Equal((int)QuizQuestionType.MULTIPLE_CHOICE, Constants.QUIZ_MULTIPLE_CHOICE);
            Assert.Equal((int)QuizQuestionType.SHORT_ANSWER, Constants.QUIZ_SHORT_ANSWER);
            Assert.Equal((int)QuizQuestionType.NUMERIC, Constants.QUIZ_NUMERIC);
            // a question's own numbering differs: a short answer quiz must not be sent as numeric
            Assert.NotEqual(QuestionV5.QUESTION_TYPE_SHORT_TEXT, Constants.QUIZ_SHORT_ANSWER);

            // a quiz that StartQuiz accepts can be saved unchanged in the quiz settings
            Assert.Equal(StartQuizViewModel.MAX_ALLOWED_QUESTIONS, Constants.QUIZZING_MAX_QUESTIONS);
            Assert.Equal(1, Constants.QUIZZING_MIN_POINTS);
            Assert.Equal(999, Constants.QUIZZING_MAX_POINTS);
        }

        [Fact]
        public void QuestionIsGradedOnceItHasACorrectAnswerAndEveryChoiceCanBeMarked()
        {
            var question = new QuestionV5 { QuestionType = QuestionV5.QUESTION_TYPE_MULTIPLE_CHOICE };
            int changes = 0;
            var adapter = new QuizzingQuestionAnswerGraphAdapter(question, () => changes++);
            adapter.QuestionAnswers = new Dictionary<string, int> { { "b", 3 } };
            // as the session state hands them over when nothing is graded yet
            adapter.CorrectAnswers = null;
            adapter.QuestionScore = null;

            Assert.False(adapter.IsGraded);
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, adapter.Answers.ConvertAll(a => a.Key));
            Assert.Equal(3, adapter.Answers[1].Count);

            adapter.CorrectAnswers = new List<string> { "d" };
            adapter.QuestionScore = new Dictionary<string, float> { { "d", 2 } };

            Assert.True(adapter.IsGraded);
            Assert.True(adapter.Answers[3].IsCorrect);
            Assert.Equal(2, adapter.Answers[3].Score);
            Assert.Equal(5, changes);

            var shortAnswer = new QuizzingQuestionAnswerGraphAdapter(new QuestionV5 { QuestionType = QuestionV5.QUESTION_TYPE_SHORT_TEXT }, null);
            shortAnswer.QuestionAnswers = new Dictionary<string, int> { { "paris", 2 } };
            shortAnswer.CorrectAnswers = new List<string> { "lyon" };
            Assert.Equal(new[] { "paris", "lyon" }, shortAnswer.Answers.ConvertAll(a => a.Key));
        }
    }
}
