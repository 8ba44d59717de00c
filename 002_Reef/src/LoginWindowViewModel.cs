using System;
using System.Reflection;
using Reef.Properties;
using Reef.Services;
using Reef.Utilities;
using ReefClientAPI.Services.Implementations;
using ReefUI.Utilities;

namespace Reef
{
    /// <summary>
    /// Signs the instructor in with e-mail and password, a web-launch token or the remembered
    /// credentials, loads the profile and hands both to the window through UserLoggedIn.
    /// </summary>
    public class LoginWindowViewModel : ObservableValidationObject, System.ComponentModel.IDataErrorInfo
    {
        public event Action<Credentials, ProfileV3> UserLoggedIn;
        public event Action<string> ErrorMessageEvent;

        private Guid? webLaunchToken;
        private bool autoLogin;

        private string email;
        public string Email
        {
            get { return email; }
            set
            {
                if (email != value)
                {
                    email = value;
                    ClearSubmitError();
                    OnPropertyChanged(() => Email);
                }
            }
        }

        private string password;
        public string Password
        {
            get { return password; }
            set
            {
                if (password != value)
                {
                    password = value;
                    ClearSubmitError();
                    OnPropertyChanged(() => Password);
                }
            }
        }

        private bool rememberMe;
        public bool RememberMe
        {
            get { return rememberMe; }
            set
            {
                if (rememberMe != value)
                {
                    rememberMe = value;
                    OnPropertyChanged(() => RememberMe);
                }
            }
        }

        public RelayCommand LoginCommand { get; private set; }

        public LoginWindowViewModel(Guid webLaunchToken) : this(false)
        {
            this.webLaunchToken = webLaunchToken;
        }

        public LoginWindowViewModel(bool autoLogin)
        {
            this.autoLogin = autoLogin;
            RememberMe = Settings.Default.RememberMeCheckBox;
            LoginCommand = new RelayCommand(Login);
        }

        /// <summary>
        /// Signs in at once with the web-launch token, or with the remembered credentials when asked to.
        /// </summary>
        public void Initialize()
        {
            if (webLaunchToken.HasValue)
            {
                SpinnerIsActive = true;
                DependencyResolver.Instance.LtiRestApi.LoginWithLaunchToken(webLaunchToken.Value, LoginResponse);
                webLaunchToken = null;
                return;
            }

            if (autoLogin)
            {
                Credentials credentials = CredentialsCache.LoadAccountCredentials();
                if (credentials != null)
                    GetProfileAndLogin(credentials);
            }
        }

        public void Login(object ignore)
        {
            if (string.IsNullOrEmpty(Email))
            {
                SetSubmitError(() => Email, "Email is required.");
                return;
            }

            if (string.IsNullOrEmpty(Password))
            {
                SetSubmitError(() => Password, "Password is required.");
                return;
            }

            SpinnerIsActive = true;
            DependencyResolver.Instance.UncredentialedRestApi.Login(Email, Password, LoginResponse);
        }

        private void LoginResponse(Credentials credentials, Exception err, IReefEventLogNetworkErrorPayload payload)
        {
            if (err != null)
            {
                SpinnerIsActive = false;
                ShowError(err, payload);
                return;
            }

            Settings.Default.RememberMeCheckBox = RememberMe;
            Settings.Default.Save();
            if (RememberMe)
                CredentialsCache.SaveAccountCredentials(credentials);

            GetProfileAndLogin(credentials);
        }

        public void GetProfileAndLogin(Credentials credentials)
        {
            SpinnerIsActive = true;
            DependencyResolver.Instance.StartCredentialsService(credentials);
            DependencyResolver.Instance.CredentialedRestApi.LoadProfile((profile, err, payload) =>
            {
                SpinnerIsActive = false;
                if (err != null)
                {
                    DependencyResolver.Instance.EndCredentialsService();
                    if (err is ReefException)
                        ResetCredentials(err.Message);
                    else
                        ShowError(err, payload);
                    return;
                }

                Password = null;
                InvokeEvent(UserLoggedIn, credentials, profile);
            });
        }

        /// <summary>
        /// Forgets the remembered credentials, showing the error that made them useless if there is one.
        /// </summary>
        public void ResetCredentials(string error)
        {
            CredentialsCache.ClearAccountCredentials();
            Settings.Default.RememberMeCheckBox = false;
            Settings.Default.Save();
            RememberMe = false;
            Password = null;

            if (error != null)
                SetPropertyAgnosticSubmitError(error);
        }

        /// <summary>
        /// A refusal from the server shows under the form; any other failure is logged and raised to the window.
        /// </summary>
        private void ShowError(Exception err, IReefEventLogNetworkErrorPayload payload)
        {
            if (err is ReefException)
            {
                SetPropertyAgnosticSubmitError(err.Message);
                return;
            }

            payload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
            EventLogger.Logger.LogEventPayload(payload);
            InvokeEvent(ErrorMessageEvent, err.Message);
        }
    }
}
