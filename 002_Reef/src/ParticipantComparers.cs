using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;

namespace Reef
{
    /// <summary>
    /// This is a comparator to be used with the list view to sort the participants by their names.  The participant
    /// names are placed in alphabetical order with any unassociated clicker codes afterwards.
    /// </summary>
    public class ParticipantNameComparerGeneric : IComparer<QuizzingParticipantsDataGridAdapter>
    {
        private ListSortDirection direction;

        /// <summary>
        /// This is a comparator to be used with the list view to sort the participants by their names.  The participant
        /// names are placed in alphabetical order with any unassociated clicker codes afterwards.
        /// </summary>
        /// <param name="direction"></param>
        public ParticipantNameComparerGeneric(ListSortDirection direction)
        {
            this.direction = direction;
        }

        /// <summary>
        /// Compare the two participant rows.  Sorts the participants by their names alphabetically, followed by ordering them
        /// by their progress in the quiz.  If the sort direction is descending, the participant names are placed in reverse
        /// alphabetical order instead of ascending alphabetical order.
        /// </summary>
        /// <param name="x">The first participant row</param>
        /// <param name="y">The second participant row</param>
        /// <returns>-1,0,1 depending on the sort direction and the participant names</returns>
        public int Compare(QuizzingParticipantsDataGridAdapter x, QuizzingParticipantsDataGridAdapter y)
        {
            if (direction == ListSortDirection.Ascending)
            {
                //Both are unassociated clickers OR neither are unassociated clickers
                if (x.IsUnassociatedClicker && y.IsUnassociatedClicker ||
                    !x.IsUnassociatedClicker && !y.IsUnassociatedClicker)
                {
                    if (x.Name == y.Name)
                    {
                        return x.QuestionsAnsweredSortValue - y.QuestionsAnsweredSortValue;
                    }
                    else
                    {
                        return String.Compare(x.Name, y.Name);
                    }
                }
                else if (x.IsUnassociatedClicker)
                {
                    return 1;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                //Both are unassociated clickers OR neither are unassociated clickers
                if (x.IsUnassociatedClicker && y.IsUnassociatedClicker ||
                    !x.IsUnassociatedClicker && !y.IsUnassociatedClicker)
                {
                    if (x.Name == y.Name)
                    {
                        
                        return y.QuestionsAnsweredSortValue - x.QuestionsAnsweredSortValue;
                    }
                    else
                    {
                        return String.Compare(y.Name, x.Name);
                    }
                }
                else if (x.IsUnassociatedClicker)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }
    }

    public class ParticipantNameComparer : IComparer
    {
        private ParticipantNameComparerGeneric comparer;

        public ParticipantNameComparer(ListSortDirection direction)
        {
            comparer = new ParticipantNameComparerGeneric(direction);
        }

        public int Compare(object a, object b)
        {
            return comparer.Compare((QuizzingParticipantsDataGridAdapter)a, (QuizzingParticipantsDataGridAdapter)b);
        }
    }

    /// <summary>
    /// This is a comparator to be used with the list view to sort the participants by their progress.  Participants
    /// with the same progress are ordered by their names.
    /// </summary>
    public class ParticipantProgressComparerGeneric : IComparer<QuizzingParticipantsDataGridAdapter>
    {
        public ListSortDirection direction;

        /// <summary>
        /// This is a comparator to be used with the list view to sort the participants by their progress.  Participants
        /// with the same progress are ordered by their names.
        /// </summary>
        /// <param name="direction">The direction to sort the participants (ascending or descending)</param>
        public ParticipantProgressComparerGeneric(ListSortDirection direction)
        {
            this.direction = direction;
        }

        /// <summary>
        /// Compares the two participants based on their progress in the quiz.  If the progresses are identical, the names are compared.  The sorting
        /// direction is taken into account.
        /// </summary>
        /// <param name="x">The first participant row to compare</param>
        /// <param name="y">The second participant row to compare</param>
        /// <returns>-1,0,1 based on the participants' progresses and names</returns>
        public int Compare(QuizzingParticipantsDataGridAdapter x, QuizzingParticipantsDataGridAdapter y)
        {
            if (direction == ListSortDirection.Ascending)
            {
                if (x.QuestionsAnsweredSortValue == y.QuestionsAnsweredSortValue)
                {
                    return String.Compare(x.Name, y.Name);
                }
                else
                {
                    return x.QuestionsAnsweredSortValue - y.QuestionsAnsweredSortValue;
                }
            }
            else
            {
                if (x.QuestionsAnsweredSortValue == y.QuestionsAnsweredSortValue)
                {
                    return String.Compare(y.Name, x.Name);
                }
                else
                {
                    return y.QuestionsAnsweredSortValue - x.QuestionsAnsweredSortValue;
                }
            }
        }
    }

    public class ParticipantProgressComparer : IComparer
    {
        private ParticipantProgressComparerGeneric comparer;

        public ParticipantProgressComparer(ListSortDirection direction)
        {
            comparer = new ParticipantProgressComparerGeneric(direction);
        }

        public int Compare(object a, object b)
        {
            return comparer.Compare((QuizzingParticipantsDataGridAdapter)a, (QuizzingParticipantsDataGridAdapter)b);
        }
    }
}
