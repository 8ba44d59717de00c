/*
 * Backs a hidden debug window that picks which server the client talks to and toggles test
 * switches. Each server radio button has a plain auto-property the view binds to. LastRadioName,
 * set from the view, drives UpdateCustomPath, which calls the matching ServerPath setter and then
 * raises change notices for the three derived server displays. Update-test and debug flags are
 * written straight to the application settings and saved on every change. The fail-once and
 * reset-time values live in static fields on RestRequestService and ReefSession, so they outlast
 * this object. The constructor loads all of these back from their stores.
 */
using System.Collections.Generic;
using Reef.Utilities;
using ReefClientAPI.Services.Implementations;

namespace Reef
{
    public class ServerPathEasterEggModel : ObservableValidationObject
    {
        /// <summary>
        /// The radio flags raise no change notice when set; UpdatePropertyFromName sets one and
        /// raises the notice itself. This class only ever assigns true to them.
        /// </summary>
        public bool DefaultIsChecked { get; set; }
        public bool LocalIsChecked { get; set; }
        public bool DevIsChecked { get; set; }
        public bool QAIsChecked { get; set; }
        public bool Test1IsChecked { get; set; }
        public bool Test2IsChecked { get; set; }
        public bool CharterIsChecked { get; set; }
        public bool BetaIsChecked { get; set; }
        public bool ReleaseIsChecked { get; set; }
        public bool CustomIsChecked { get; set; }

        public string AppVersionWithBuildNumberDisplay
        {
            get { return "This app's version: " + ReefAppInfo.AppVersionWithBuildNumber; }
        }

        public string AppVersionText
        {
            get { return "This app's version: " + ReefAppInfo.AppVersion; }
        }

        public string IgnoreVersionText
        {
            get { return "Ignored version: " + Properties.Settings.Default.IgnoreOptionalVersion; }
        }

        private bool testUpdateIsChecked;
        public bool TestUpdateIsChecked
        {
            get { return testUpdateIsChecked; }
            // The equality check skips the settings write and save when the value is unchanged, so
            // repeated assignments from the view do not touch the settings store.
            set
            {
                if (testUpdateIsChecked != value)
                {
                    testUpdateIsChecked = value;
                    Properties.Settings.Default.Test_Update = testUpdateIsChecked;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged(() => TestUpdateIsChecked);
                }
            }
        }

        private bool updatesRequiredIsChecked;
        public bool UpdatesRequiredIsChecked
        {
            get { return updatesRequiredIsChecked; }
            set
            {
                if (updatesRequiredIsChecked != value)
                {
                    updatesRequiredIsChecked = value;
                    Properties.Settings.Default.Test_Update_Is_Required = updatesRequiredIsChecked;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged(() => UpdatesRequiredIsChecked);
                }
            }
        }

        private string testUpdateVersion;
        public string TestUpdateVersion
        {
            get { return testUpdateVersion; }
            set
            {
                if (testUpdateVersion != value)
                {
                    testUpdateVersion = value;
                    Properties.Settings.Default.Test_Update_Version = testUpdateVersion;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged(() => TestUpdateVersion);
                }
            }
        }

        private bool enabledDebugSettingsIsChecked;
        public bool EnabledDebugSettingsIsChecked
        {
            get { return enabledDebugSettingsIsChecked; }
            set
            {
                if (enabledDebugSettingsIsChecked != value)
                {
                    enabledDebugSettingsIsChecked = value;
                    Properties.Settings.Default.Enable_Debug_Settings = enabledDebugSettingsIsChecked;
                    Properties.Settings.Default.Save();
                    OnPropertyChanged(() => EnabledDebugSettingsIsChecked);
                }
            }
        }

        private bool failHTTPRequestsOnce;
        public bool FailHTTPRequestsOnce
        {
            get { return failHTTPRequestsOnce; }
            // Writes the static RestRequestService flag, so the choice applies beyond this model
            // and survives closing the window; the constructor reads it back into the field.
            set { if (failHTTPRequestsOnce != value) { failHTTPRequestsOnce = value; RestRequestService.debugFailOnce = value; OnPropertyChanged(() => FailHTTPRequestsOnce); } }
        }

        private bool failSocketRequestsOnce;
        public bool FailSocketRequestsOnce
        {
            get { return failSocketRequestsOnce; }
            set { if (failSocketRequestsOnce != value) { failSocketRequestsOnce = value; ReefSession.debugFailSocketOnce = value; OnPropertyChanged(() => FailSocketRequestsOnce); } }
        }

        /// <summary>
        /// Has no backing field: it reads and writes the static RestRequestService value directly
        /// and raises a change notice on every set, even when the value is the same.
        /// </summary>
        public int ResetFailureTime
        {
            get { return RestRequestService.debugFailResetTime; }
            set { RestRequestService.debugFailResetTime = value; OnPropertyChanged(() => ResetFailureTime); }
        }

