/*
 * Code-behind for the roster page: the XAML creates the RosterModel as DataContext, and the parent
 * constructor points it at the dashboard's selected course. When the DataContext changes, the
 * ErrorEvent subscription moves to the new model and the old one is disposed. Refresh reloads the
 * roster, and the warning button collects the conflicted participants and the current owner into a
 * RosterConflictViewModel raised through SolveConflict.
 */
#region using

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Reef.Utilities;

#endregion using

namespace Reef
{
    public partial class RosterPage : DashboardPageBaseAbstract
    {
        #region Properties

        /// <summary>
        /// Reads DataContext as the RosterModel created in the XAML.
        /// </summary>
        private RosterModel MyContext { get { return (RosterModel)DataContext; } }

        #endregion Properties

        #region Events

        /// <summary>
        /// Raised with the dialog's view model when a row's warning button is clicked.
        /// </summary>
        public event Action<RosterConflictViewModel> SolveConflict;

        #endregion Events

        #region Constructors

        public RosterPage()
        {
            InitializeComponent();
        }

        public RosterPage(DashboardViewModel parent)
        {
            InitializeComponent();

            MyContext.ParentModel = parent;
            MyContext.CourseId = parent.SelectedCourseId.Value;
        }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Disposing the old model detaches its collection handlers, and unhooking ErrorEvent stops
        /// a replaced model from reporting to this page.
        /// </summary>
        private void RosterPageDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            RosterModel oldModel = (RosterModel)e.OldValue;
            RosterModel newModel = (RosterModel)e.NewValue;

            if (oldModel != null)
            {
                oldModel.ErrorEvent -= MyContext_Error;
                oldModel.Dispose();
            }

            if (newModel != null)
            {
                newModel.ErrorEvent += MyContext_Error;
            }
        }

        public override void Refresh()
        {
            base.Refresh();

            MyContext.LoadRoster();
        }

        private void MyContext_Error(Exception error)
        {
            ErrorMessage.Show(error);
        }


        /// <summary>
        /// BeginInvoke queues the unselect so it runs after the grid finishes handling the current
        /// selection change.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Workaround: When an item selected, it will stay selected when clicking CheckBox
            // We want the behavior that the item gets unselected after the change is done
            Dispatcher.BeginInvoke(DispatcherPriority.Send, (Action)(() =>
            {
                ((DataGrid)sender).UnselectAll();
            }));
        }
        /// <summary>
        /// The Tag holds the row's adapter, and the XAML shows the button only when its Conflict is
        /// set. The dialog gets the conflicted participants followed by the current owner, and
        /// Dispatcher.Invoke raises SolveConflict synchronously on the page's thread.
        /// </summary>
        private void Warning_Icon_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                Button warningButton = (Button)sender;
                var adapter = (RosterParticipantTableAdapter)warningButton.Tag;
                var participants = MyContext.FindConflictedParticipants(adapter.Conflict);
                var currentOwner = MyContext.FindCurrentOwner(adapter.Conflict);
                participants.Add(currentOwner);
                var conflictViewModel = new RosterConflictViewModel(participants, currentOwner, adapter.Conflict);

                Dispatcher.Invoke(SolveConflict, conflictViewModel);
            }
        }

        #endregion Event Handlers
    }
}
