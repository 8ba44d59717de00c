using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReefClientAPI.Services.Implementations;

namespace Reef
{
    /// <summary>
    /// Keeps the event log payloads of this run in a file under LogPath, one JSON entry per line,
    /// and sends the files of earlier runs to the event log server.
    /// </summary>
    public class EventLogger
    {
        public const string PAYLOAD_SESSION_TYPE_POLL = "poll";
        public const string PAYLOAD_SESSION_TYPE_QUIZ = "quiz";

        private const string LOG_FILE_PREFIX = "eventlog_";
        private const string LOG_FILE_EXTENSION = ".log";

        public static EventLogger Logger { get; } = new EventLogger();

        private readonly object fileLock = new object();
        private StreamWriter writer;
        private Guid logSessionId = Guid.NewGuid();

        /// <summary>Folder holding the log files.</summary>
        public string LogPath { get; set; }

        /// <summary>Signed in user, written with every entry.</summary>
        public Guid UserID { get; set; }

        private string CurrentLogFile
        {
            get { return Path.Combine(LogPath, LOG_FILE_PREFIX + logSessionId + LOG_FILE_EXTENSION); }
        }

        public void LogEventPayload(IReefEventLogPayload payload)
        {
            JObject entry = new JObject();
            entry["type"] = payload.PayloadType();
            entry["date"] = DateMillisecondsJsonConverter.ToMilliseconds(DateTime.Now);
            entry["logSessionId"] = logSessionId;
            entry["userId"] = UserID;
            entry["client"] = RestRequestService.ClientTypeStr;
            entry["payload"] = JObject.FromObject(payload);
            string line = entry.ToString(Formatting.None);

            Debug.WriteLine(line);
            lock (fileLock)
            {
                if (LogPath == null)
                    return;
                if (writer == null)
                {
                    Directory.CreateDirectory(LogPath);
                    writer = new StreamWriter(CurrentLogFile, true, new UTF8Encoding(false));
                }
                writer.WriteLine(line);
                writer.Flush();
            }
        }

        /// <summary>Trace of a request sent over a session socket (or its HTTP fallback).</summary>
        public void LogRequest(string method, string url, string[] resource)
        {
            Debug.WriteLine("REQUEST " + method + " " + (resource != null ? string.Join("/", resource) : url));
        }

        /// <summary>Closes this run's log file; the next SendLogsAsync sends it.</summary>
        public void EndSession()
        {
            lock (fileLock)
            {
                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }
                logSessionId = Guid.NewGuid();
            }
        }

        /// <summary>
        /// Sends each closed log file under LogPath to the event log server as a JSON array, and deletes the files the server accepted.
        /// </summary>
        public Task SendLogsAsync()
        {
            string logPath = LogPath;
            string currentFile;
            lock (fileLock)
            {
                currentFile = logPath == null ? null : CurrentLogFile;
            }

            return Task.Run(() =>
            {
                if (logPath == null || !Directory.Exists(logPath))
                    return;

                foreach (string file in Directory.GetFiles(logPath, LOG_FILE_PREFIX + "*" + LOG_FILE_EXTENSION))
                {
                    if (file == currentFile)
                        continue;
                    try
                    {
                        JArray events = new JArray();
                        foreach (string line in File.ReadAllLines(file))
                        {
                            if (line.Length > 0)
                                events.Add(JObject.Parse(line));
                        }

                        if (events.Count == 0 || SendLogs(events))
                            File.Delete(file);
                    }
                    catch (Exception e)
                    {
                        Debug.WriteLine("Event log not sent: " + e.Message);
                    }
                }
            });
        }

        private static bool SendLogs(JArray events)
        {
            string scheme = ServerPath.IsSecuredUsed ? "https://" : "http://";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(scheme + ServerPath.GET_EVENTLOG_SERVER_BASE() + "/events");
            request.Method = "POST";
            request.ContentType = "application/json; charset=UTF-8";
            request.Timeout = RestRequestService.DEFAULT_TIMEOUT_SEC * 1000;
            request.Headers["Client-Tag"] = RestRequestService.ClientTypeStr;

            byte[] body = Encoding.UTF8.GetBytes(events.ToString(Formatting.None));
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode / 100 == 2;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }
    }
}
