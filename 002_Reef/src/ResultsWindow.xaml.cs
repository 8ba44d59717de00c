/*
 * The results and grading window of a poll, live or past. It registers with its host window
 * (the session window or the dashboard) and unregisters when it closes, handing over what changed.
 * The remote's arrows move a highlight over the selected question's answers.
 */
using Reef.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Reef
{
    public partial class ResultsWindow : Window
    {
        private IResultsHostWindow host;
        private Guid resultsModelId;
        private Ontoppifier ontoppifier;

        public event Action LastQuestionDeleted;

        private ResultsWindowViewModel MyContext { get { return DataContext as ResultsWindowViewModel; } }

        public ResultsWindow(IResultsHostWindow host, ResultsWindowViewModel model, Guid resultsModelId, Ontoppifier ontoppifier)
        {
            InitializeComponent();

            this.host = host;
            this.resultsModelId = resultsModelId;
            this.ontoppifier = ontoppifier;
            Owner = host as Window;
            DataContext = model;

            host.RegisterResultWindow(this);
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ResultsWindowViewModel oldContext = e.OldValue as ResultsWindowViewModel;
            ResultsWindowViewModel newContext = e.NewValue as ResultsWindowViewModel;

            if (oldContext != null)
            {
                oldContext.ResultsErrorEvent -= MyContext_ResultsError;
                oldContext.PropertyChanged -= MyContext_PropertyChanged;
                oldContext.ParentModel.LastQuestionDeletedEvent -= ParentModel_LastQuestionDeleted;
            }

            if (newContext != null)
            {
                newContext.ResultsErrorEvent += MyContext_ResultsError;
                newContext.PropertyChanged += MyContext_PropertyChanged;
                newContext.ParentModel.LastQuestionDeletedEvent += ParentModel_LastQuestionDeleted;
            }
        }

        private void MyContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedQuestionIndex")
            {
                SetHighlight(-1);
            }
        }

        private void ParentModel_LastQuestionDeleted()
        {
            if (LastQuestionDeleted != null)
            {
                LastQuestionDeleted();
            }
        }

        private void MyContext_ResultsError(Exception error)
        {
            MessageBox.Show(this, error.Message, "Results", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void OnReconnectingChanged(bool open, bool reconnecting)
        {
            if (!open)
            {
                TimingUtils.NextTick(() => Close());
            }
            else if (reconnecting)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        #region Highlight
        public void HighLightCycleLeft()
        {
            int count = HighlightCount();
            if (count > 0)
            {
                SetHighlight(MyContext.SelectedQuestionHighlightedAnswerIndex <= 0 ? count - 1 : MyContext.SelectedQuestionHighlightedAnswerIndex - 1);
            }
        }

        public void HighLightCycleRight()
        {
            int count = HighlightCount();
            if (count > 0)
            {
                SetHighlight(MyContext.SelectedQuestionHighlightedAnswerIndex + 1 >= count ? 0 : MyContext.SelectedQuestionHighlightedAnswerIndex + 1);
            }
        }

        /// <summary>
        /// Multiple choice highlights its answers in letter order; short answer and numeric
        /// highlight the rows by votes, with the other answer last.
        /// </summary>
        private int HighlightCount()
        {
            int count = MyContext.SelectedQuestionAnswerAdapter.QuestionAnswers.Count;
            return (MyContext.SelectedQuestionIsShortAnswer || MyContext.SelectedQuestionIsNumeric) ? count + 1 : count;
        }

        private void SetHighlight(int index)
        {
            PollingBucketedAnswerDataGridAdapter item = null;
            if (index >= 0)
            {
                List<PollingBucketedAnswerDataGridAdapter> rows = new List<PollingBucketedAnswerDataGridAdapter>(MyContext.SelectedQuestionAnswerAdapter.SelectedQuestionBucketedAnswerTableAdapterList);
                if (MyContext.SelectedQuestionIsMultipleChoice)
                {
                    List<string> answers = new List<string>(MyContext.SelectedQuestionAnswerAdapter.QuestionAnswers.Keys);
                    answers.Sort();
                    item = rows.FirstOrDefault(x => !x.IsOtherAnswer && x.Answer == answers[index]);
                }
                else
                {
                    IComparer comparer = new VotesComparer(ListSortDirection.Ascending);
                    rows.Sort((x, y) => comparer.Compare(x, y));
                    item = index < rows.Count ? rows[index] : null;
                }
            }

            MyContext.SelectedQuestionHighlightedAnswerIndex = index;
            MyContext.SelectedQuestionHighlightedAnswerItem = item;
        }
        #endregion

        private void DeleteQuestion_Click(object sender, RoutedEventArgs e)
        {
            MyContext.ParentModel.DeleteWindowOpen = true;
            MessageBoxResult result = MessageBox.Show(this, "Are you sure you want to delete " + MyContext.QuestionHeaderString + "? Its responses and grades will be lost.", "Delete Question", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel);
            MyContext.ParentModel.DeleteWindowOpen = false;

            if (result == MessageBoxResult.OK)
            {
                MyContext.DeleteSelectedQuestion(null);
            }
        }

        private void ResultsViewable_Click(object sender, RoutedEventArgs e)
        {
            MyContext.ParentModel.ToggleSessionResultsViewable(MyContext_ResultsError);
        }

        private void ScreenshotsViewable_Click(object sender, RoutedEventArgs e)
        {
            MyContext.ParentModel.ToggleSessionQuestionScreenshotsViewable(MyContext_ResultsError);
        }

        private void SessionSettings_Click(object sender, RoutedEventArgs e)
        {
            PollingSessionViewModel session = MyContext.ParentModel;
            PollingSessionSettingsWindow settingsWindow = new PollingSessionSettingsWindow(session.Session.Identifier, session.AnyQuestionIsGraded, session.ScoreSettingsData);
            settingsWindow.Owner = this;
            settingsWindow.UpdateScoreSettingsEvent += (updateExistingScores, scoreSettings) => session.SaveSettings(MyContext_ResultsError, updateExistingScores, scoreSettings);
            ShowDialogNotOnTop(settingsWindow);
        }

        private void GradeTarget_Click(object sender, RoutedEventArgs e)
        {
            PollingGradeTargetQuestionWindow gradeWindow = new PollingGradeTargetQuestionWindow(MyContext);
            gradeWindow.Owner = this;
            ShowDialogNotOnTop(gradeWindow);
        }

        private void ShowDialogNotOnTop(Window dialog)
        {
            if (ontoppifier != null)
            {
                ontoppifier.DisableOnTop = true;
            }

            dialog.ShowDialog();

            if (ontoppifier != null)
            {
                ontoppifier.DisableOnTop = false;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            PollingSessionViewModel session = MyContext.ParentModel;
            host.UnregisterResultWindow(this, new PastSessionDelta(session));
            session.UnRegisterResultsModel(resultsModelId);
            DataContext = null;
        }
    }
}
