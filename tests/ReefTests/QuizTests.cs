/*
 * Tests QuizzingQuestionAnswerGraphAdapter's grading and answer list, and how
 * QuizzingSessionViewModel loads a full session state. The adapter test sets properties in the
 * order the session state hands them over and counts change notifications. The view model test
 * loads a state with one question and then a state with none.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Reef;
using Xunit;

namespace ReefTests
{
    public class QuizTests
    {
        [Fact]
        public void QuestionIsGradedOnceItHasACorrectAnswerAndEveryChoiceCanBeMarked()
        {
            var question = new QuestionV5 { QuestionType = QuestionV5.QUESTION_TYPE_MULTIPLE_CHOICE };
            int changes = 0;
            // The callback counts every change notification.
            var adapter = new QuizzingQuestionAnswerGraphAdapter(question, () => changes++);
            adapter.QuestionAnswers = new Dictionary<string, int> { { "b", 3 } };
            // as the session state hands them over when nothing is graded yet
            adapter.CorrectAnswers = null;
            adapter.QuestionScore = null;

            Assert.False(adapter.IsGraded);
            // A multiple-choice question lists a through e even when only b has answers, so every
            // choice has a row that can be marked.
            Assert.Equal(new[] { "a", "b", "c", "d", "e" }, adapter.Answers.ConvertAll(a => a.Key));
            Assert.Equal(3, adapter.Answers[1].Count);

            adapter.CorrectAnswers = new List<string> { "d" };
            adapter.QuestionScore = new Dictionary<string, float> { { "d", 2 } };

            // Graded once a correct answer is set; the score reaches the matching row "d" at index
            // 3.
            Assert.True(adapter.IsGraded);
            Assert.True(adapter.Answers[3].IsCorrect);
            Assert.Equal(2, adapter.Answers[3].Score);
            // Five property sets, the two null ones included, give five notifications.
            Assert.Equal(5, changes);

            // Built with a null callback; setting its properties does not throw.
            var shortAnswer = new QuizzingQuestionAnswerGraphAdapter(new QuestionV5 { QuestionType = QuestionV5.QUESTION_TYPE_SHORT_TEXT }, null);
            shortAnswer.QuestionAnswers = new Dictionary<string, int> { { "paris", 2 } };
            shortAnswer.CorrectAnswers = new List<string> { "lyon" };
            // Short answers list the given answers first, then any correct answer nobody gave.
            Assert.Equal(new[] { "paris", "lyon" }, shortAnswer.Answers.ConvertAll(a => a.Key));
        }

        /// <summary>
        /// Gives the state an empty SessionInfo and an empty, non-null participant list around the
        /// given questions.
        /// </summary>
        private static FullSessionState State(params QuestionV5[] questions)
        {
            return new FullSessionState { SessionInfo = new SessionState(), Questions = new List<QuestionV5>(questions), Participants = new List<SessionStateParticipant>() };
        }

        [Fact]
        public void SessionStateWithoutQuestionsClearsTheSelection()
        {
            // The constructor needs the WPF dispatcher; loading session state reads and writes no WPF type.
            var model = (QuizzingSessionViewModel)RuntimeHelpers.GetUninitializedObject(typeof(QuizzingSessionViewModel));
            model.SetupFromFullSessionState(State(new QuestionV5 { Identifier = System.Guid.NewGuid(), QuestionNumber = 1 }));
            Assert.Equal("Question 1", model.QuestionHeaderString);

            // The second load, with no questions, must reset the selection and header left by the
            // first.
            model.SetupFromFullSessionState(State());

            Assert.Null(model.SelectedQuestion);
            Assert.Equal("", model.QuestionHeaderString);
        }
    }
}
