/*
 * Code-behind for the session history page, which wires the grid's buttons, links and double
 * clicks to HistoryModelV2 and passes the model's events outward. The XAML creates the model as
 * the page's data context, so the constructor can only give it the parent after
 * InitializeComponent. The DataContextChanged handler subscribes to the new model's events and
 * unsubscribes and disposes a replaced one. Results windows are raised through this page's own
 * events on its Dispatcher, and model errors are shown with ErrorMessage.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Reef.Utilities;
using System.Windows.Threading;
using System.Windows.Media.Effects;

namespace Reef
{
    /// <summary>
    /// Interaction logic for HistoryPageV2.xaml
    /// </summary>
    public partial class HistoryPageV2 : DashboardPageBaseAbstract
    {
        //Used to create the Results Window on postback click.
        public event Action<PollingSessionViewModel> CreatePollingResults;
        public event Action<QuizzingSessionViewModel> CreateQuizzingResults;

        /// <summary>
        /// The cast expects the data context to be a HistoryModelV2 or null, which is how the XAML
        /// sets it.
        /// </summary>
        private HistoryModelV2 MyContext
        {
            get
            {
                return (HistoryModelV2)this.DataContext;
            }
        }

        public HistoryPageV2(DashboardViewModel parent)
        {
            InitializeComponent();

            // Must follow InitializeComponent, because that call is where the XAML creates the
            // model; before it, MyContext is null.
            MyContext.ParentModel = parent;
        }

        //Hook into Model events
        private void HistoryPageDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Both casts expect HistoryModelV2. A null old value is expected on the first
            // assignment, and a null new value on Cleanup. Because the old model is disposed here,
            // a model is not reused once it leaves the page.
            HistoryModelV2 oldModel = (HistoryModelV2)e.OldValue;
            HistoryModelV2 newModel = (HistoryModelV2)e.NewValue;
            
            if (oldModel != null)
            {
                oldModel.CreatePollingResultsWindow -= MyContext_CreatePollingResultsWindow;
                oldModel.CreateQuizzingResultsWindow -= MyContext_CreateQuizzingResultsWindow;
                oldModel.ErrorEvent -= MyContext_Error;
                oldModel.Dispose();
            }

            if (newModel != null)
            {
                newModel.CreatePollingResultsWindow += new Action<PollingSessionViewModel>(MyContext_CreatePollingResultsWindow);
                newModel.CreateQuizzingResultsWindow += new Action<QuizzingSessionViewModel>(MyContext_CreateQuizzingResultsWindow);
                newModel.ErrorEvent += new Action<Exception>(MyContext_Error);
            }
        }

        //Create a polling results window
        private void MyContext_CreatePollingResultsWindow(PollingSessionViewModel viewModel)
        {
            // Re-raises the model's event on the page's Dispatcher so that subscribers create the
            // window there.
            this.Dispatcher.Invoke(CreatePollingResults, viewModel);
        }

        private void MyContext_CreateQuizzingResultsWindow(QuizzingSessionViewModel viewModel)
        {
            this.Dispatcher.Invoke(CreateQuizzingResults, viewModel);
        }

        /// <summary>
        /// The base call re-announces CourseId from the parent, and then the list is fetched again
        /// for that course.
        /// </summary>
        public override void Refresh()
        {
            base.Refresh();
            MyContext.LoadSessions();
        }

        //No selecting rows in the data grid
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deferred at Send priority so that the clear runs right after the current selection
            // change finishes, which keeps rows from staying selected.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)delegate
                {
                    ((DataGrid)sender).UnselectAll();
                });
        }

        //Error handler
        private void MyContext_Error(Exception exception)
        {
            ErrorMessage.Show(exception);
        }

        //Handle opening a session on double click
        private void OnRowDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is System.Windows.Controls.DataGridRow)
            {
                System.Windows.Controls.DataGridRow dataGridRow = (System.Windows.Controls.DataGridRow)sender;
                SessionHistoryTableAdapter tableAdapter = (SessionHistoryTableAdapter)dataGridRow.Item;

                // Skips sessions the adapter reports as still open, that is without an end date,
                // so only ended sessions are loaded for viewing.
                if (tableAdapter.Session != null && !tableAdapter.IsSessionOpen)
                {
                    MyContext.OpenSession(tableAdapter.Session);
                }
            }
        }

        public void ReloadSessions()
        {
            MyContext.LoadSessions();
        }

        public void UpdatePastSession(PastSessionDelta pastSessionDelta)
        {
            MyContext.UpdatePastSession(pastSessionDelta);
        }

        private void OnHyperlinkClick(object sender, System.Windows.Navigation.RequestNavigateEventArgs request)
        {
            // Marks the navigation handled, so the about:blank link only serves as a click target
            // and never navigates. The TextBlock's Tag carries the row adapter.
            request.Handled = true;
            SessionHistoryTableAdapter tableAdapter = (SessionHistoryTableAdapter)((TextBlock)sender).Tag;

            if (tableAdapter.Session != null && !tableAdapter.IsSessionOpen)
            {
                MyContext.OpenSession(tableAdapter.Session);
            }
        }

        //Hook into the Trashcan Button for each row
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button button = (Button)sender;
                if (button.Tag != null)
                {
                    StringBuilder text = new StringBuilder();
                    text.Append("Are you sure you want to delete this session?\n\n");
                    text.Append("The session will be permanently removed from your\n");
                    text.Append("course, and you and your students will no longer\n");
                    text.Append("be able to access this data.");

                    // Defaults to Cancel, so pressing Enter does not delete; the server call only
                    // runs on OK.
                    MessageBoxResult result = MessageBox.Show(text.ToString(), "Delete Session", MessageBoxButton.OKCancel, MessageBoxImage.Warning, MessageBoxResult.Cancel); 

                    if (result == MessageBoxResult.OK)
                    {
                        SessionHistoryTableAdapter tableAdapter = (SessionHistoryTableAdapter)button.Tag;
                        MyContext.DeleteSession(tableAdapter.Session.Identifier);
                    }
                }
            }
        }

        //Hook into the End Session Button for each row
        private void EndSessionButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button button = (Button)sender;
                if (button.Tag != null)
                {
                    StringBuilder text = new StringBuilder();
                    text.Append("End this session?\n\n");
                    text.Append("Once you end this session, students can no longer\n");
                    text.Append("join.");

                    // Defaults to No; the end request is only sent on Yes.
                    MessageBoxResult result = MessageBox.Show(text.ToString(), "End Session", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No); 

                    if (result == MessageBoxResult.Yes)
                    {
                        SessionHistoryTableAdapter tableAdapter = (SessionHistoryTableAdapter)button.Tag;
                        MyContext.EndSession(tableAdapter.Session.Identifier);
                    }
                }
            }
        }

        //Hook into the Export Button
        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            // This button is only enabled while ExportsEnabled is true, which keeps the session
            // list non-empty when the model reads it.
            MyContext.OpenExportSaveDialog();
        }

    }
}
