/*
 * Holds the run and cache paths and does the launcher's work away from the window: checking
 * whether the cached build matches the server, downloading and verifying a new build, copying the
 * cache to the run location, and cancelling a download. CheckReefState hashes the cache on a
 * worker thread, then asks the server for update info on the caller's dispatcher and raises
 * ReefCachedEvent or UpdateAvailableEvent. DownloadUpdate writes a verified download to the cache
 * path and raises ReefCachedEvent. CurrentDownloadRequest names the one request whose result is
 * still wanted, and failures reach the window only through the string events.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Reef;
using ReefClientAPI.FacilitatorApi.Implementations;
using ReefClientAPI.FacilitatorApi.Interfaces;
using ReefClientAPI.Services.Implementations;
using ReefLauncher.Services;
using ReefLauncher.Util;

namespace ReefLauncher
{
    public class LauncherWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each string event carries a user-facing message, and every raise is skipped when the
        /// event has no handler.
        /// </summary>
        public event Action<string> DownloadFailed;
        public event Action<string> CacheCopyFailed;
        public event Action<string> UpdateCheckErrorEvent;
        public event Action<string> ReefCachedEvent;

        /// <summary>
        /// The string is the cached version, or null when nothing usable is cached.
        /// </summary>
        public event Action<ReefVersionInfo, string> UpdateAvailableEvent;
        public event Action DownloadStartedEvent;
        public event Action<long, long> DownloadProgressEvent;

        /// <summary>
        /// These setters raise PropertyChanged only when the value changes under ordinal
        /// comparison.
        /// </summary>
        public string PathToExe
        {
            get
            {
                return _pathToExe;
            }
            private set
            {
                if (!string.Equals(_pathToExe, value, StringComparison.Ordinal))
                {
                    _pathToExe = value;
                    OnPropertyChanged("PathToExe");
                }
            }
        }

        public string PathToCachedFile
        {
            get
            {
                return _pathToCachedFile;
            }
            private set
            {
                if (!string.Equals(_pathToCachedFile, value, StringComparison.Ordinal))
                {
                    _pathToCachedFile = value;
                    OnPropertyChanged("PathToCachedFile");
                }
            }
        }

        /// <summary>
        /// The request whose callback is still honoured; it is cleared on completion or cancel.
        /// </summary>
        private HttpWebRequest CurrentDownloadRequest
        {
            get
            {
                return _currentDownloadRequest;
            }
            set
            {
                if (!Object.Equals(_currentDownloadRequest, value))
                {
                    _currentDownloadRequest = value;
                    OnPropertyChanged("CurrentDownloadRequest");
                }
            }
        }

        /// <summary>
        /// Leaves both paths null, so the file methods fail into their catch blocks.
        /// </summary>
        public LauncherWindowViewModel()
        {

        }

        public LauncherWindowViewModel(string pathToExe, string pathToCache)
        {
            PathToExe = pathToExe;
            PathToCachedFile = pathToCache;
        }

        /// <summary>
        /// Returns true after replacing the run exe with a byte copy of the cache; otherwise it
        /// raises CacheCopyFailed and returns false.
        /// </summary>
        public bool CopyReefToRunLocation()
        {
            try
            {
                // The cache is opened first, so a missing or locked cache fails before the
                // existing exe is deleted.
                using (FileStream sourceStream = File.OpenRead(PathToCachedFile))
                {
                    FileInfo exeInfo = new FileInfo(PathToExe);
                    try
                    {
                        // A delete that fails, for example while the exe is running, has its own
                        // catch but gives the same message.
                        if (File.Exists(PathToExe))
                        {
                            File.Delete(PathToExe);
                        }
                    }
                    catch (Exception)
                    {
                        if (CacheCopyFailed != null)
                        {
                            CacheCopyFailed("A problem prevented REEF from launching. Check that the program is not already in use and try again.");
                        }
                        return false;
                    }

                    // Creates the client folder on first launch and does nothing if it already
                    // exists.
                    Directory.CreateDirectory(exeInfo.Directory.FullName);

                    using (FileStream destStream = File.Create(PathToExe))
                    {
                        sourceStream.CopyTo(destStream);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                if (CacheCopyFailed != null)
                {
                    CacheCopyFailed("A problem prevented REEF from launching. Check that the program is not already in use and try again.");
                }
                return false;
            }
        }

        /// <summary>
        /// Returns null when the file is missing or unreadable, which callers treat as no cached
        /// build.
        /// </summary>
        public FileVersionInfo CachedReefFileInfo()
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(PathToCachedFile);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public void CheckReefState()
        {
            // Captured on the calling thread, here the UI thread, so the server request below runs
            // there. CurrentDispatcher on the worker would create a new dispatcher with no message
            // loop.
            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            Thread workerThread = new Thread(delegate()
            {
                FileVersionInfo cachedFileVersion = CachedReefFileInfo();

                string hash = null;
                // Only a file with readable version info is hashed. Any hashing error leaves hash
                // null, which then never matches the server hash.
                if (cachedFileVersion != null)
                {
                    byte[] hashValue;
                    try
                    {
                        using (MD5 md5 = MD5.Create())
                        {
                            using (FileStream fileStream = File.OpenRead(PathToCachedFile))
                            {
                                hashValue = md5.ComputeHash(fileStream);
                            }
                        }

                        if (hashValue != null)
                        {
                            StringBuilder sb = new StringBuilder();
                            // MD5 gives 16 bytes, each written as two uppercase hex digits (0x0A
                            // becomes 0A), so the hash has 32 characters; HashMatches uses the
                            // same format.
                            foreach (byte b in hashValue)
                            {
                                sb.Append(b.ToString("X2"));
                            }

                            hash = sb.ToString();
                        }
                    }
                    catch (Exception)
                    {

                    }
                }

                string reefVersion = UtilityHelper.ReefVersionString(cachedFileVersion);
                // An empty string is sent when nothing is cached and is turned back into null for
                // UpdateAvailableEvent.
                if (reefVersion == null)
                {
                    reefVersion = "";
                }

                dispatcher.Invoke(() =>
                {
                    DependencyResolver.Instance.UncredentialedRestApi.RequestUpdateInfo(reefVersion, new NetworkRequestCallback<ReefVersionInfo>((reefVersionInfo, err, payload) =>
                        {
                            if(err == null)
                            {
                                // A case-insensitive match of the cached file's hash with the
                                // server's means the cache is current; any other successful
                                // answer, including a null server hash, is treated as an update.
                                if(reefVersionInfo != null && reefVersionInfo.reefWinLauncherHash != null && string.Compare(hash, reefVersionInfo.reefWinLauncherHash, true) == 0)
                                {
                                    if(ReefCachedEvent != null)
                                    {
                                        ReefCachedEvent(reefVersionInfo.version);
                                    }
                                }
                                else if(UpdateAvailableEvent != null)
                                {
                                    UpdateAvailableEvent(reefVersionInfo, reefVersion.Length == 0 ? null : reefVersion);
                                }
                            }
                            else if(UpdateCheckErrorEvent != null)
                            {
                                // The window treats this event as fatal.
                                UpdateCheckErrorEvent("A problem prevented REEF from launching. Check your internet connection and try again.");
                            }
                        }));
                });
            });
            workerThread.Start();
        }

        /// <summary>
        /// Raises DownloadStartedEvent at once, before the version info is checked, so a missing
        /// URL shows as a start followed by DownloadFailed.
        /// </summary>
        public void DownloadUpdate(ReefVersionInfo reefVersionInfo)
        {
            if (DownloadStartedEvent != null)
            {
                DownloadStartedEvent();
            }

            Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
            // The lambda's second argument is passed as the handler's current bytes and its first
            // as the total, and the call is marshalled to the captured dispatcher.
            Action<long, long> progressUpdater = new Action<long, long>((totalBytes, bytesProcessed) =>
            {
                if (DownloadProgressEvent != null)
                {
                    dispatcher.Invoke(DownloadProgressEvent, bytesProcessed, totalBytes);
                }
            });

            HttpWebRequest request = null;
            // Runs when DownloadFile completes. request is the local assigned below, and it is
            // compared with CurrentDownloadRequest to drop results that are no longer wanted.
            NetworkRequestCallback<byte[]> netReqCallback = new NetworkRequestCallback<byte[]>((bytes, err, payload) =>
            {
                // A cancelled download still ends here: Abort() does not stop a running synchronous request on .NET.
                if (request != CurrentDownloadRequest)
                {
                    // This also drops the result of a request replaced by a later DownloadUpdate.
                    return;
                }

                // Cleared before handling, so a later CancelDownload does not abort a finished
                // request.
                CurrentDownloadRequest = null;

                if (err == null)
                {
                    try
                    {
                        // The bytes are checked against the expected MD5 before writing, so a bad
                        // or truncated download never replaces the cache.
                        if (bytes == null || !HashMatches(bytes, reefVersionInfo.reefWinLauncherHash))
                        {
                            if (DownloadFailed != null)
                            {
                                DownloadFailed("A problem prevented REEF from downloading.");
                            }
                            return;
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(PathToCachedFile));
                        // FileMode.Create truncates any existing cache file.
                        using (var fs = new FileStream(PathToCachedFile, FileMode.Create, FileAccess.Write))
                        {
                            fs.Write(bytes, 0, bytes.Length);
                        }
                    }
                    catch (Exception)
                    {
                        if (DownloadFailed != null)
                        {
                            DownloadFailed("A problem prevented REEF from downloading.");
                        }
                        return;
                    }

                    // Raised outside the try, so an exception from the launch handler is not
                    // reported as a download failure.
                    if (ReefCachedEvent != null)
                    {
                        ReefCachedEvent(reefVersionInfo.version);
                    }
                }
                else
                {
                    if (DownloadFailed != null)
                    {
                        DownloadFailed("A problem prevented REEF from downloading.");
                    }
                }
            });

            // Checked after the callback is built but before any request is made.
            if (reefVersionInfo == null || reefVersionInfo.reefWinLauncherURL == null)
            {
                if (DownloadFailed != null)
                {
                    DownloadFailed("A problem prevented REEF from downloading.");
                }
                return;
            }

            // The chained assignment sets both the local the callback compares and the tracked
            // request.
            CurrentDownloadRequest = request = DependencyResolver.Instance.UncredentialedRestApi.DownloadFile(reefVersionInfo.reefWinLauncherURL, progressUpdater, netReqCallback);
        }

        /// <summary>
        /// Returns false for a null expected hash; otherwise it hashes the data with MD5 and
        /// compares the uppercase hex form ignoring case.
        /// </summary>
        private static bool HashMatches(byte[] data, string expectedHash)
        {
            if (expectedHash == null)
            {
                return false;
            }

            byte[] hashValue;
            using (MD5 md5 = MD5.Create())
            {
                hashValue = md5.ComputeHash(data);
            }

            StringBuilder sb = new StringBuilder();
            foreach (byte b in hashValue)
            {
                sb.Append(b.ToString("X2"));
            }

            return string.Compare(sb.ToString(), expectedHash, true) == 0;
        }

        /// <summary>
        /// Clears the tracked request before aborting, so the callback sees a mismatch and drops
        /// the result; with no download running it does nothing.
        /// </summary>
        public void CancelDownload()
        {
            HttpWebRequest req = CurrentDownloadRequest;
            CurrentDownloadRequest = null;
            if (req != null)
            {
                req.Abort();
            }
        }

        #region INotifyPropertyChanged Implementation

        /// <summary>
        /// Keeps the event's backing field out of serialization.
        /// </summary>
        [field: NonSerializedAttribute()]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copied to a local, so a handler removed between the null check and the call cannot
            // cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private string _pathToExe;
        private string _pathToCachedFile;
        private HttpWebRequest _currentDownloadRequest;
    }
}
