/*
 * Shows the answers of a quiz session one question at a time and lets the instructor grade them:
 * mark correct answers, set scores and feedback, and let students see their graded results. It
 * serves a live session (shown and hidden by the session window through ResultsOpen) and a past
 * session opened from the history page.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Reef
{
    /// <summary>
    /// Interaction logic for QuizzingResultsWindow.xaml
    /// </summary>
    public partial class QuizzingResultsWindow : Window
    {
        private QuizzingSessionViewModel MyContext { get { return DataContext as QuizzingSessionViewModel; } }

        public QuizzingResultsWindow(QuizzingSessionViewModel model)
        {
            InitializeComponent();

            DataContext = model;

            // Students may see the instructor's screen while a live quiz runs
            if (!model.IsSavedSession)
            {
                model.ScreenShareWarningIsShowing = !UserAccountData.Instance.Settings.ResultsWarningMessageHidden;
            }
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            QuizzingSessionViewModel oldModel = e.OldValue as QuizzingSessionViewModel;
            QuizzingSessionViewModel newModel = e.NewValue as QuizzingSessionViewModel;

            if (oldModel != null)
            {
                oldModel.ReconnectingWindowVisibleEvent -= MyContext_ReconnectingWindowVisibleEvent;
                oldModel.SavedSessionErrorEvent -= MyContext_SavedSessionErrorEvent;
                oldModel.ShowClickerWarningDialogEvent -= MyContext_ShowClickerWarningDialogEvent;
                oldModel.OpenQuizSettingsAction -= MyContext_OpenQuizSettingsAction;
            }
            if (newModel != null)
            {
                newModel.ReconnectingWindowVisibleEvent += MyContext_ReconnectingWindowVisibleEvent;
                newModel.SavedSessionErrorEvent += MyContext_SavedSessionErrorEvent;
                newModel.ShowClickerWarningDialogEvent += MyContext_ShowClickerWarningDialogEvent;
                // A live session's settings are opened by its session window
                if (newModel.IsSavedSession)
                {
                    newModel.OpenQuizSettingsAction += MyContext_OpenQuizSettingsAction;
                }
            }
        }

        private void MyContext_ReconnectingWindowVisibleEvent(bool visible)
        {
            if (visible)
            {
                Hide();
            }
            else if (MyContext.ResultsOpen)
            {
                Show();
            }
        }

        private void MyContext_SavedSessionErrorEvent(Exception err)
        {
            MessageBox.Show(this, err.Message, "Session Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void MyContext_ShowClickerWarningDialogEvent()
        {
            MessageBoxResult result = MessageBox.Show(this,
                "Students using clickers are limited to 99 questions. Would you like to add another question anyway?",
                "Quiz length not supported for students with clickers",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No);
            if (result == MessageBoxResult.Yes)
            {
                MyContext.AddQuestion();
            }
        }

        private void MyContext_OpenQuizSettingsAction()
        {
            QuizSettingsWindow settingsWindow = new QuizSettingsWindow(MyContext);
            settingsWindow.Owner = this;
            settingsWindow.QuizSettingsUpdated += MyContext.SetupFromFullSessionState;
            settingsWindow.ShowDialog();
            settingsWindow.QuizSettingsUpdated -= MyContext.SetupFromFullSessionState;
        }

        private void Correct_Click(object sender, RoutedEventArgs e)
        {
            MyContext.ToggleCorrectAnswerForSelectedQuestion((string)((FrameworkElement)sender).Tag);
        }

        private void Score_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox box = (TextBox)sender;
            var answer = (QuizzingQuestionAnswerGraphAdapter.Answer)box.DataContext;
            float score;
            if (float.TryParse(box.Text, out score) && score != answer.Score)
            {
                MyContext.SetScoreForSelectedQuestion(answer.Key, score);
            }
        }

        private void Feedback_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (MyContext != null)
            {
                MyContext.FeedbackCurrentCharacterCount = feedbackTextBox.Text.Length;
            }
        }

        private void Feedback_LostFocus(object sender, RoutedEventArgs e)
        {
            if (MyContext != null && MyContext.SelectedQuestion != null && feedbackTextBox.Text != MyContext.SelectedQuestionFeedbackText)
            {
                MyContext.SetInstructorFeedback(feedbackTextBox.Text);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (MyContext == null)
                return;

            // A live session only hides its results window until the whole session closes
            if (MyContext.IsInitialized && MyContext.IgnoreCloseEvents)
            {
                e.Cancel = true;
                MyContext.ResultsOpen = false;
            }
            else
            {
                DataContext = null;
            }
        }
    }
}
