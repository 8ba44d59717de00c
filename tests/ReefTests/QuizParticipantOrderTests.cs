using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Reef;
using Xunit;

namespace ReefTests
{
    // The row's setters raise through the WPF dispatcher, so the rows are filled through their fields.
    public class QuizParticipantOrderTests
    {
        private static QuizzingParticipantsDataGridAdapter Row(string name, int answered, bool submitted = false, bool clicker = false)
        {
            var row = new QuizzingParticipantsDataGridAdapter();
            void Set(string field, object value) =>
                typeof(QuizzingParticipantsDataGridAdapter).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(row, value);
            Set("m_Name", name);
            Set("m_QuestionsAnswered", answered);
            Set("m_TotalQuestions", 3);
            Set("m_HasSubmitted", submitted);
            Set("m_IsLastVoteFromClicker", clicker);
            return row;
        }

        [Fact]
        public void ParticipantsSortByNameWithClickersLastAndByProgressWithFinishedFirst()
        {
            var clicker = Row("A1B2C3", 3, clicker: true);
            var zed = Row("Zed Ray", 1);
            var ann = Row("Ann Lee", 2);
            var bob = Row("Bob Kay", 0, submitted: true);

            var rows = new List<QuizzingParticipantsDataGridAdapter> { clicker, zed, ann, bob };
            rows.Sort(new ParticipantNameComparerGeneric(ListSortDirection.Ascending));
            Assert.Equal(new[] { ann, bob, zed, clicker }, rows);

            // a submitted quiz and a clicker that answered every question count as done, above any partial count
            rows.Sort(new ParticipantProgressComparerGeneric(ListSortDirection.Descending));
            Assert.Equal(new[] { bob, clicker, ann, zed }, rows);
        }
    }
}
