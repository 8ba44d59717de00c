/*
 * Runs the export workflow from choosing a format to saving the downloaded file, and tracks
 * combined download progress for binding. GetSupportedFormatsAndExport fetches the server's export
 * formats once and caches them in SupportedExports. It then hands off to Export, which filters the
 * formats, asks the user for a file through SaveDialog, and starts DownloadExport. Each running
 * download sits in a static bag. Progress and completion callbacks add and remove entries there
 * and call UpdateProgress, which sums bytes across all entries into DownloadInProgress,
 * ProgressIndeterminate and ProgressPercent.
 */
using ReefClientAPI.Services.Implementations;
using System;
using ReefClientAPI.FacilitatorApi;
using ReefClientAPI.Services;
using Reef.Services;
using ReefClientAPI;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Reef.Utilities;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Linq;

namespace Reef
{
    public sealed class ExportModel : ObservableValidationObject
    {
        /// <summary>
        /// Compared with an export's Category to route it to the gradebook endpoint instead of the
        /// general export call.
        /// </summary>
        private const string GRADEBOOK_CATEGORY = "gradebooks";
        /// <summary>
        /// Holds every download still running. UpdateProgress sums over this bag, and
        /// RemoveProgressDownload swaps in a new bag rather than taking items out.
        /// </summary>
        private static ConcurrentBag<ProgressDownload> currentDownloads = new ConcurrentBag<ProgressDownload>();
        private bool downloadInProgress;
        private bool progressIndeterminate;
        private static Object syncRoot = new Object();
        private static volatile ExportModel instance = new ExportModel();
        /// <summary>
        /// Holds a fraction from 0 to 1 rather than a percentage, as computed in UpdateProgress.
        /// </summary>
        private double progressPercent;
        private long totalBytes;
        private long totalProcessedBytes;

        private ExportModel()
        {
        }

        public List<ProgressDownload> SupportedExports { get; set; }

