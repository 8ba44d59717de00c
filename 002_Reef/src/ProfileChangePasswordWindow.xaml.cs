/*
 * Dialog for changing the password on a shared ProfileModel: it marks the model as showing the
 * password modal, closes on Cancel or when the model raises PasswordChangesComplete, and clears
 * its data context on closing so the model's event no longer points at this window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Reef
{
    /// <summary>
    /// Interaction logic for ProfileChangePasswordWindow.xaml
    /// </summary>
    public partial class ProfileChangePasswordWindow : Window
    {
        public ProfileModel MyContext
        {
            get
            {
                return (ProfileModel)this.DataContext;
            }
        }

        /// <summary>
        /// The data context must be set before MyContext is read, since MyContext only casts
        /// DataContext and is null until then.
        /// </summary>
        public ProfileChangePasswordWindow(ProfileModel model)
        {
            InitializeComponent();
            this.DataContext = model;
            MyContext.ClearSubmitError();
            MyContext.PasswordModalIsShowing = true;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProfileModel oldMyContext = (ProfileModel)e.OldValue;
            ProfileModel myContext = (ProfileModel)e.NewValue;
            if (oldMyContext != null)
            {
                oldMyContext.PasswordChangesComplete -= PasswordChangesComplete;
            }

            if (myContext != null)
            {
                myContext.PasswordChangesComplete += PasswordChangesComplete;
            }
        }

        private void PasswordChangesComplete()
        {
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.DataContext = null;
        }
    }
}
