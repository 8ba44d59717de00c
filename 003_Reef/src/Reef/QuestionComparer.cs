/*
 * Orders questions in ascending order by QuestionNumber, using the difference of the two numbers
 * as the comparison result.
 */
using System.Collections.Generic;

namespace Reef
{
    public class QuestionComparer : IComparer<QuestionV5>
    {
        public int Compare(QuestionV5 x, QuestionV5 y)
        {
            return x.QuestionNumber - y.QuestionNumber;
        }
    }
}
