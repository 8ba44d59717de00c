/*
 * Profile editing window over a ProfileModel that it shares with the password dialog it opens. On
 * construction it resets pending profile and password changes. While the model is its data
 * context, it listens for the model's PropertyChanged and ProfileChangesComplete events, and it
 * closes when profile changes complete. The password dialog runs modally with this window as
 * owner; when the dialog closes, the model's modal flag is cleared and its password changes are
 * reset. Text typed in the institution auto-complete box goes to the model, and the suggestion
 * list the model publishes is fed back into the box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace Reef
{
    public partial class ProfileChangeWindow : Window
    {
        /// <summary>
        /// The setter moves the Closing subscription from the old dialog to the new one, so
        /// assigning null inside the Closing handler also detaches that handler.
        /// </summary>
        private ProfileChangePasswordWindow profileChangePasswordWindow;
        private ProfileChangePasswordWindow ProfileChangePasswordWindow
        {
            get
            {
                return profileChangePasswordWindow;
            }
            set
            {
                if (profileChangePasswordWindow != null)
                {
                    profileChangePasswordWindow.Closing -= ProfileChangePasswordWindow_Closing;
                }
                profileChangePasswordWindow = value;
                if (profileChangePasswordWindow != null)
                {
                    profileChangePasswordWindow.Owner = this;
                    profileChangePasswordWindow.Closing += ProfileChangePasswordWindow_Closing;

                }
            }
        }

        public ProfileModel MyContext
        {
            get
            {
                return (ProfileModel)this.DataContext;
            }
        }

        /// <summary>
        /// Runs whenever a dialog set through the property closes, whether by Cancel or after the
        /// password change completes, so pending password edits are discarded here in both cases.
        /// </summary>
        private void ProfileChangePasswordWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ProfileChangePasswordWindow = null;
            MyContext.PasswordModalIsShowing = false;
            MyContext.ResetPasswordChanges();
        }

        public ProfileChangeWindow(ProfileModel profileModel)
        {
            InitializeComponent();
            this.DataContext = profileModel;
            this.MyContext.ResetProfileChanges();
            this.MyContext.ResetPasswordChanges();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ProfileModel oldMyContext = (ProfileModel)e.OldValue;
            ProfileModel myContext = (ProfileModel)e.NewValue;
            if (oldMyContext != null)
            {
                oldMyContext.PropertyChanged -= PropertyChanged;
                oldMyContext.ProfileChangesComplete -= ProfileChangesComplete;
            }

            if (myContext != null)
            {
                myContext.PropertyChanged += PropertyChanged;
                myContext.ProfileChangesComplete += ProfileChangesComplete;
            }
        }

        private void ProfileChangesComplete()
        {
            this.Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.DataContext = null;
        }


        /// <summary>
        /// ShowDialog blocks until the dialog closes; the dialog gets this same model instance, so
        /// its edits and flags are visible here.
        /// </summary>
        private void ChangePassword_Click(object sender, RoutedEventArgs e)
        {
            ProfileChangePasswordWindow = new ProfileChangePasswordWindow(MyContext);
            ProfileChangePasswordWindow.ShowDialog();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender,
                                       System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }

        /// <summary>
        /// Marking the input handled rejects typed text that contains any non-hex character: "F" or
        /// "7" is accepted, "g" is not.
        /// </summary>
        private void HexValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9A-Fa-f]");
            e.Handled = regex.IsMatch(e.Text);
        }

        #region Institution AutoComplete

        private void autoCompleteNames_LostFocus(object obj, RoutedEventArgs e)
        {
            if (!(obj is AutoCompleteBox))
            {
                return;
            }

            AutoCompleteBox box = (AutoCompleteBox)obj;

            // Relies on the box's template having a TextBox as the first child of its first visual
            // child; setting SelectionStart to 0 moves the caret back to the start of the text
            // once focus leaves.
            TextBox childTextBox = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(box, 0), 0) as TextBox;
            childTextBox.SelectionStart = 0;
        }

        private void autoCompleteNames_TextChanged(object sender, RoutedEventArgs e)
        {
            AutoCompleteBox tb = sender as AutoCompleteBox;
            if (MyContext != null)
            {
                MyContext.InstitutionTextChanged(tb.Text);
            }
        }

        /// <summary>
        /// Only changes to AutoCompleteList matter here: the new list becomes the box's items, and
        /// PopulateComplete tells the box that its suggestions are ready to show.
        /// </summary>
        void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AutoCompleteList")
            {
                autoCompleteNames.ItemsSource = MyContext.AutoCompleteList;
                autoCompleteNames.PopulateComplete();
            }
        }

        #endregion
    }
}
