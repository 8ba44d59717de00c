/*
 * Shown in place of the session window while the session's socket reconnects; ending the session
 * from here leaves it, and the window closes for good when the session ends.
 */
using System.ComponentModel;
using System.Windows;

namespace Reef
{
    public partial class PollingReconnectingWindow : Window
    {
        private PollingSessionViewModel model;

        public PollingReconnectingWindow(PollingSessionViewModel model)
        {
            InitializeComponent();

            this.model = model;
            DataContext = model;
            model.PropertyChanged += MyContext_PropertyChanged;
        }

        private void MyContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (model.IsSessionEnded)
            {
                Close();
            }
        }

        private void EndSessionButton_Click(object sender, RoutedEventArgs e)
        {
            model.LeaveSession();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            model.PropertyChanged -= MyContext_PropertyChanged;
            if (!model.IsSessionEnded)
            {
                model.LeaveSession();
            }
        }
    }
}
