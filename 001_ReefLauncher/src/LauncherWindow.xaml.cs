/*
 * Drives the launcher window. It creates the view model with the run and cache paths under the
 * common application data folder, shows a splash with the cached version, and starts the update
 * check. The view model's events then decide the outcome. A matching cache is copied to the run
 * path and started with encoded launcher arguments. An update is downloaded silently, skipped, or
 * offered in an update window, and copy or check errors show a message and shut the app down.
 * Download progress and the cancel, skip and remind choices pass between the update window and the
 * view model through handlers attached in the property setters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using ReefClientAPI.Services.Implementations;
using Reef;
using ReefUI.Windows;
using ReefLauncher.Util;
using ReefLauncher.Services;
using ReefLauncher.Properties;

namespace ReefLauncher
{
    /// <summary>
    /// Interaction logic for LauncherWindow.xaml
    /// </summary>
    public partial class LauncherWindow : Window
    {
        /// <summary>
        /// An argument that starts with this prefix carries web arguments; the prefix is stripped
        /// before they are forwarded to the client.
        /// </summary>
        private const string WEB_ARG_PREFIX = "reef://";

        /// <summary>
        /// Both paths are relative to the launcher's common application data folder built in the
        /// constructor, and the cached download is copied over the run location before each launch.
        /// </summary>
        private const string ReefRunLocation = "client\\REEF Education.exe";
        private const string ReefUpdateCacheLocation = "REEF_Update.exe";
        /// <summary>
        /// Assigning closes any splash already shown and shows the new one; assigning null only
        /// closes the current splash.
        /// </summary>
        private SplashWindow SplashWindow
        {
            get
            {
                return splashWindow;
            }
            set
            {
                if(splashWindow != null)
                {
                    splashWindow.Close();
                }

                splashWindow = value;

                if(splashWindow != null)
                {
                    splashWindow.Show();
                }
            }
        }
        private SplashWindow splashWindow;

        /// <summary>
        /// Assigning moves the five update-window handlers from the old window to the new one and
        /// shows it, so a replaced window keeps no handlers into this launcher.
        /// </summary>
        public SoftwareUpdateWindow SoftwareUpdateWindow
        {
            get
            {
                return softwareUpdateWindow;
            }
            set
            {
                if (softwareUpdateWindow != null)
                {
                    softwareUpdateWindow.DownloadNowEvent -= DownloadNowEvent;
                    softwareUpdateWindow.CancelDownloadEvent -= SoftwareUpdateWindow_CancelDownloadEvent;
                    softwareUpdateWindow.CloseProgramEvent -= SoftwareUpdateWindow_CloseProgramEvent;
                    softwareUpdateWindow.SkipOptionalUpdateEvent -= SkipOptionalUpdateEvent;
                    softwareUpdateWindow.RemindMeLaterEvent -= RemindMeLaterEvent;
                }

                softwareUpdateWindow = value;

                if(softwareUpdateWindow != null)
                {
                    softwareUpdateWindow.DownloadNowEvent += DownloadNowEvent;
                    softwareUpdateWindow.CancelDownloadEvent += SoftwareUpdateWindow_CancelDownloadEvent;
                    softwareUpdateWindow.CloseProgramEvent += SoftwareUpdateWindow_CloseProgramEvent;
                    softwareUpdateWindow.SkipOptionalUpdateEvent += SkipOptionalUpdateEvent;
                    softwareUpdateWindow.RemindMeLaterEvent += RemindMeLaterEvent;

                    softwareUpdateWindow.Show();
                }
            }
        }
        private SoftwareUpdateWindow softwareUpdateWindow;

        private string LauncherCopyright
        {
            get;
            set;
        }

        /// <summary>
        /// Null when the DataContext is not a LauncherWindowViewModel.
        /// </summary>
        private LauncherWindowViewModel MyContext
        {
            get
            {
                return this.DataContext as LauncherWindowViewModel;
            }
        }

        public LauncherWindow()
        {
            InitializeComponent();

            // With a common data folder of C:\ProgramData this gives C:\ProgramData\REEF
            // Launcher\, so the exe runs from ...\client\REEF Education.exe and the cache is
            // ...\REEF_Update.exe.
            string appDataLocation = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + "REEF Launcher" + @"\";
            this.DataContext = new LauncherWindowViewModel(appDataLocation + ReefRunLocation, appDataLocation + ReefUpdateCacheLocation);

            FileVersionInfo launcherFileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
            // Null when no cached file exists, and the splash then gets a null version string.
            FileVersionInfo cachedFileVersion = MyContext.CachedReefFileInfo();

            LauncherCopyright = launcherFileVersion.LegalCopyright;
            SplashWindow = new SplashWindow(UtilityHelper.ReefVersionString(cachedFileVersion), LauncherCopyright);

            // Runs last, so the splash is visible and the view model is set before any result
            // event can fire.
            MyContext.CheckReefState();
        }

        /// <summary>
        /// The casts throw if the DataContext is set to a non-null object of another type; null old
        /// or new values are skipped, so the first assignment only subscribes.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            LauncherWindowViewModel oldViewModel = (LauncherWindowViewModel)e.OldValue;
            LauncherWindowViewModel newViewModel = (LauncherWindowViewModel)e.NewValue;

            if (oldViewModel != null)
            {
                oldViewModel.DownloadFailed -= DownloadFailed;
                oldViewModel.CacheCopyFailed -= CacheCopyFailed;
                oldViewModel.UpdateCheckErrorEvent -= UpdateCheckErrorEvent;
                oldViewModel.ReefCachedEvent -= LatestReefCachedEvent;
                oldViewModel.UpdateAvailableEvent -= UpdateAvailableEvent;
                oldViewModel.DownloadStartedEvent -= DownloadStartedEvent;
                oldViewModel.DownloadProgressEvent -= DownloadProgressEvent;
            }

            if (newViewModel != null)
            {
                newViewModel.DownloadFailed += DownloadFailed;
                newViewModel.CacheCopyFailed += CacheCopyFailed;
                newViewModel.UpdateCheckErrorEvent += UpdateCheckErrorEvent;
                newViewModel.ReefCachedEvent += LatestReefCachedEvent;
                newViewModel.UpdateAvailableEvent += UpdateAvailableEvent;
                newViewModel.DownloadStartedEvent += DownloadStartedEvent;
                newViewModel.DownloadProgressEvent += DownloadProgressEvent;
            }
        }

        /// <summary>
        /// This handler and the next two do nothing when no update window is open, as in the
        /// download started directly when no cached version exists.
        /// </summary>
        private void DownloadStartedEvent()
        {
            if (SoftwareUpdateWindow != null)
            {
                SoftwareUpdateWindow.OnDownloadStarted();
            }
        }

        private void DownloadProgressEvent(long currentBytes, long totalBytes)
        {
            if (SoftwareUpdateWindow != null)
            {
                SoftwareUpdateWindow.SetDownloadProgressBytes(currentBytes, totalBytes);
            }
        }

        private void DownloadFailed(string errorMessage)
        {
            if (SoftwareUpdateWindow != null)
            {
                SoftwareUpdateWindow.OnDownloadFailed();
            }
        }

        /// <summary>
        /// Copy and update-check failures both end the launcher: the message is shown, then the app
        /// shuts down.
        /// </summary>
        private void CacheCopyFailed(string errorMessage)
        {
            MessageBox.Show(errorMessage);
            App.Current.Shutdown();
        }

        private void UpdateCheckErrorEvent(string errorMessage)
        {
            MessageBox.Show(errorMessage);
            App.Current.Shutdown();
        }

        /// <summary>
        /// There are three cases. If the user earlier skipped this exact optional version and a
        /// cached copy exists, the cache is launched. If nothing is cached, the download starts
        /// with no prompt. Otherwise the splash is closed and the update window is shown in
        /// launcher mode.
        /// </summary>
        private void UpdateAvailableEvent(ReefVersionInfo latestReefVersionInfo, string appVersion)
        {
            if(ReefLauncher.Properties.Settings.Default.IgnoreOptionalVersion == latestReefVersionInfo.version
                && latestReefVersionInfo.optional == true && appVersion != null)
            {
                LatestReefCachedEvent(appVersion);
            }
            else if(appVersion == null)
            {
                MyContext.DownloadUpdate(latestReefVersionInfo);
            }
            else
            {
                SplashWindow = null;
                SoftwareUpdateWindow = new SoftwareUpdateWindow(latestReefVersionInfo, appVersion, SoftwareUpdateWindow.WindowMode.LAUNCHER_MODE, false);
            }
        }

        /// <summary>
        /// Reached when the cache matches the server, after a verified download, or after skip or
        /// remind-later. It launches the cached build and then ends the app.
        /// </summary>
        private void LatestReefCachedEvent(string appVersion)
        {
            if(SoftwareUpdateWindow != null)
            {
                SoftwareUpdateWindow.OnDownloadFinished();
            }
            
            // On failure the view model has already raised CacheCopyFailed, which shows the error
            // and shuts down.
            if (!MyContext.CopyReefToRunLocation())
            {
                return;
            }

            String[] arguments = Environment.GetCommandLineArgs();
            Dictionary<string, string> launcherArgsDictionary = new Dictionary<string, string>();
            // The flag is always included; webArgs is added only when a matching argument exists.
            launcherArgsDictionary["launcherFlag"] = "true";
            if(arguments != null)
            {
                String webArgs = null;
                foreach(String s in arguments)
                {
                    if (s.StartsWith(WEB_ARG_PREFIX))
                    {
                        webArgs = s.Remove(0, WEB_ARG_PREFIX.Length);
                    }
                }

                if(webArgs != null)
                {
                    launcherArgsDictionary["webArgs"] = webArgs;
                }
            }
            String launcherArgs = Reef.App.EncodeLauncherArgs(launcherArgsDictionary);

            // A start failure is reported, but the launcher still shuts down afterwards.
            try
            {
                Process.Start(MyContext.PathToExe, launcherArgs);
            }
            catch
            {
                MessageBox.Show("An error occurred launching REEF. Please try again.");
            }

            App.Current.Shutdown();
        }

        private void DownloadNowEvent(ReefVersionInfo reefVersionInfo)
        {
            MyContext.DownloadUpdate(reefVersionInfo);
        }

        private void SoftwareUpdateWindow_CancelDownloadEvent()
        {
            MyContext.CancelDownload();
        }

        private void SoftwareUpdateWindow_CloseProgramEvent()
        {
            App.Current.Shutdown();
        }

        /// <summary>
        /// Saves the skipped version, so while the server keeps offering that optional version
        /// later starts launch the cache without a prompt; then it launches the cached build.
        /// </summary>
        private void SkipOptionalUpdateEvent(ReefVersionInfo reefVersionInfo)
        {
            ReefLauncher.Properties.Settings.Default.IgnoreOptionalVersion = reefVersionInfo.version;
            ReefLauncher.Properties.Settings.Default.Save();

            FileVersionInfo fileInfo = MyContext.CachedReefFileInfo();
            LatestReefCachedEvent(UtilityHelper.ReefVersionString(fileInfo));
        }

        /// <summary>
        /// Launches the cached build without saving anything, so the same update is offered again
        /// on the next start.
        /// </summary>
        private void RemindMeLaterEvent()
        {
            FileVersionInfo fileInfo = MyContext.CachedReefFileInfo();
            LatestReefCachedEvent(UtilityHelper.ReefVersionString(fileInfo));
        }
    }
}
