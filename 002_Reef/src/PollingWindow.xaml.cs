/*
 * The polling toolbar: question type, start/stop with the timer and the response count. It shows
 * while the view model's PollingWindowOpen is set, and closes for good when the session ends.
 */
using System.ComponentModel;
using System.Windows;

namespace Reef
{
    public partial class PollingWindow : Window
    {
        private PollingSessionViewModel model;

        public PollingWindow(PollingSessionViewModel model)
        {
            InitializeComponent();

            this.model = model;
            DataContext = model;
            model.PropertyChanged += MyContext_PropertyChanged;
        }

        public void TogglePolling()
        {
            model.TogglePolling(null);
        }

        private void MyContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PollingWindowOpen")
            {
                if (model.PollingWindowOpen)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
            else if (model.IsSessionEnded)
            {
                Close();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!model.IsSessionEnded)
            {
                e.Cancel = true;
                model.PollingWindowOpen = false;
                return;
            }

            model.PropertyChanged -= MyContext_PropertyChanged;
        }
    }
}
