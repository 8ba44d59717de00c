/*
 * Shows quizzing participants for a QuizzingSessionViewModel and follows its events. Setting
 * DataContext in the constructor runs Window_DataContextChanged, which subscribes to the progress
 * and reconnecting events; clearing DataContext on a real close unsubscribes them. Progress
 * updates resize two star-sized grid columns into a bar. Reconnecting updates hide the window or
 * show it again.
 */
using System;
using System.ComponentModel;
using System.Linq;

// User interface specific
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Reef.Utilities;

namespace Reef
{
    /// <summary>
    /// Interaction logic for QuizzingParticipantWindowV2.xaml
    /// </summary>
    public partial class QuizzingParticipantWindowV2 : Window
    {
        protected QuizzingSessionViewModel MyContext { get { return DataContext as QuizzingSessionViewModel; } }

        public QuizzingParticipantWindowV2(QuizzingSessionViewModel model)
        {
            InitializeComponent();

            DataContext = model;

            // Runs after DataContext is assigned, so the handlers are already attached.
            MyContext.UpdateParticipantV2Table();
        }

        private void QuizzingParticipantWindow_Closing(object sender, CancelEventArgs e)
        {
            if (MyContext == null)
                return;

            // Only cancel close if we are supposed to ignore close events and we are not closing the entire quizzing session
            if (MyContext.IsInitialized && MyContext.IgnoreCloseEvents)
            {
                // Closing is turned into hiding by flag: ParticipantsOpen is set to false and the
                // window stays alive.
                e.Cancel = true;
                MyContext.ParticipantsOpen = false;
            }
            else
            {
                // Clearing DataContext makes Window_DataContextChanged detach this window from the
                // view model's events.
                DataContext = null;
            }
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            QuizzingSessionViewModel oldContext = e.OldValue as QuizzingSessionViewModel;
            QuizzingSessionViewModel newContext = e.NewValue as QuizzingSessionViewModel;
            if (oldContext != null)
            {
                oldContext.ReconnectingWindowVisibleEvent -= MyContext_ReconnectingWindowVisibleEvent;
                oldContext.ParticipantsProgressPercentUpdatedEvent -= MyContext_ParticipantsProgressPercentUpdatedEvent;
            }

            if (newContext != null)
            {
                newContext.ReconnectingWindowVisibleEvent += MyContext_ReconnectingWindowVisibleEvent;
                newContext.ParticipantsProgressPercentUpdatedEvent += MyContext_ParticipantsProgressPercentUpdatedEvent;
            }
        }

        private void MyContext_ParticipantsProgressPercentUpdatedEvent(int effectiveAnswers, int effectiveTotalAnswers)
        {
            // For 3 of 8 answers the fraction is 0.375, and 37.5 rounds to even, giving 38. The
            // result is then clamped to 0–100.
            float percentAnswered = (float)effectiveAnswers / effectiveTotalAnswers;
            int percent = (int)Math.Round(100.0f * percentAnswered);
            percent = Math.Max(percent, 0);
            percent = Math.Min(percent, 100);

            // Star widths of 38 and 62 split the bar in that ratio.
            progressColumn.Width = new GridLength(percent, GridUnitType.Star);
            progressColumnCompliment.Width = new GridLength(100 - percent, GridUnitType.Star);

            // Green only when every answer is in and the total is above zero; blue otherwise.
            if (effectiveAnswers >= effectiveTotalAnswers && effectiveTotalAnswers > 0)
            {
                progressRect.Fill = new SolidColorBrush(Color.FromRgb(105, 170, 18));
            }
            else
            {
                progressRect.Fill = new SolidColorBrush(Color.FromRgb(46, 139, 202));
            }
        }

        private void MyContext_ReconnectingWindowVisibleEvent(bool visible)
        {
            // Only show participant window if the reconnecting window is hidden and we are supposed to show the participant window
            if (visible)
            {
                Hide();
            }
            else if (MyContext.ParticipantsOpen)
            {
                Show();
            }
        }
    }
}
