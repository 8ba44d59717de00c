/*
 * Window that shows a clicker conflict from its data context and closes when the user clicks OK.
 */
using System.Windows;
using System.Windows.Controls;

namespace Reef
{
    /// <summary>
    /// Interaction logic for RosterConflictWindow.xaml
    /// </summary>
    public partial class RosterConflictWindow : Window
    {
        public RosterConflictWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns null when the data context is not a RosterConflictViewModel.
        /// </summary>
        public RosterConflictViewModel MyContext
        {
            get
            {
                return this.DataContext as RosterConflictViewModel;
            }
        }

        private void Ok_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
