/*
 * Provides two IComparer sorters for PollingBucketedAnswerDataGridAdapter rows. VotesComparer
 * orders by vote count and breaks ties on answer text; ResponseComparer orders by answer text
 * alone. Both ignore case in the text and place the other answer after the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Reef.Utilities;
using ReefUI;

namespace Reef
{
	public class VotesComparer : IComparer
	{
		private System.ComponentModel.ListSortDirection direction;

		public VotesComparer(System.ComponentModel.ListSortDirection direction)
		{
			this.direction = direction;
		}

		public int Compare(object x, object y)
		{
			PollingBucketedAnswerDataGridAdapter answer1 = x as PollingBucketedAnswerDataGridAdapter;
			PollingBucketedAnswerDataGridAdapter answer2 = y as PollingBucketedAnswerDataGridAdapter;
			// Checked before the direction swap, so the other answer sorts last in both
			// directions.
			if (answer1.IsOtherAnswer)
			{
				return 1;
			}

			if (answer2.IsOtherAnswer)
			{
				return -1;
			}

			if (direction == System.ComponentModel.ListSortDirection.Descending)
			{
				PollingBucketedAnswerDataGridAdapter answerTemp = answer1;
				answer1 = answer2;
				answer2 = answerTemp;
			}

			// Ascending puts more votes first: x with 5 and y with 3 gives 3 − 5 = −2, so x
			// precedes y. Descending swaps the pair first, which reverses both this order and the
			// text tie-break.
			if (answer2.Votes != answer1.Votes) return answer2.Votes - answer1.Votes;
			return answer1.Answer.ToLower().CompareTo(answer2.Answer.ToLower());
		}
	}

	public class ResponseComparer : IComparer
	{
		private System.ComponentModel.ListSortDirection direction;

		public ResponseComparer(System.ComponentModel.ListSortDirection direction)
		{
			this.direction = direction;
		}

		public int Compare(object x, object y)
		{
			PollingBucketedAnswerDataGridAdapter answer1 = x as PollingBucketedAnswerDataGridAdapter;
			PollingBucketedAnswerDataGridAdapter answer2 = y as PollingBucketedAnswerDataGridAdapter;

			if (answer1.IsOtherAnswer)
			{
				return 1;
			}

			if (answer2.IsOtherAnswer)
			{
				return -1;
			}

			if (direction == System.ComponentModel.ListSortDirection.Descending)
			{
				PollingBucketedAnswerDataGridAdapter answerTemp = answer1;
				answer1 = answer2;
				answer2 = answerTemp;
			}

			// Lowercased before comparing, so "apple" and "Apple" compare equal; Descending
			// reverses the order through the swap.
			return answer1.Answer.ToLower().CompareTo(answer2.Answer.ToLower());
		}
	}
}
