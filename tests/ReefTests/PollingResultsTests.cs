/*
 * Tests two parts of the polling results on objects made without constructors. One is how
 * GetAnswersFromBuckets turns answer buckets into a label-to-count map for each question type. The
 * other is how the vote and response comparers order answer rows. Bucket and Row build the inputs
 * through reflection, and Sorted runs a comparer over a copy of the rows and returns the answer
 * texts in order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Reef;
using Xunit;

namespace ReefTests
{
    /// <summary>
    /// The view model and the answer rows notify through the WPF dispatcher, so they are made
    /// without their constructors; the rules below read and write no WPF type.
    /// </summary>
    public class PollingResultsTests
    {
        /// <summary>
        /// Each (label, count) pair becomes one QuestionAnswerBucket, and the result is the map the
        /// private method returns for a question of the given type.
        /// </summary>
        private static Dictionary<string, int> Bucket(ushort questionType, params (string label, int count)[] buckets)
        {
            Type type = typeof(PollingSessionViewModel);
            object model = RuntimeHelpers.GetUninitializedObject(type);
            var list = new List<QuestionAnswerBucket>();
            foreach (var (label, count) in buckets)
            {
                list.Add(new QuestionAnswerBucket { BucketLabel = label, CountValue = count });
            }
            MethodInfo bucketing = type.GetMethod("GetAnswersFromBuckets", BindingFlags.Instance | BindingFlags.NonPublic);
            return (Dictionary<string, int>)bucketing.Invoke(model, new object[] { new QuestionV5 { QuestionType = questionType }, list });
        }

        [Fact]
        public void OnlyMultipleChoiceAnswersAreNormalisedToLowerCase()
        {
            var choice = Bucket(POLLING_QUESTION_TYPE.MULTIPLE_CHOICE, ("A", 3), ("B&C", 2));
            // Multiple-choice labels are lowered, including ones with punctuation such as "B&C".
            Assert.Equal(new Dictionary<string, int> { { "a", 3 }, { "b&c", 2 } }, choice);

            var shortAnswer = Bucket(POLLING_QUESTION_TYPE.SHORT_ANSWER, ("Paris", 4), ("paris", 1));
            // Short-answer labels keep their case, so "Paris" and "paris" stay two separate keys.
            Assert.Equal(new Dictionary<string, int> { { "Paris", 4 }, { "paris", 1 } }, shortAnswer);

            var numeric = Bucket(POLLING_QUESTION_TYPE.NUMERIC, ("3.14", 5));
            // Numeric labels pass through unchanged.
            Assert.Equal(new Dictionary<string, int> { { "3.14", 5 } }, numeric);
        }

        /// <summary>
        /// Fills the answer, vote and other fields directly on an unconstructed row.
        /// </summary>
        private static PollingBucketedAnswerDataGridAdapter Row(string answer, int votes, bool isOther = false)
        {
            Type type = typeof(PollingBucketedAnswerDataGridAdapter);
            object row = RuntimeHelpers.GetUninitializedObject(type);
            type.GetField("_answer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(row, answer);
            type.GetField("_votes", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(row, votes);
            type.GetField("_isOther", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(row, isOther);
            return (PollingBucketedAnswerDataGridAdapter)row;
        }

        private static List<string> Sorted(System.Collections.IComparer comparer, params PollingBucketedAnswerDataGridAdapter[] rows)
        {
            var list = new List<PollingBucketedAnswerDataGridAdapter>(rows);
            // The array is copied before sorting, so each call starts from the same input order.
            list.Sort((x, y) => comparer.Compare(x, y));
            return list.ConvertAll(row => row.Answer);
        }

        [Fact]
        public void AnswerRowsSortWithTheOtherAnswerLast()
        {
            PollingBucketedAnswerDataGridAdapter[] rows = { Row("Other", 0, true), Row("beta", 2), Row("Alpha", 2), Row("gamma", 7) };

            // Ascending by votes puts the most votes first: gamma with 7, then the two rows with 2
            // broken by answer, Alpha before beta.
            Assert.Equal(new[] { "gamma", "Alpha", "beta", "Other" }, Sorted(new VotesComparer(ListSortDirection.Ascending), rows));
            // Descending reverses both: fewest votes first, with the tie as beta, then Alpha.
            Assert.Equal(new[] { "beta", "Alpha", "gamma", "Other" }, Sorted(new VotesComparer(ListSortDirection.Descending), rows));
            Assert.Equal(new[] { "Alpha", "beta", "gamma", "Other" }, Sorted(new ResponseComparer(ListSortDirection.Ascending), rows));
            // In all four orders the other row, with 0 votes, stays last instead of moving with
            // its count or text.
            Assert.Equal(new[] { "gamma", "beta", "Alpha", "Other" }, Sorted(new ResponseComparer(ListSortDirection.Descending), rows));
        }
    }
}
