/*
 * Checks SessionHistoryTableAdapter's view of a PastSession: the graded mark, whether the session
 * counts as open, and its kind by SessionType.
 */
using System;
using Reef;
using Xunit;

namespace ReefTests
{
    public class HistoryTests
    {
        [Fact]
        public void ASessionIsGradedOnlyWhenEveryQuestionIsAndOpenUntilItHasAnEndDate()
        {
            // Type 2 reads as polling. Two of three questions are graded and there is no EndDate,
            // so the mark is "-" and the session is open.
            var session = new PastSession { SessionType = 2, QuestionCount = 3, GradedQuestionCount = 2, StartDate = DateTime.Today };
            var adapter = new SessionHistoryTableAdapter(session);
            Assert.Equal("-", adapter.GradedString);
            Assert.True(adapter.IsSessionOpen);
            Assert.True(adapter.IsPollingSession);

            // The adapter reads the session each time, so changes made after construction show up.
            session.GradedQuestionCount = 3;
            session.EndDate = DateTime.Today;
            Assert.Equal("✓", adapter.GradedString);
            Assert.False(adapter.IsSessionOpen);

            // With no questions at all the mark stays "-", so zero of zero is not counted as
            // graded; type 3 reads as quizzing.
            var empty = new SessionHistoryTableAdapter(new PastSession { SessionType = 3 });
            Assert.Equal("-", empty.GradedString);
            Assert.True(empty.IsQuizzingSession);
        }
    }
}