        private List<string> checkedUrlList;
        /// <summary>
        /// The constructor fills this with a copy of the failed URL keys, so later changes to the
        /// static dictionary only show once a new model is built.
        /// </summary>
        public List<string> CheckedUrlList
        {
            get { return checkedUrlList; }
            set { checkedUrlList = value; OnPropertyChanged(() => CheckedUrlList); }
        }

        private List<string> checkedResourceList;
        public List<string> CheckedResourceList
        {
            get { return checkedResourceList; }
            set { checkedResourceList = value; OnPropertyChanged(() => CheckedResourceList); }
        }

        public string DefaultServerDisplay
        {
            get { return "Default Server: " + ServerPath.GET_HTTP_BASE(); }
        }

        public string CurrentSelectedServerDisplay
        {
            get { return ServerPath.GET_HTTP_BASE(); }
        }

        public string CurrentSelectedSearchServerDisplay
        {
            get { return ServerPath.GET_SEARCH_BASE(); }
        }

        public string CurrentSelectedInstructorWebServerDisplay
        {
          get { return ServerPath.GET_INSTRUCTOR_WEB_BASE(); }
        }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _customServerText = "";
        public string CustomServerTextboxContents
        {
            get { return this._customServerText; }
            set
            {
                if (this._customServerText != value)
                {
                    this._customServerText = value;
                    OnPropertyChanged(() => CustomServerTextboxContents);

                    // Applies the typed hostname at once with the current secure flag, whichever
                    // radio is selected. The three server displays are then announced so bindings
                    // re-read the ServerPath bases.
                    ServerPath.SetCustomHostname(this._customServerText, IsSecuredChecked);
                    OnPropertyChanged(() => CurrentSelectedServerDisplay);
                    OnPropertyChanged(() => CurrentSelectedSearchServerDisplay);
                    OnPropertyChanged(() => CurrentSelectedInstructorWebServerDisplay);
                }
            }
        }

        private bool _isSecureChecked;
        public bool IsSecuredChecked
        {
            get { return this._isSecureChecked; }
            set
            {
                if (this._isSecureChecked != value)
                {
                    this._isSecureChecked = value;
                    OnPropertyChanged(() => IsSecuredChecked);

                    // Re-applies the selected server so the secure flag takes effect. During
                    // construction LastRadioName is still null, so UpdateCustomPath returns at
                    // once.
                    this.UpdateCustomPath();
                }
            }
        }

        private string _lastRadioName;
        public string LastRadioName
        {
            get { return this._lastRadioName; }
            set
            {
                if (this._lastRadioName != value)
                {
                    this._lastRadioName = value;
                    OnPropertyChanged(() => LastRadioName);
                    // Clearing the text first matters. If it held a custom host, its setter pushes
                    // an empty custom hostname, and UpdateCustomPath below then overwrites that
                    // with the server for the new radio name.
                    CustomServerTextboxContents = "";
                    UpdateCustomPath();
                }
            }
        }

        /// <summary>
        /// Each value is assigned through its property setter, so any stored value that differs
        /// from the field default (false or null) is written back to the settings, saved, and
        /// announced. IsSecuredChecked is set before LastRadioName has a value, so it only records
        /// the flag.
        /// </summary>
        public ServerPathEasterEggModel()
        {
            FailHTTPRequestsOnce = RestRequestService.debugFailOnce;
            CheckedUrlList = new List<string>(RestRequestService.debugFailedUrls.Keys);
            CheckedResourceList = new List<string>(ReefSession.debugFailedResources);
            FailSocketRequestsOnce = ReefSession.debugFailSocketOnce;
            IsSecuredChecked = ServerPath.IsSecuredUsed;
            TestUpdateIsChecked = Properties.Settings.Default.Test_Update;
            TestUpdateVersion = Properties.Settings.Default.Test_Update_Version;
            UpdatesRequiredIsChecked = Properties.Settings.Default.Test_Update_Is_Required;
            EnabledDebugSettingsIsChecked = Properties.Settings.Default.Enable_Debug_Settings;
        }

        /// <summary>
        /// Restores a radio selection by property name, for example "DevIsChecked"; null or empty
        /// selects the default. A name not in UpdatePropertyFromName's switch selects nothing.
        /// </summary>
        public void SetCurrentRadioButton(string lastProperty)
        {
            if (string.IsNullOrEmpty(lastProperty)) {
                UpdatePropertyFromName("DefaultIsChecked");
                return;
            }
            UpdatePropertyFromName(lastProperty);
        }