        public static ExportModel Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only when no instance exists yet, and
                // the check is repeated inside it.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new ExportModel();
                    }
                }

                return instance;
            }
        }

        public bool DownloadInProgress
        {
            get { return this.downloadInProgress; }
            private set
            {
                if (this.downloadInProgress != value)
                {
                    this.downloadInProgress = value;
                    this.OnPropertyChanged(() => this.DownloadInProgress);
                }
            }
        }

        public bool ProgressIndeterminate
        {
            get { return this.progressIndeterminate; }
            private set
            {
                if (this.progressIndeterminate != value)
                {
                    this.progressIndeterminate = value;
                    this.OnPropertyChanged(() => this.ProgressIndeterminate);
                }
            }
        }

        public double ProgressPercent
        {
            get { return this.progressPercent; }
            private set
            {
                if (this.progressPercent != value)
                {
                    this.progressPercent = value;
                    this.OnPropertyChanged(() => this.ProgressPercent);
                }
            }
        }

        /// <summary>
        /// Recomputed by UpdateProgress; unlike the progress flags, changes here raise no
        /// property-change notification.
        /// </summary>
        public long TotalBytes
        {
            get { return this.totalBytes; }
            set
            {
                if (this.totalBytes != value)
                {
                    this.totalBytes = value;
                }
            }
        }

        public long TotalProcessedBytes
        {
            get { return this.totalProcessedBytes; }
            set
            {
                if (this.totalProcessedBytes != value)
                {
                    this.totalProcessedBytes = value;
                }
            }
        }

        public void AddProgressDownload(ProgressDownload download)
        {
            // Setting the flag and then recalculating makes the progress bar appear straight away,
            // even before the first byte count arrives.
            ExportModel.currentDownloads.Add(download);
            this.DownloadInProgress = true;
            this.UpdateProgress();
        }

        public void RemoveProgressDownload(ProgressDownload download)
        {
            // Rebuilds the bag without every entry that compares unequal to download under !=.
            // Removing a download that was never added leaves the contents unchanged, but progress
            // is still recomputed.
            ExportModel.currentDownloads = new ConcurrentBag<ProgressDownload>(ExportModel.currentDownloads.Where(x => x != download));
            if (ExportModel.currentDownloads.IsEmpty)
            {
                this.DownloadInProgress = false;
            }
            this.UpdateProgress();
        }

        public void RemoveAllProgressDownloads()
        {
            // Takes entries one at a time until the bag is empty; the taken items are discarded.
            while (!ExportModel.currentDownloads.IsEmpty)
            {
                ProgressDownload download = ExportModel.currentDownloads.FirstOrDefault();
                ExportModel.currentDownloads.TryTake(out download);
            }
            this.DownloadInProgress = false;
            this.UpdateProgress();
        }

        public void UpdateProgress()
        {
            // Totals are reset and then accumulated straight into the fields. Example: downloads
            // of 100 bytes with 50 processed and 300 with 100 processed give 150 / 400 = 0.375.
            TotalBytes = 0;
            TotalProcessedBytes = 0;

            foreach (ProgressDownload download in ExportModel.currentDownloads)
            {
                totalBytes += download.Bytes;
                totalProcessedBytes += download.BytesProcessed;
            }

            // With no downloads, or none reporting a size yet, the total is 0. The bar then
            // switches to indeterminate instead of dividing by zero.
            if (TotalBytes > 0L)
            {
                ProgressIndeterminate = false;
                ProgressPercent = (double)TotalProcessedBytes / TotalBytes;
            }
            else
            {
                ProgressPercent = 0;
                ProgressIndeterminate = true;
            }

        }

        private void DownloadExport(ProgressDownload export, Guid courseId, List<Guid> sessionIds, DateTime sessionStartDate)
        {
            // Rejects a missing export or an empty session list before any request is made or any
            // progress is registered.
            if (sessionIds == null || sessionIds.Count < 1 || export == null)
            {
                ErrorMessage.Show("Export failed, Please check your network connection.", "Export error");
                return;
            }

            // Prepare the method that will be called when the download progress changes

            Action<long, long> progress =
                (bytes, bytesProcessed) =>
                {
                    // Stores the latest counts on this download's own entry, so the shared total
                    // in UpdateProgress covers all concurrent downloads.
                    export.Bytes = bytes;
                    export.BytesProcessed = bytesProcessed;
                    UpdateProgress();
                };

            // Prepare the methold that will get called once the download is complete

            NetworkRequestCallback<byte[]> completed =
                (result, error, eventPayload) =>
                {
                    // Unregistered first, so the progress indicator stops whether the download
                    // failed or the save below throws.
                    this.RemoveProgressDownload(export);
                    
                    if (error != null)
                    {
                        ReefEventLogExceptionPayload payload = new ReefEventLogExceptionPayload(error);
                        EventLogger.Logger.LogEventPayload(payload);
                        ErrorMessage.Show(error, "Export error");
                        return;
                    }

                    FileStream stream = null;
                    try
                    {
                        // Save the file to disk
                        stream = File.Open(export.FileName, FileMode.Create);
                        // FileMode.Create overwrites any existing file at the chosen path with the
                        // downloaded bytes.
                        stream.Write(result, 0, result.Length);

                        // Open windows explorer
                        string dir = Path.GetDirectoryName(export.FileName);
                        // The /select, switch opens Explorer on the containing folder with the new
                        // file highlighted.
                        Process.Start("explorer.exe", "/select," + export.FileName); //open windows explorer with file selected
                    }
                    catch (Exception ex)
                    {
                        ReefEventLogExceptionPayload payload = new ReefEventLogExceptionPayload(ex);
                        EventLogger.Logger.LogEventPayload(payload);
                        ErrorMessage.Show(ex, "Export error");
                    }
                    finally
                    {
                        // Closes the file even when writing fails or Explorer cannot be started.
                        if (stream != null)
                            stream.Close();
                    }
                };

            // Download the file

            this.AddProgressDownload(export);

            // Gradebook exports use only the first session id, the session start date and the file
            // extension. Every other export sends the whole export, the course and the full
            // session list.
            if (GRADEBOOK_CATEGORY.Equals(export.Category))
            {
                DependencyResolver.Instance.CredentialedRestApi.ExportGradebook(sessionIds.ElementAt(0), sessionStartDate, export.Extension, progress, completed);
                return;
            }

            DependencyResolver.Instance.CredentialedRestApi.Export(export, courseId, sessionIds, progress, completed);
        }


        private void Export(string[] exportFilters, string defaultFileName, Guid courseId, List<Guid> sessionIds, DateTime sessionStartDate)
        {
            // Narrows the cached formats to those matching the caller's filters before they are
            // offered in the save dialog.
            List<ProgressDownload> exports = ProgressDownload.FilterExportList(this.SupportedExports, exportFilters);

            ProgressDownload export = this.SaveDialog(exports, defaultFileName);
            if (export != null)
            {
                this.DownloadExport(export, courseId, sessionIds, sessionStartDate);
            }
        }

        public void GetSupportedFormatsAndExport(string[] exportFilters, string defaultFileName, Guid courseId, List<Guid> sessionIds, DateTime sessionStartDate)
        {
            // Formats are fetched only while nothing is cached. A failed or empty response leaves
            // SupportedExports null, so the next call asks the server again.
            if (this.SupportedExports == null)
            {
                DependencyResolver.Instance.CredentialedRestApi.GetExportFormats
                    (
                        (result, error, eventPayload) =>
                        {
                            if (error != null)
                            {
                                ErrorMessage.Show(error, "Export error");
                                return;
                            }

                            if (result == null)
                            {
                                ErrorMessage.Show("Could not retrieve supported export formats from server, Please check your network connection.", "Export error");
                                return;
                            }

                            this.SupportedExports = result;
                            // The export continues inside the callback, because the formats are
                            // only known once the request completes.
                            this.Export(exportFilters, defaultFileName, courseId, sessionIds, sessionStartDate);
                        }
                    );
            }
            else
            {
                this.Export(exportFilters, defaultFileName, courseId, sessionIds, sessionStartDate);
            }
        }

        private ProgressDownload SaveDialog(List<ProgressDownload> exports, string defaultFileName)
        {
            ProgressDownload selected = null;

            // Validate the export list

            if (exports == null || exports.Count < 1 || defaultFileName == null)
            {
                ErrorMessage.Show("Export failed", "Export error");
                return selected;
            }

            // Only exports with a description and an extension are offered, so FilterIndex counts in this list
            exports = exports.Where(x => x.Description != null && x.Extension != null).ToList();

            // Build the filter string, ie, "Excel file (.xlsx)|*.xlsx|Text file (.txt)|*.txt|Comma-separated values file (.csv)|*.csv|Tab-delimited file (.txt)|*.txt"

            StringBuilder filters = new StringBuilder();
            // Every entry has already passed the filter above, so the separator goes before all
            // entries except the first, matching FilterIndex positions.
            for (int i = 0, n = exports.Count; i < n; i++)
            {
                ProgressDownload export = exports.ElementAt(i);
                if (export.Description != null && export.Extension != null)
                {
                    if (i != 0)
                    {
                        filters.Append("|");
                    }
                    filters.Append(export.Description + "|*." + export.Extension);
                }
            }

            // Show the save dialog

            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.AddExtension = true;
            // Used when the typed name has no extension. The format-specific extension is added
            // afterwards if it still differs.
            saveFileDialog.DefaultExt = ".csv";
            saveFileDialog.Filter = filters.ToString();

            // Slashes and backslashes become hyphens so the suggested name is not read as a path.
            // For example, "Bio 101/Quiz 2" becomes "Bio 101-Quiz 2".
            defaultFileName = Regex.Replace(defaultFileName, @"[\\/]", "-");
            saveFileDialog.FileName = defaultFileName;

            bool? dialogResult = saveFileDialog.ShowDialog();

            // If the user selected a file name then return the export that they chose, otherwise return null

            if (dialogResult == true && saveFileDialog.FilterIndex > 0 && saveFileDialog.FilterIndex <= exports.Count)
            {
                ProgressDownload download = exports.ElementAt(saveFileDialog.FilterIndex - 1);
                if (download != null)
                {
                    // Cloned so the chosen file name is set on a copy and not on the entry cached
                    // in SupportedExports.
                    selected = download.Clone();
                    selected.FileName = saveFileDialog.FileName;

                    // If the filename extension does not match the selected export type then append the expected extension

                    if (Path.GetExtension(selected.FileName).ToLower() != "." + selected.Extension.ToLower())
                    {
                        selected.FileName = selected.FileName + "." + selected.Extension;
                    }
                }
            }

            return selected;
        }
    }
}
