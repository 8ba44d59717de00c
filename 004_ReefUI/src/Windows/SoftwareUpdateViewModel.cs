/*
 * Backs the software update window: it holds the running app version, the offered update and the
 * current mode, and exposes boolean flags a view can bind to. Setting UpdateVersion or
 * SoftwareUpdateMode raises change notices for the flags derived from it, and
 * SetDownloadProgressBytes turns byte counts into a percentage. The three commands only forward to
 * the TryAgain, Cancel and Close events, so the owner subscribes to those to act.
 */
using System;
using System.ComponentModel;
using Reef;
using ReefUI.Utilities;

namespace ReefUI.Windows {
    public class SoftwareUpdateViewModel : INotifyPropertyChanged {
        public event Action TryAgainEvent;
        public event Action CancelEvent;
        public event Action CloseEvent;

        public event PropertyChangedEventHandler PropertyChanged;

        public RelayCommand TryAgainCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }
        public RelayCommand CloseCommand { get; private set; }

        public string AppVersion { get; private set; }

        public ReefVersionInfo UpdateVersion {
            get { return updateVersion; }
            set {
                updateVersion = value;
                OnPropertyChanged("UpdateVersion");
                // The optional and required flags are computed from UpdateVersion, so bindings to
                // them refresh only because their names are raised here too.
                OnPropertyChanged("IsOptionalDisplay");
                OnPropertyChanged("IsRequiredDisplay");
            }
        }
        private ReefVersionInfo updateVersion;

        public SoftwareUpdateMode SoftwareUpdateMode {
            get { return softwareUpdateMode; }
            set {
                softwareUpdateMode = value;
                OnPropertyChanged("SoftwareUpdateMode");
                OnPropertyChanged("IsUpdateAvailableMode");
                OnPropertyChanged("IsDownloadInProgressMode");
                OnPropertyChanged("IsDownloadFailedMode");
            }
        }
        /// <summary>
        /// Starts in UPDATE_AVAILABLE, so IsUpdateAvailableMode is true before any mode is set.
        /// </summary>
        private SoftwareUpdateMode softwareUpdateMode = SoftwareUpdateMode.UPDATE_AVAILABLE;

        public bool IsUpdateAvailableMode {
            get { return SoftwareUpdateMode == SoftwareUpdateMode.UPDATE_AVAILABLE; }
        }

        public bool IsDownloadInProgressMode {
            get { return SoftwareUpdateMode == SoftwareUpdateMode.DOWNLOAD_IN_PROGRESS; }
        }

        public bool IsDownloadFailedMode {
            get { return SoftwareUpdateMode == SoftwareUpdateMode.DOWNLOAD_FAILED; }
        }

        public bool IsOptionalDisplay {
            // With no update version set this is false, so IsRequiredDisplay is true by default.
            get { return UpdateVersion != null && UpdateVersion.optional; }
        }

        public bool IsRequiredDisplay {
            get { return !IsOptionalDisplay; }
        }

        public double DownloadProgress { get; private set; }

        public bool IsDownloadSizeUnknown { get; private set; }

        public SoftwareUpdateViewModel(string appVersion) {
            AppVersion = appVersion;
            // The null check means a command with no subscriber does nothing when invoked.
            TryAgainCommand = new RelayCommand(o => { if (TryAgainEvent != null) TryAgainEvent(); });
            CancelCommand = new RelayCommand(o => { if (CancelEvent != null) CancelEvent(); });
            CloseCommand = new RelayCommand(o => { if (CloseEvent != null) CloseEvent(); });
        }

        public void SetDownloadProgressBytes(long currentBytes, long totalBytes) {
            IsDownloadSizeUnknown = totalBytes <= 0;
            // A total of zero or less marks the size unknown and gives 0, which avoids dividing by
            // zero; otherwise the percentage is capped at 100. Example: 30 of 120 bytes gives 25.
            DownloadProgress = IsDownloadSizeUnknown ? 0 : Math.Min(100.0, currentBytes * 100.0 / totalBytes);
            OnPropertyChanged("IsDownloadSizeUnknown");
            OnPropertyChanged("DownloadProgress");
        }

        private void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
