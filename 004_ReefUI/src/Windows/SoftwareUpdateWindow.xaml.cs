/*
 * Shows an available update and turns the user's choices and the download's progress into outward
 * events. The constructor builds a SoftwareUpdateViewModel from the app version, stores the mode
 * and the ignore-close flag, and opens the release-notes page if one is given. Buttons and
 * view-model events set DownloadSelected and ActionSelected before raising their event or closing.
 * OnClosing reads those flags to choose between CloseProgramEvent, RemindMeLaterEvent or neither.
 * The host moves the view model's mode through OnDownloadStarted, OnDownloadFailed and
 * OnDownloadFinished, and once the mode is DOWNLOAD_COMPLETE, closing raises nothing.
 */
#region

using System;
using System.Windows;
using Reef;

#endregion

namespace ReefUI.Windows {
    /// <summary>
    /// Interaction logic for SoftwareUpdateWindow.xaml
    /// </summary>
    public partial class SoftwareUpdateWindow {
        /// <summary>
        /// Every raise below checks for null, so an event with no subscribers is skipped.
        /// </summary>
        public event Action CloseProgramEvent;
        public event Action<ReefVersionInfo> DownloadNowEvent;
        public event Action CancelDownloadEvent;
        public event Action RemindMeLaterEvent;
        public event Action<ReefVersionInfo> SkipOptionalUpdateEvent;

        public SoftwareUpdateViewModel MyContext {
            get { return (SoftwareUpdateViewModel) DataContext; }
        }

        public enum WindowMode {
            LAUNCHER_MODE,
            STAND_ALONE_MODE
        }
        /// <summary>
        /// In STAND_ALONE_MODE the Download button closes the window at once, and closing after a
        /// download choice takes the shutdown path.
        /// </summary>
        private WindowMode Mode { get; set; }

        /// <summary>
        /// When true, the shutdown path shows a message box once instead of raising
        /// CloseProgramEvent.
        /// </summary>
        private bool IgnoreApplicationClose { get; set; }

        private bool IgnoreMessageShown { get; set; }

        private bool DownloadSelected { get; set; }

        /// <summary>
        /// True once a button or a retry has already raised its own event, so closing does not add
        /// RemindMeLaterEvent.
        /// </summary>
        private bool ActionSelected { get; set; }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e) {
            if (MyContext.SoftwareUpdateMode == SoftwareUpdateMode.DOWNLOAD_COMPLETE) {
                base.OnClosing(e);
                return;
            }

            // Closing during a download, or after it failed, cancels it and clears both flags. The
            // shutdown test below then treats this as no download chosen.
            if (MyContext.IsDownloadInProgressMode || MyContext.IsDownloadFailedMode) {
                ActionSelected = false;
                DownloadSelected = false;
                if (CancelDownloadEvent != null) {
                    CancelDownloadEvent();
                }
            }

            // For example, closing a required update without choosing download shuts down. Closing
            // an optional one through the title bar, with no button pressed, falls through to
            // RemindMeLaterEvent. Closing is never cancelled here.
            bool shutdown = (DownloadSelected && Mode == WindowMode.STAND_ALONE_MODE) || (!MyContext.IsOptionalDisplay && !DownloadSelected);
            if (shutdown) {
                if (IgnoreApplicationClose) {
                    if (!IgnoreMessageShown) {
                        Topmost = false;
                        System.Windows.MessageBox.Show("The app normally shuts down here, but will continue since the testing option for required update was enabled. This gives the tester an opportunity to turn the setting off without being locked out of the app.");
                        // Shown once per window, so later shutdown-path closes raise nothing.
                        IgnoreMessageShown = true;
                    }
                } else {
                    if (CloseProgramEvent != null) {
                        CloseProgramEvent();
                    }
                }
            } else if (!ActionSelected) {
                if (RemindMeLaterEvent != null) {
                    RemindMeLaterEvent();
                }
            }

            base.OnClosing(e);
        }

        /// <summary>
        /// updateVersion is read directly, so it must not be null. DataContext is set before
        /// MyContext is used, because MyContext casts DataContext.
        /// </summary>
        public SoftwareUpdateWindow(ReefVersionInfo updateVersion, string appVersion, WindowMode mode, bool ignoreApplicationClose) {
            InitializeComponent();
            DataContext = new SoftwareUpdateViewModel(appVersion);
            Mode = mode;
            IgnoreApplicationClose = ignoreApplicationClose;
            MyContext.UpdateVersion = updateVersion;
            if (!string.IsNullOrEmpty(updateVersion.notesURL)) {
                webBrowser.Navigate(updateVersion.notesURL);
            }
        }

