/*
 * Backs the course page view. It forwards clicker connect and disconnect gateway events to its
 * CourseInfoModel, which it reads from DataContext. It also re-raises model and UI actions as its
 * own events through the Dispatcher. When the DataContext changes, the handlers move from the old
 * model to the new one and the old model is disposed. Choosing a session item sets the model's
 * mode index and then starts the session.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Reef.Gateway;
using Reef.Utilities;

namespace Reef
{
    /// <summary>
    /// Interaction logic for CourseInfoPage.xaml
    /// </summary>
    public partial class CourseInfoPage : DashboardPageBaseAbstract
    {
        public CourseInfoPage(DashboardViewModel parent) : base()
        {
            InitializeComponent();
            // MyContext is read from DataContext, so this relies on InitializeComponent having
            // already put a CourseInfoModel there; otherwise the cast yields null or throws.
            MyContext.ParentModel = parent;

            //Refreshes icons to reflect if a clicker is connected
            if (App.GatewayClient.RefreshedConnectedState())
            {
                // A synthetic CONNECT event is built so the icon goes through the same
                // UpdateClickerIcon path as a live gateway notification; when no clicker is
                // connected nothing is sent.
                GatewayEventArgs args = new GatewayEventArgs(EventType.CONNECT);
                MyContext.UpdateClickerIcon(args);
            }
        }

        public override void onGatewayEvent(GatewayEventArgs eventArgs)
        {
            // Only CONNECT and DISCONNECT change the page; every other event type is ignored.
            switch (eventArgs.GetInfo())
            {
                case (EventType.CONNECT):
                case (EventType.DISCONNECT):
                    MyContext.UpdateClickerIcon(eventArgs);
                    break;
                default:
                    break;
            }
        }

        private CourseInfoModel MyContext
        {
            get
            {
                return (CourseInfoModel)DataContext;
            }
        }

        public event Action<object, RoutedEventArgs> UpdateCourse;
        public void UpdateCourseButton_Click(object sender, RoutedEventArgs e)
        {
            // BeginInvoke queues the UpdateCourse handlers on the UI thread and returns at once,
            // so subscribers run after this click handler has finished.
            Dispatcher.BeginInvoke(UpdateCourse, sender, e);
        }

        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Clicking the text acts like the update button, but subscribers receive null for both
            // sender and event args.
            UpdateCourseButton_Click(null, null);
        }

        private void CourseInfoPageDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both casts throw if the DataContext is set to anything other than a CourseInfoModel;
            // null values pass through and are skipped below.
            CourseInfoModel oldModel = (CourseInfoModel) e.OldValue;
            CourseInfoModel newModel = (CourseInfoModel) e.NewValue;
            
            //Remove event handlers
            if (null != oldModel)
            {
                oldModel.StartPollingSessionEvent -= StartPollingSessionEvent;
                oldModel.StartQuizzingSessionEvent -= StartQuizzingSessionEvent;
                // Unsubscribing before Dispose stops a discarded model from raising session events
                // into this page.
                oldModel.Dispose();
            }

            //Add event handlers
            if (null != newModel)
            {
                newModel.StartPollingSessionEvent += StartPollingSessionEvent;
                newModel.StartQuizzingSessionEvent += StartQuizzingSessionEvent;
            }
        }

        public event Action StartQuizzingSession;
        private void StartQuizzingSessionEvent()
        {
            // Invoke runs the page's StartQuizzingSession handlers synchronously on the UI thread,
            // so the model's calling thread waits until they return.
            Dispatcher.Invoke(StartQuizzingSession);
        }

        public event Action StartPollingSession;
        private void StartPollingSessionEvent()
        {
            // Same synchronous marshalling as the quizzing event, for polling.
            Dispatcher.Invoke(StartPollingSession);
        }

        private void Session_Item_Selected(object sender, MouseButtonEventArgs e)
        {
            if (sender is ComboBoxItem)
            {
                ComboBoxItem selector = (ComboBoxItem)sender;
                // The item's text is matched against the model's label strings; if neither
                // matches, the mode index keeps its previous value.
                if ((string)selector.Content == CourseInfoModel.StartPollingSessionText)
                {
                    MyContext.SelectedSessionModeIndex = CourseInfoModel.POLLING_SESSION_MODE;
                }
                else if ((string)selector.Content == CourseInfoModel.StartQuizzingSessionText)
                {
                    MyContext.SelectedSessionModeIndex = CourseInfoModel.QUIZZING_SESSION_MODE;
                }
                e.Handled = true;
                // The session starts in every case, using whichever mode index is current after
                // the match above.
                MyContext.StartSession(null);
            }
        }

        public void ResetSessionSelectionIndex()
        {
            // Polling is the default selection the page returns to.
            MyContext.SelectedSessionModeIndex = CourseInfoModel.POLLING_SESSION_MODE;
        }
    }
}
