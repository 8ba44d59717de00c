/*
 * Login window whose DataContext is a LoginWindowViewModel, built from a web-launch token or the
 * remember-me flag. Changing DataContext moves the logged-in and error handlers to the new model
 * and disposes the old one. On login it starts the credentials service and reads any start-poll or
 * start-quiz token. It then opens the dashboard with the matching action and hides itself. Signing
 * out of the dashboard shows it again, and closing it shuts the whole app down. It also opens
 * account creation, password reset and, on Ctrl+Shift+P, the server path window as modal dialogs.
 */
using System;
using System.ComponentModel;
using System.IO.Pipes;
using System.Security.Principal;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Reef.Gateway;
using ReefClientAPI.Services;
using Reef.Services;
using Reef.Utilities;
using ModifierKeys = System.Windows.Input.ModifierKeys;

namespace Reef
{
    /// <summary>
    /// Interaction logic for LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        private DashboardWindow dashboardWindow;
        private CreateAccountWindow createAccountWindow;

        public LoginWindowViewModel MyContext
        {
            get { return (LoginWindowViewModel)DataContext; } 
        }

        /// <summary>
        /// Handlers are detached from the old dashboard and attached to the new one. The dashboard
        /// is owned by this window and shown right away. Its Closing clears the property again.
        /// </summary>
        private DashboardWindow DashboardWindow
        {
            get { return dashboardWindow; }
            set
            {
                if (dashboardWindow != null)
                {
                    dashboardWindow.ExitAppEvent -= DashboardWindow_ExitApp;
                    dashboardWindow.SignOutEvent -= DashboardWindow_SignOutEvent;
                    dashboardWindow.Closing -= dashboardWindow_Closing;
                }
                dashboardWindow = value;
                if (dashboardWindow != null)
                {
                    dashboardWindow.Owner = this;
                    dashboardWindow.ExitAppEvent += DashboardWindow_ExitApp;
                    dashboardWindow.SignOutEvent += DashboardWindow_SignOutEvent;
                    dashboardWindow.Closing += dashboardWindow_Closing;

                    dashboardWindow.Show();
                }
            }
        }

        /// <summary>
        /// Like DashboardWindow but without showing it; createAccountButton_Click shows it modally.
        /// </summary>
        private CreateAccountWindow CreateAccountWindow
        {
            get { return createAccountWindow; }
            set 
            {
                if (createAccountWindow != null)
                {
                    createAccountWindow.Closing -= createAccountWindow_Closing;
                    createAccountWindow.AccountCreated -= AccountCreated;
                }
                createAccountWindow = value;
                if (createAccountWindow != null)
                {
                    createAccountWindow.Closing += createAccountWindow_Closing;
                    createAccountWindow.AccountCreated += AccountCreated;
                    createAccountWindow.Owner = this;
                }
            }
        }

        public LoginWindow()
        {
            InitializeComponent();

            // Avoid the login window always appearing in the top left corner in the second screen scenario.
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
        }

        public LoginWindow(Guid webLaunchToken) : this()
        {
            // Used for a web launch that carries a login token.
            this.DataContext = new LoginWindowViewModel(webLaunchToken);
        }

        public LoginWindow(bool autoLogin) : this()
        {
            // autoLogin comes from the saved remember-me setting.
            this.DataContext = new LoginWindowViewModel(autoLogin);
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The DataContext must be a LoginWindowViewModel or null, or these casts throw. The
            // old model is disposed once its handlers are removed.
            LoginWindowViewModel oldModel = (LoginWindowViewModel)e.OldValue;
            LoginWindowViewModel newModel = (LoginWindowViewModel)e.NewValue;

            if (oldModel != null)
            {
                oldModel.UserLoggedIn -= LogInCallback;
                oldModel.ErrorMessageEvent -= ErrorMessageEvent;
                oldModel.Dispose();
            }

            if (newModel != null)
            {
                newModel.UserLoggedIn += LogInCallback;
                newModel.ErrorMessageEvent += ErrorMessageEvent;
            }
        }

