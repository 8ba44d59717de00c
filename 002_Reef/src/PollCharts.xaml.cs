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
	/// <summary>
	/// The answers of the results window's selected question: a bar chart and a table whose rows
	/// grade the answers and, in a past session, change their scores.
	/// </summary>
	public partial class PollCharts : UserControl
	{
		private ResultsWindowViewModel MyContext { get { return DataContext as ResultsWindowViewModel; } }

		public PollCharts()
		{
			InitializeComponent();
			graph.Renderer = new Graph.GraphBarChartRenderer();
		}

		private void OnError(Exception error)
		{
			MessageBox.Show(Window.GetWindow(this), error.Message, "Results", MessageBoxButton.OK, MessageBoxImage.Error);
		}

		private void Graph_ClickOption(object sender, Graph.GraphClickEventArgs e)
		{
			MyContext.ParentModel.ToggleCorrectAnswerForSelectedQuestion(OnError, MyContext.SelectedQuestionAnswerAdapter.QuestionId, graph.sortedAnswers[e.Index]);
		}

		private void Correct_Click(object sender, RoutedEventArgs e)
		{
			PollingBucketedAnswerDataGridAdapter row = (PollingBucketedAnswerDataGridAdapter)((FrameworkElement)sender).DataContext;
			if (row.IsOtherAnswer)
			{
				MyContext.ParentModel.ToggleOtherAnswerForSelectedQuestion(OnError, MyContext.SelectedQuestionAnswerAdapter.QuestionId);
			}
			else
			{
				MyContext.ParentModel.ToggleCorrectAnswerForSelectedQuestion(OnError, MyContext.SelectedQuestionAnswerAdapter.QuestionId, row.Answer);
			}
		}

		private void Score_LostFocus(object sender, RoutedEventArgs e)
		{
			TextBox textBox = (TextBox)sender;
			PollingBucketedAnswerDataGridAdapter row = (PollingBucketedAnswerDataGridAdapter)textBox.DataContext;
			float score;
			if (!row.IsOtherAnswer && float.TryParse(textBox.Text, out score))
			{
				MyContext.ParentModel.SetScoreForSelectedQuestion(OnError, MyContext.SelectedQuestionAnswerAdapter.QuestionId, row.Answer, score);
			}
		}

		private void AnswersGrid_Sorting(object sender, DataGridSortingEventArgs e)
		{
			e.Handled = true;
			System.ComponentModel.ListSortDirection direction = e.Column.SortDirection == System.ComponentModel.ListSortDirection.Ascending
				? System.ComponentModel.ListSortDirection.Descending : System.ComponentModel.ListSortDirection.Ascending;
			e.Column.SortDirection = direction;

			System.Windows.Data.ListCollectionView view = (System.Windows.Data.ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(answersGrid.ItemsSource);
			view.CustomSort = e.Column.SortMemberPath == "Votes" ? (IComparer)new VotesComparer(direction) : new ResponseComparer(direction);
		}
	}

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
				return answer2.IsOtherAnswer ? 0 : 1;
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
				return answer2.IsOtherAnswer ? 0 : 1;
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
