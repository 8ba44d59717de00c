/*
 * Code-behind for the settings dialog. It loads session data into its QuizSettingsViewModel, turns
 * the view model's events into dialogs, and filters typed and pasted input for the two numeric
 * fields. Validation and saving live in the view model; the window answers its warning events by
 * asking the user and, on consent, calling UpdateQuizSettings itself. On success it forwards the
 * new session state through QuizSettingsUpdated and closes, and on closing it clears DataContext
 * so the view model is unhooked and disposed.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Reef.Utilities;


namespace Reef
{
    public partial class QuizSettingsWindow : Window
    {
        public event Action<FullSessionState> QuizSettingsUpdated;

        private QuizSettingsViewModel MyContext
        {
            // A hard cast, so a DataContext of any other type throws here; the constructor reads
            // it right after InitializeComponent.
            get { return (QuizSettingsViewModel)DataContext; }
        }
        
        public QuizSettingsWindow(QuizzingSessionViewModel quizzingSessionModel)
        {
            InitializeComponent();
            
            // Course is set before Quiz, so the quiz assigned next replaces the course-default
            // points text and does not get the course id from the Course setter.
            MyContext.Course = quizzingSessionModel.CourseForSession;
            MyContext.Quiz = quizzingSessionModel.Session.Quiz.Copy();
            MyContext.SessionId = quizzingSessionModel.Session.Identifier;
            // A running quiz and a completed quiz both count as started, which locks the count and
            // the default type.
            MyContext.QuizStarted = quizzingSessionModel.QuizzingActive || quizzingSessionModel.QuizzingComplete;
            MyContext.IsSavedSession = quizzingSessionModel.IsSavedSession;
            
            MyContext.CurrentQuestionCount = quizzingSessionModel.SortedQuestions.Count;
            MyContext.AnyQuestionIsGraded = quizzingSessionModel.AnyQuestionIsGraded;
            MyContext.AnyQuestionHasFeedback = quizzingSessionModel.AnyQuestionHasFeedback;

            // These paste handlers are removed again in Window_Closing.
            DataObject.AddPastingHandler(numberOfQuestionsTextbox, OnPasteIntoNumberOfQuestions);
            DataObject.AddPastingHandler(pointsPerQuestionTextbox, OnPasteIntoPointsPerQuestion);
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches the window's handlers from the outgoing view model and disposes it, then
            // attaches to the incoming one; clearing DataContext in Window_Closing takes only the
            // first branch.
            if (e.OldValue != null)
            {
                QuizSettingsViewModel oldModel = (QuizSettingsViewModel)e.OldValue;
                oldModel.QuizSettingsUpdatedEvent -= QuizSettingsUpdatedEvent;
                oldModel.QuizSettingsUpdateFailedEvent -= QuizSettingsUpdateFailedEvent;
                oldModel.UpdateQuizWarningEvent -= UpdateQuizWarningEvent;
                oldModel.ShowClickerWarningDialogEvent -= ShowClickerWarningDialogEvent;
                oldModel.Dispose();
            }
            if (e.NewValue != null)
            {
                QuizSettingsViewModel newModel = (QuizSettingsViewModel)e.NewValue;
                newModel.QuizSettingsUpdatedEvent += QuizSettingsUpdatedEvent;
                newModel.QuizSettingsUpdateFailedEvent += QuizSettingsUpdateFailedEvent;
                newModel.UpdateQuizWarningEvent += UpdateQuizWarningEvent;
                newModel.ShowClickerWarningDialogEvent += ShowClickerWarningDialogEvent;
            }
        }

        private void UpdateQuizWarningEvent()
        {
            MessageBoxResult dialogResult = MessageBox.Show(
                "Decreasing the number of questions will erase any correct answers, feedback, and points for the deleted questions. Continue?",
                "Session Settings",
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question,
                MessageBoxResult.OK);
            // OK calls UpdateQuizSettings directly, so the clicker check that Save would run next
            // is not reached on this path.
            if(dialogResult == MessageBoxResult.OK)
                MyContext.UpdateQuizSettings();
        }

        private void QuizSettingsUpdateFailedEvent()
        {
            ErrorMessage.Show("Could not update quiz details.");
        }

        private void QuizSettingsUpdatedEvent(FullSessionState state)
        {
            if (QuizSettingsUpdated != null)
            {
                // Dispatcher.Invoke runs the subscribers on the window's thread, whichever thread
                // delivered the API callback.
                Dispatcher.Invoke(QuizSettingsUpdated, state);
            }
            Close();
        }

        private void ShowClickerWarningDialogEvent()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Students using clickers are limited to 99 questions. Your quiz will have ");
            sb.Append(MyContext.NumberOfQuestions);
            sb.Append(" questions. Would you like to proceed anyway?");

            MessageBoxResult dialogResult = MessageBox.Show(
                sb.ToString(),
                "Quiz length not supported for students with clickers",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning,
                MessageBoxResult.No);
            if (dialogResult == MessageBoxResult.Yes)
                MyContext.UpdateQuizSettings();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnPasteIntoNumberOfQuestions(object sender, DataObjectPastingEventArgs e)
        {
            // Non-text pastes are let through untouched. Text must parse as a whole int: "12"
            // passes, while "1.5" or "twelve" is cancelled.
            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
            if (!isText)
            {
                return;
            }

            string dataText = e.SourceDataObject.GetData(DataFormats.Text) as string;

            int intResult = 0;
            if (!int.TryParse(dataText, out intResult))
            {
                e.CancelCommand();
            }
        }

        private void NumberOfQuestions_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int intResult = 0;
            // Each typed piece must parse as an int, so digits pass while letters, '.' and a lone
            // '-' are blocked.
            if (!int.TryParse(e.Text, out intResult))
            {
                e.Handled = true;
            }
        }

        private void OnPasteIntoPointsPerQuestion(object sender, DataObjectPastingEventArgs e)
        {
            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
            if (!isText)
            {
                return;
            }
            
            string dataText = e.SourceDataObject.GetData(DataFormats.Text) as string;

            // Pasted text may hold only digits and dots. The text left after removing the
            // selection, plus the paste, may hold at most one dot; for example, with "1.5" and
            // nothing selected, a paste of ".2" is rejected.
            Regex r = new Regex("[^0-9.]+");
            if (r.IsMatch(dataText))
            {
                e.CancelCommand();
            }
            string kept = pointsPerQuestionTextbox.Text.Remove(pointsPerQuestionTextbox.SelectionStart, pointsPerQuestionTextbox.SelectionLength);
            if ((kept + dataText).Count(c => c == '.') > 1)
            {
                e.CancelCommand();
            }
        }
        
        private void DefaultScore_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex r = new Regex("[^0-9.]+");
            if (r.IsMatch(e.Text))
            {
                e.Handled = true;
            }
            // A second dot is blocked by checking the bound view-model string rather than the text
            // box.
            if (e.Text == "." && MyContext.PointsPerQuestionString.Contains('.'))
            {
                e.Handled = true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Clearing DataContext runs Window_DataContextChanged, which unhooks and disposes the
            // view model.
            this.DataContext = null;
            DataObject.RemovePastingHandler(numberOfQuestionsTextbox, OnPasteIntoNumberOfQuestions);
            DataObject.RemovePastingHandler(pointsPerQuestionTextbox, OnPasteIntoPointsPerQuestion);
        }
    }

}