        /// <summary>
        /// Returns the name of the first checked flag in the order Local, Dev, QA, Test1, Test2,
        /// Charter, Beta, Release, Custom, falling back to "DefaultIsChecked" when none is checked.
        /// If two flags are true, say Dev and Beta, Dev wins.
        /// </summary>
        public string GetCurrentSelectedProperty()
        {
            string currentSelected = "DefaultIsChecked";
            if (LocalIsChecked)
            {
                currentSelected = "LocalIsChecked";
            }
            else if (DevIsChecked)
            {
                currentSelected = "DevIsChecked";
            }
            else if (QAIsChecked)
            {
                currentSelected = "QAIsChecked";
            }
            else if (Test1IsChecked)
            {
                currentSelected = "Test1IsChecked";
            }
            else if (Test2IsChecked)
            {
                currentSelected = "Test2IsChecked";
            }
            else if (CharterIsChecked)
            {
                currentSelected = "CharterIsChecked";
            }
            else if (BetaIsChecked)
            {
                currentSelected = "BetaIsChecked";
            }
            else if (ReleaseIsChecked)
            {
                currentSelected = "ReleaseIsChecked";
            }
            else if (CustomIsChecked)
            {
                currentSelected = "CustomIsChecked";
            }

            return currentSelected;
        }

        /// <summary>
        /// Sets the named flag to true and raises its change notice by hand, since the
        /// auto-properties raise none; an unknown name does nothing.
        /// </summary>
        private void UpdatePropertyFromName(string propertyName)
        {
            switch (propertyName)
            {
                case ("DefaultIsChecked"):
                    this.DefaultIsChecked = true;
                    OnPropertyChanged(() => DefaultIsChecked);
                    break;
                case ("LocalIsChecked"):
                    this.LocalIsChecked = true;
                    OnPropertyChanged(() => LocalIsChecked);
                    break;
                case ("DevIsChecked"):
                    this.DevIsChecked = true;
                    OnPropertyChanged(() => DevIsChecked);
                    break;
                case ("QAIsChecked"):
                    this.QAIsChecked = true;
                    OnPropertyChanged(() => QAIsChecked);
                    break;
                case ("Test1IsChecked"):
                    this.Test1IsChecked = true;
                    OnPropertyChanged(() => Test1IsChecked);
                    break;
                case ("Test2IsChecked"):
                    this.Test2IsChecked = true;
                    OnPropertyChanged(() => Test2IsChecked);
                    break;
                case ("CharterIsChecked"):
                    this.CharterIsChecked = true;
                    OnPropertyChanged(() => CharterIsChecked);
                    break;
                case ("BetaIsChecked"):
                    this.BetaIsChecked = true;
                    OnPropertyChanged(() => BetaIsChecked);
                    break;
                case ("ReleaseIsChecked"):
                    this.ReleaseIsChecked = true;
                    OnPropertyChanged(() => ReleaseIsChecked);
                    break;
                case ("CustomIsChecked"):
                    this.CustomIsChecked = true;
                    OnPropertyChanged(() => CustomIsChecked);
                    break;
            }
        }

        /// <summary>
        /// An empty property name is the INotifyPropertyChanged convention for "all properties
        /// changed", so every binding re-reads this model.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Maps the view's radio button names, such as "devServer", onto ServerPath calls. Every
        /// call except the default reset gets the secure flag. Any other non-empty name, including
        /// a radio not listed here, applies the current custom text as the hostname. A null or
        /// empty name returns before touching ServerPath or raising notices.
        /// </summary>
        private void UpdateCustomPath()
        {
            if (string.IsNullOrEmpty(this.LastRadioName))
                return;

            if (this.LastRadioName.Equals("defaultServer"))
            {
                ServerPath.ResetToDefaultHost();
            }
            else if (this.LastRadioName.Equals("localServer"))
            {
                ServerPath.SetLocal(IsSecuredChecked);
            }
            else if (this.LastRadioName.Equals("devServer"))
            {
                ServerPath.SetDev(IsSecuredChecked);
            }
            else if (this.LastRadioName.Equals("qaServer"))
            {
                ServerPath.SetQA(IsSecuredChecked);
            }
            else if (this.LastRadioName.Equals("test1Server"))
            {
                ServerPath.SetTest1(IsSecuredChecked);
            }
            else if (this.LastRadioName.Equals("test2Server"))
            {
                ServerPath.SetTest2(IsSecuredChecked);
            }
            else if (this.LastRadioName.Equals("betaServer"))
            {
                ServerPath.SetBeta(IsSecuredChecked);
            }
            else if (this.LastRadioName.Equals("releaseServer"))
            {
                ServerPath.SetProduction(IsSecuredChecked);
            }
            else
            {
                ServerPath.SetCustomHostname(this._customServerText, IsSecuredChecked);
            }

            // The three displays are computed getters with no setters, so they must be announced
            // by hand after ServerPath changes.
            OnPropertyChanged(() => CurrentSelectedServerDisplay);
            OnPropertyChanged(() => CurrentSelectedSearchServerDisplay);
            OnPropertyChanged(() => CurrentSelectedInstructorWebServerDisplay);
        }
    }
}
