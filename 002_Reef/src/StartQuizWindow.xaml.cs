/*
 * Window for the new-quiz form. It creates its own StartQuizViewModel, relays the model's events
 * to its owner, and filters typing and pasting into the two numeric boxes. The owner calls
 * Initialize to fetch the suggested name, then listens for InitializationCompleteEvent and
 * QuizzingSessionCreated, both raised through the Dispatcher. Closing clears DataContext, which
 * unsubscribes and disposes the model, and removes the paste handlers.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Reef
{
    public partial class StartQuizWindow : Window
    {
        private StartQuizViewModel MyContext { get { return (StartQuizViewModel)this.DataContext; } }

        public event Action<QuizzingSession> QuizzingSessionCreated;
        public event Action InitializationCompleteEvent;

        public StartQuizWindow(ProfileV3 profile, CourseV7 course)
        {
            InitializeComponent();
            this.DataContext = new StartQuizViewModel(profile, course);

            // Pasting does not raise PreviewTextInput, so pasted text needs its own check.
            System.Windows.DataObject.AddPastingHandler(numberOfQuestionsTextbox, this.OnPasteIntoNumberOfQuestions);
            System.Windows.DataObject.AddPastingHandler(pointsPerQuestionTextbox, this.OnPasteIntoPointsPerQuestion);
        }
        public void Initialize()
        {
            MyContext.Initialize();
        }

        private void StartSessionClick(object sender, RoutedEventArgs e)
        {
            bool isConnected = App.GatewayClient.RefreshedConnectedState();
                
            // For example, 100 questions while connected brings up the prompt, while 99 starts
            // directly. Counts above 200 still prompt first and then fail validation in
            // StartSession.
            if (isConnected && MyContext.NumberOfQuestions > 99) 
            {
                StringBuilder msg = new StringBuilder();
                msg.Append("This quiz has ");
                msg.Append(MyContext.NumberOfQuestions);
                msg.Append(" questions. Students using clickers are limited to 99 questions. Would you like to start the session anyway?");
                 
                // No is the default button, so pressing Enter does not start the session.
                MessageBoxResult r = MessageBox.Show(msg.ToString(),
                                                     "Quiz length not supported for students with clickers",
                                                     MessageBoxButton.YesNo, MessageBoxImage.Warning,
                                                     MessageBoxResult.No);
                if (r == MessageBoxResult.Yes)
                {
                    MyContext.StartSession();
                }
            }
            else
            {
                MyContext.StartSession();
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue != null)
            {
                StartQuizViewModel old = (StartQuizViewModel)e.OldValue;
                // Handlers are unhooked before Dispose so a discarded model cannot call back into
                // this window.
                old.QuizzingSessionCreatedEvent -= QuizzingSessionCreatedEvent;
                old.ErrorEvent -= ErrorEvent;
                old.InitializationComplete -= InitializationComplete;
                old.Dispose();
            }
            if (e.NewValue != null)
            {
                StartQuizViewModel newV = (StartQuizViewModel)e.NewValue;
                newV.QuizzingSessionCreatedEvent += QuizzingSessionCreatedEvent;
                newV.ErrorEvent += ErrorEvent;
                newV.InitializationComplete += InitializationComplete;
            }
        }

        private void ErrorEvent(string error)
        {
            MessageBox.Show(error);
        }

        private void InitializationComplete()
        {
            if (InitializationCompleteEvent != null)
            {
                // Dispatcher.Invoke runs the owner's handler on the UI thread, whatever thread
                // raised the model's event.
                Dispatcher.Invoke(InitializationCompleteEvent, new object[0]);
            }
        }

        private void QuizzingSessionCreatedEvent(QuizzingSession quizzingSession)
        {
            if (QuizzingSessionCreated != null)
            {
                Dispatcher.Invoke(QuizzingSessionCreated, new object[] { quizzingSession });
            }
            // Invoke waits for the handler, so the owner has received the session before this
            // window closes.
            Close();
        }

        private void OnPasteIntoNumberOfQuestions(object sender, DataObjectPastingEventArgs e)
        {
            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
            if (!isText) return;

            string text = e.SourceDataObject.GetData(DataFormats.Text) as string;
            int result; 
            // The whole pasted text must parse as an int: "12" passes, while "3a" and "1.5" are
            // cancelled.
            if (!int.TryParse(text, out result))
            {
               e.CancelCommand();
            }
        }

        private void NumberOfQuestions_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The typed text must be parseable as an integer
            int result;
            // For example, a lone '-' or '.' does not parse and is dropped.
            if (!int.TryParse(e.Text, out result))
            {
                e.Handled = true;
            }
        }

        private void OnPasteIntoPointsPerQuestion(object sender, DataObjectPastingEventArgs e)
        {
            bool isText = e.SourceDataObject.GetDataPresent(DataFormats.Text, true);
            if (!isText) return;

            string text = e.SourceDataObject.GetData(DataFormats.Text) as string;
            Regex regex = new Regex("[^0-9.]+");
            // Any character other than a digit or '.' cancels the paste, e.g. "2,5" is cancelled
            // while "2.5" is allowed.
            if (regex.IsMatch(text))
            {
                e.CancelCommand();
            }

            // if the text would then hold more than one decimal point, cancel the paste
            string kept = pointsPerQuestionTextbox.Text.Remove(pointsPerQuestionTextbox.SelectionStart, pointsPerQuestionTextbox.SelectionLength);
            if ((kept + text).Count(c => c == '.') > 1)
            {
                e.CancelCommand();
            }
        }

        private void DefaultScore_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9.]+");
            // Same character rule as the paste handler. Setting Handled keeps the character out of
            // the box.
            if (regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }

            // if already contains a decimal point, ignore new decimal point
            if (e.Text == "." && MyContext.PointsPerQuestionString.Contains('.'))
            {
                e.Handled = true;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Clearing DataContext first unsubscribes and disposes the model through
            // Window_DataContextChanged.
            this.DataContext = null;
            System.Windows.DataObject.RemovePastingHandler(numberOfQuestionsTextbox, this.OnPasteIntoNumberOfQuestions);
            System.Windows.DataObject.RemovePastingHandler(pointsPerQuestionTextbox, this.OnPasteIntoPointsPerQuestion);
        }
    }
}