        /// <summary>
        /// Moves the three subscriptions from the old view model to the new one, so a replaced
        /// model keeps no handlers. The casts throw if DataContext is another type.
        /// </summary>
        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {
            SoftwareUpdateViewModel oldDataContext = (SoftwareUpdateViewModel) e.OldValue;
            SoftwareUpdateViewModel newDataContext = (SoftwareUpdateViewModel) e.NewValue;
            if (oldDataContext != null) {
                oldDataContext.TryAgainEvent -= MyContext_TryAgainEvent;
                oldDataContext.CancelEvent -= MyContext_CancelEvent;
                oldDataContext.CloseEvent -= MyContext_CloseEvent;
            }

            if (newDataContext != null) {
                newDataContext.TryAgainEvent += MyContext_TryAgainEvent;
                newDataContext.CancelEvent += MyContext_CancelEvent;
                newDataContext.CloseEvent += MyContext_CloseEvent;
            }
        }

        /// <summary>
        /// Takes the same steps as the Download button but never closes the window.
        /// </summary>
        private void MyContext_TryAgainEvent() {
            DownloadSelected = true;
            ActionSelected = true;
            if (DownloadNowEvent != null) {
                DownloadNowEvent(MyContext.UpdateVersion);
            }
        }

        /// <summary>
        /// Leaves DownloadSelected unchanged, and the view model shows the failed state.
        /// </summary>
        private void MyContext_CancelEvent() {
            MyContext.SoftwareUpdateMode = SoftwareUpdateMode.DOWNLOAD_FAILED;
            ActionSelected = false;
            if (CancelDownloadEvent != null) {
                CancelDownloadEvent();
            }
        }

        /// <summary>
        /// With both flags cleared, the close that follows counts as no download chosen. A required
        /// update then shuts down, and an optional one raises RemindMeLaterEvent.
        /// </summary>
        private void MyContext_CloseEvent() {
            DownloadSelected = false;
            ActionSelected = false;
            Close();
        }

        public void OnDownloadStarted() {
            MyContext.SoftwareUpdateMode = SoftwareUpdateMode.DOWNLOAD_IN_PROGRESS;
        }

        /// <summary>
        /// Clears both choice flags so a later close is judged as if no download had been chosen.
        /// </summary>
        public void OnDownloadFailed() {
            DownloadSelected = false;
            ActionSelected = false;

            MyContext.SoftwareUpdateMode = SoftwareUpdateMode.DOWNLOAD_FAILED;
        }

        public void OnDownloadFinished() {
            MyContext.SoftwareUpdateMode = SoftwareUpdateMode.DOWNLOAD_COMPLETE;
        }

        public void SetDownloadProgressBytes(long currentBytes, long totalBytes) {
            MyContext.SetDownloadProgressBytes(currentBytes, totalBytes);
        }

        private void Quit_Button_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// In stand-alone mode the immediate Close reaches OnClosing with DownloadSelected true, so
        /// it takes the shutdown path unless the view model is by then in a download mode.
        /// </summary>
        private void Download_Button_Click(object sender, RoutedEventArgs e) {
            DownloadSelected = true;
            ActionSelected = true;
            if (DownloadNowEvent != null) {
                DownloadNowEvent(MyContext.UpdateVersion);
            }

            if (Mode == WindowMode.STAND_ALONE_MODE) {
                Close();
            }
        }

        /// <summary>
        /// ActionSelected is set first so OnClosing does not raise RemindMeLaterEvent a second
        /// time. A required update still takes the shutdown path on close.
        /// </summary>
        private void Remind_Me_Later_Click(object sender, RoutedEventArgs e) {
            ActionSelected = true;
            if (RemindMeLaterEvent != null) {
                RemindMeLaterEvent();
            }

            Close();
        }

        /// <summary>
        /// As with remind-later, a required update still shuts down when this Close runs.
        /// </summary>
        private void Skip_Button_Click(object sender, RoutedEventArgs e) {
            ActionSelected = true;
            if (SkipOptionalUpdateEvent != null) {
                SkipOptionalUpdateEvent(MyContext.UpdateVersion);
            }

            Close();
        }
    }
}
