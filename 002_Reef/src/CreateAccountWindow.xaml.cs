/*
 * Code-behind for an account-creation dialog that hands its logic to a CreateAccountViewModel
 * taken from DataContext. When the context changes, the window moves its AccountCreated and
 * PropertyChanged subscriptions from the old model to the new one and disposes the old one. Text
 * typed into the institution AutoCompleteBox goes to the model, and when the model announces a new
 * AutoCompleteList the box is refilled. When the model reports a created account, the credentials
 * are raised again through the window's own event and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Reef
{
    /// <summary>
    /// Interaction logic for CreateAccountWindow.xaml
    /// </summary>
    public partial class CreateAccountWindow : Window
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);
        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        private const int GWL_STYLE = -16; 
        const int WS_SYSMENU = 0x80000;

        #region DynamicHyperlinks
        /// <summary>
        /// Fixed pages that the dialog's hyperlinks open through OpenBrowser.
        /// </summary>
        public static string FindInstitutionUrl
        {
            get { return "http://www.polling-site.example/institution-request"; }
        }

        public static string TOSUrl
        {
            get { return "http://www.polling-site.example/terms-of-use/"; }
        }

        public static string PPUrl
        {
            get { return "http://www.polling-site.example/privacy-policy/"; }
        }

        public static string FIUrl
        {
            get { return "http://admin.polling-site.example/find-clicker-id"; }
        }
        #endregion

        public CreateAccountWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DataContext is cast on every read, so this is null while no context is set and throws
        /// InvalidCastException if another type is assigned.
        /// </summary>
        public CreateAccountViewModel MyContext
        {
            get
            {
                return (CreateAccountViewModel)DataContext;
            }
        }

        /// <summary>
        /// handler to unsubscribe/subscribe to viewmodel events
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Handlers are removed before Dispose so the discarded model can no longer call into
            // this window; the window treats a replaced view model as its own to release.
            if (e.OldValue != null)
            {
                CreateAccountViewModel oldContext = (CreateAccountViewModel)e.OldValue;
                oldContext.AccountCreated -= MyContext_AccountCreated;
                oldContext.PropertyChanged -= MyContext_PropertyChanged;
                oldContext.Dispose();
            }

            // A null new value, meaning the context was cleared, leaves the window with no
            // subscriptions.
            if (e.NewValue != null)
            {
                CreateAccountViewModel newContext = (CreateAccountViewModel)e.NewValue;
                newContext.AccountCreated += MyContext_AccountCreated;
                newContext.PropertyChanged += MyContext_PropertyChanged;
            }
        }

        /// <summary>
        /// explicit event for institution request display
        /// </summary>
        private void FindInstitutionHyperlink_Click(object sender, MouseButtonEventArgs e)
        {
            OpenBrowser(FindInstitutionUrl);
        }

        /// <summary>
        /// explicit event for tos display
        /// </summary>
        private void tosHyperlink_Click(object sender, RoutedEventArgs e)
        {
            OpenBrowser(TOSUrl);
        }
        
        /// <summary>
        /// explicit event for privacy policy display
        /// </summary>
        private void ppHyperlink_Click(object sender, RoutedEventArgs e)
        {
            OpenBrowser(PPUrl);
        }

        /// <summary>
        /// explicit event for finding clicker id display
        /// </summary>
        private void fiHyperlink_Click(object sender, RoutedEventArgs e)
        {
            OpenBrowser(FIUrl);
        }


        /// <summary>
        /// opens url for a given url
        /// </summary>
        private void OpenBrowser(string url)
        {
            // With UseShellExecute the URL goes to the shell, which opens it in the default
            // browser instead of trying to run it as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>
        /// Raised for the code that opened the dialog, carrying the credentials the view model
        /// produced, just before the window closes.
        /// </summary>
        public event Action<Credentials> AccountCreated;

        private void MyContext_AccountCreated(Credentials credentials)
        {
            // Invoke runs the subscribers synchronously on the window's dispatcher, so they have
            // the credentials before Close runs.
            Dispatcher.Invoke(AccountCreated, credentials);
            Close();
        }

        private void InstructorID_LostFocus(object sender, RoutedEventArgs e)
        {
            // The call is made for its effect on the view model, and nothing it returns is used
            // here.
            MyContext.IsValidInstructorID();
        }

        private void HexValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Matches any character outside 0-9, A-F and a-f, and setting Handled drops the input:
            // "G" is refused while "3" or "b" gets through, and a composed text with even one
            // non-hex character is refused whole.
            Regex regex = new Regex("[^0-9A-Fa-f]");
            e.Handled = regex.IsMatch(e.Text);
        }

        #region AutoCompleteCode
        private void autoCompleteNames_LostFocus(object obj, RoutedEventArgs e)
        {
            if (!(obj is AutoCompleteBox)) return;

            // navigate to the TextBox and reset the selection start
            AutoCompleteBox acb = (AutoCompleteBox)obj;
            // Assumes the box's template puts a TextBox as the first child of its first visual
            // child; with any other layout the as-cast yields null.
            TextBox tb = VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(acb, 0), 0) as TextBox;
            tb.SelectionStart = 0;
        }

        /// <summary>
        /// on a text change within an autocompletebox, pass its text on to the viewmodel
        /// </summary>
        private void autoCompleteNames_TextChanged(object sender, RoutedEventArgs e)
        {
            AutoCompleteBox _control = sender as AutoCompleteBox;
            // Skipped while there is no context; the model may answer by raising PropertyChanged
            // for AutoCompleteList, which is handled below.
            if (MyContext != null)
                MyContext.InstitutionTextChanged(_control.Text);
        }

        private void MyContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a new suggestion list rebinds the box, and other property names are ignored;
            // PopulateComplete tells the AutoCompleteBox that filling has finished so it can
            // update its drop-down.
            if (e.PropertyName == "AutoCompleteList")
            {
                autoCompleteNames.ItemsSource = MyContext.AutoCompleteList;
                autoCompleteNames.PopulateComplete();
            }
        }
        #endregion
    }
}