        /**
         *  If we receive an error message from the web service authentication pathway, we want to display it to the
         *  user in a human-friendly manner. This method is triggered by the LoginWindowViewModel.
         */
        private void ErrorMessageEvent(string errorMessage)
        {
            ErrorMessage.Show(new Exception(errorMessage), "Connection Error");
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Reset();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing this window ends the app, which is why a successful login hides it instead.
            Application.Current.Shutdown();
        }

        private void dashboardWindow_Closing(object sender, CancelEventArgs e)
        {
            this.DashboardWindow = null;
        }

        private void createAccountWindow_Closing(object sender, CancelEventArgs e)
        {
            // After account creation closes, the login window is shown again with the email box
            // focused.
            this.CreateAccountWindow = null;
            ShowAndReset();
        }

        private void resetCredentialsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MyContext.ResetCredentials(null);
        }

        private void createAccountButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears any earlier login error before the dialog opens, as ForgotPassword_Click does
            // too.
            MyContext.ClearSubmitError();
            this.CreateAccountWindow = new CreateAccountWindow() { DataContext = new CreateAccountViewModel() };
            this.CreateAccountWindow.ShowDialog();
        }

        private void ForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            MyContext.ClearSubmitError();
            PasswordResetWindow passwordResetWindow = new PasswordResetWindow() { DataContext = new PasswordResetModel() };
            passwordResetWindow.Owner = this;
            passwordResetWindow.WindowStartupLocation = this.WindowStartupLocation;
            passwordResetWindow.ShowDialog();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Shift+P opens the server path window modally. Marking the key handled stops
            // further processing of it.
            if (e.Key == Key.P && Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
            {
                ServerPathEasterEggWindow serverPathEasterEggWindow = new ServerPathEasterEggWindow();
                serverPathEasterEggWindow.Owner = this;
                serverPathEasterEggWindow.ShowDialog();

                e.Handled = true;
            }
        }

        private void LogInCallback(Credentials credentials, ProfileV3 profile)
        {
            // The credentials service is started before any dashboard is created.
            DependencyResolver.Instance.StartCredentialsService(credentials);

            // Both tokens are read before branching, and a poll token wins over a quiz token.
            Guid? pollToken = DependencyResolver.Instance.WebLaunchService.ConsumeStartPollToken();
            Guid? quizToken = DependencyResolver.Instance.WebLaunchService.ConsumeStartQuizToken();

            if (pollToken.HasValue)
            {
                this.DashboardWindow = new DashboardWindow(DashboardViewModel.DashboardContextualAction.START_POLL, pollToken, profile);
            }
            else if (quizToken.HasValue)
            {
                this.DashboardWindow = new DashboardWindow(DashboardViewModel.DashboardContextualAction.START_QUIZ, quizToken, profile);
            }
            else
            {
                this.DashboardWindow = new DashboardWindow(profile);
            }

            this.Hide();
        }

        private void AccountCreated(Credentials credentials)
        {
            // The new account's credentials go to the view model, which fetches the profile and
            // logs in.
            MyContext.GetProfileAndLogin(credentials);
        }

        public void Initialize()
        {
            MyContext.Initialize();
        }

        public void ShowAndReset()
        {
            // Briefly making the window topmost brings it in front when shown; the earlier Topmost
            // value is then restored.
            bool isTopMost = this.Topmost;
            this.Topmost = true;
            this.Show();
            this.Topmost = isTopMost;

            Reset();
        }

        public void Reset()
        {
            // Called on Loaded and after every ShowAndReset, so the email box always has focus.
            emailTextBox.Focus();
        }

        void DashboardWindow_ExitApp()
        {
            // Closing this window already triggers a shutdown through Window_Closed, and Shutdown
            // is called here as well.
            this.Close();
            Application.Current.Shutdown();
        }

        void DashboardWindow_SignOutEvent()
        {
            ShowAndReset();
        }
    }
}
