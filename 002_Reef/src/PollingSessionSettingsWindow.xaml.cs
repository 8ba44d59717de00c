/*
 * Hosts the scoring settings dialog around a PollingSessionSettingsViewModel that its XAML
 * supplies as DataContext. The constructor fills the view model, with the settings passed through
 * Clone. When the view model raises its save event, the window asks how widely to apply the
 * values, raises UpdateScoreSettingsEvent, and closes. The text-box handlers limit typing to
 * number-like characters and refill empty boxes with 0.
 */
using Reef.Properties;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Reef
{
    /// <summary>
    /// Interaction logic for PollingSessionSettingsWindow.xaml
    /// </summary>
    public partial class PollingSessionSettingsWindow : Window
    {
        private PollingSessionSettingsViewModel MyContext { get { return DataContext as PollingSessionSettingsViewModel; } }

        public event Action<bool, ScoreSettingsDataV1> UpdateScoreSettingsEvent;

        public PollingSessionSettingsWindow(Guid sessionId, bool atLeastOneGraded, ScoreSettingsDataV1 scoreSettingsData)
        {
            InitializeComponent();

            // Relies on InitializeComponent having set DataContext to a
            // PollingSessionSettingsViewModel; otherwise MyContext is null here.
            MyContext.SessionId = sessionId;
            MyContext.AtLeastOneQuestionGraded = atLeastOneGraded;
            MyContext.ScoreSettingsData = scoreSettingsData.Clone();
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PollingSessionSettingsViewModel oldContext = e.OldValue as PollingSessionSettingsViewModel;
            PollingSessionSettingsViewModel newContext = e.NewValue as PollingSessionSettingsViewModel;
            if (oldContext != null)
            {
                // Unhooking before Dispose stops a replaced view model from still calling back
                // into this window.
                oldContext.SaveSettingsEvent -= MyContext_SaveSettingsEvent;

                oldContext.Dispose();
            }

            if (newContext != null)
            {
                newContext.SaveSettingsEvent += MyContext_SaveSettingsEvent;
            }
        }

        private void MyContext_SaveSettingsEvent()
        {
            OnSaveSettings(true);
        }

        private void OnSaveSettings(bool requireAtLeastOneGraded)
        {
            bool save = true;
            // Cancel abandons the save and leaves the window open. Yes or No becomes the flag sent
            // with the settings, telling listeners whether manually adjusted questions also get
            // the new values.
            MessageBoxResult result = MessageBox.Show("Your new performance point values will be applied to all questions currently using the default values. Would you also like to apply them to questions that have already been manually adjusted?", "Session Settings", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes);
            if (result == MessageBoxResult.Cancel)
            {
                return;
            }

            save = (result == MessageBoxResult.Yes);

            // Send event to update score settings
            this.Dispatcher.Invoke(UpdateScoreSettingsEvent, save, MyContext.ScoreSettingsData);

            Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            // Any typed text containing a character other than a digit, '.' or '-' is rejected.
            if (regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }

            System.Windows.Controls.TextBox textBox = sender as System.Windows.Controls.TextBox;
            if (e.Text == "." && textBox.Text.Contains('.'))
            {
                // Don't allow multiple decimal points
                e.Handled = true;
            }
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // An emptied box is set back to "0", so the bound string parses when the dialog is
            // saved.
            if (string.IsNullOrWhiteSpace(textBox.Text))
            {
                textBox.Text = "0";
            }

            textBox.Select(0, 0);
        }
    }
}
