/*
 * Shows a running quiz session and hides it while the view model reports that its reconnecting
 * window is visible. The view model comes in through the constructor as DataContext.
 * DataContextChanged then moves the reconnect subscription from the old model to the new one. On
 * closing, the window either cancels the close and sets QuizzingOpen false, or clears DataContext,
 * which removes that subscription.
 */
using Reef.Controls;
using System.Windows;
using System.Windows.Input;

namespace Reef
{
    public partial class QuizzingWindow : Window
    {
        /// <summary>
        /// The "as" cast gives null when DataContext is missing or of another type, which is why
        /// Window_Closing checks it first.
        /// </summary>
        protected QuizzingSessionViewModel MyContext { get { return this.DataContext as QuizzingSessionViewModel; } }

        public QuizzingWindow(QuizzingSessionViewModel model)
        {
            InitializeComponent();
            this.DataContext = model;
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            QuizzingSessionViewModel old = (QuizzingSessionViewModel)e.OldValue;
            QuizzingSessionViewModel newV = (QuizzingSessionViewModel)e.NewValue;

            if (old != null)
            {
                old.ReconnectingWindowVisibleEvent -= MyContext_ReconnectingWindowVisibleEvent;
            }

            if (newV != null)
            {
                newV.ReconnectingWindowVisibleEvent += MyContext_ReconnectingWindowVisibleEvent;
            }
        }

        /// <summary>
        /// The window always hides when told the reconnecting window is visible, but shows again
        /// only if QuizzingOpen is set.
        /// </summary>
        private void MyContext_ReconnectingWindowVisibleEvent(bool visible)
        {
            if (visible)
            {
                Hide();
            }
            else if (MyContext.QuizzingOpen)
            {
                Show();
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // moves the window when dragged
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (MyContext == null)
            {
                return;
            }
            // While the model is initialized and ignoring close events, the close is cancelled and
            // the model only learns that QuizzingOpen is false, so this window instance stays
            // alive.
            if (MyContext.IsInitialized && MyContext.IgnoreCloseEvents)
            {
                e.Cancel = true;
                MyContext.QuizzingOpen = false;
            }
            else
            {
                // Clearing DataContext raises DataContextChanged with the old model, which unhooks
                // the reconnect handler.
                this.DataContext = null;
            }
        }
    }
}
