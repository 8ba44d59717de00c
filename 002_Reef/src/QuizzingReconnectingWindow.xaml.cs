using System.ComponentModel;

// User interface specific
using System.Windows;
using System.Windows.Controls;

namespace Reef
{
    /// <summary>
    /// Interaction logic for QuizzingReconnectingWindow.xaml
    /// </summary>
    public partial class QuizzingReconnectingWindow : Window
    {
        private QuizzingSessionViewModel MyContext { get { return DataContext as QuizzingSessionViewModel; } }

        public QuizzingReconnectingWindow(QuizzingSessionViewModel model)
        {
            InitializeComponent();

            DataContext = model;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (MyContext == null)
                return;

            if (MyContext.IsReconnecting)
            {
                MyContext.CancelReconnect();
            }
            else if (MyContext.IsInitialized && MyContext.IgnoreCloseEvents)
            {
                // Only cancel close if we are supposed to ignore close events and we are not closing the entire quizzing session
                e.Cancel = true;
                MyContext.ReconnectingWindowOpen = false;
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            MyContext.CancelReconnect();
        }
    }
}
