/*
 * Runs the program's startup and shutdown. On startup it first claims a named pipe so only one
 * copy runs; a later start just signals the running copy to bring its login window forward, then
 * exits. It then decodes the launcher argument into Args, starts services, logging and server
 * selection, and asks the server for update info. The reply either goes straight to login and the
 * gateway worker, or shows an update window whose closing leads to the same two steps. On exit it
 * stops the gateway worker and writes and runs a batch script that ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Net;
using System.Diagnostics;
using Reef.Properties;
using ReefUI.Windows;
using ReefClientAPI.Services;
using ReefClientAPI.FacilitatorApi.Interfaces;
using Reef.Services;
using Reef.Utilities;
using ReefClientAPI.Services.Implementations;
using System.Windows.Controls;

namespace Reef
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App: Application
    {
        private SplashWindow splashWindow;
        private SoftwareUpdateWindow softwareUpdateWindow;
        private LoginWindow loginWindow;
        private static Reef.Gateway.Client gatewayClient;
        /// <summary>
        /// Filled in Application_Startup from the launcher argument and empty until then; only
        /// LAUNCHER_FLAG_KEY and WEB_ARGS_KEY are read from it.
        /// </summary>
        public Dictionary<string, string> Args = new Dictionary<string, string>();
        /// <summary>
        /// Every copy of the program uses this same name, which is how a later start finds the copy
        /// that already owns the pipe.
        /// </summary>
        const string RECEIVE_PIPE_NAME = "REEF_Pipe";
        public const string LAUNCHER_ARG_PREFIX = "-launcherArgs=";
        public const string WEB_ARGS_KEY = "webArgs";
        public const string LAUNCHER_FLAG_KEY = "launcherFlag";   

        /**
        *   Encode all of the passed in launcher args to be pass to child reef process.
        */
        public static string EncodeLauncherArgs(Dictionary<string, string> args)
        {
            // Example: {a:1, b:2} builds "-launcherArgs=a:1;b:2;" and then loses its last ';'. A
            // null or empty dictionary returns "", because the prefix is added only when there is
            // at least one entry.
            string encodedArgs = "";
            if(args == null)
                return encodedArgs;
            
            if (args.Count > 0)
                encodedArgs += LAUNCHER_ARG_PREFIX;

            // Keys and values must not contain ':' or ';', because DecodeLauncherArgs splits on
            // these characters.
            foreach (KeyValuePair<string, string> keyValue in args)
                encodedArgs += keyValue.Key + ":" + keyValue.Value + ";";

            // With at least one entry the string ends in ';', so this drops the trailing
            // separator.
            if (encodedArgs.Length > 0)
                encodedArgs = encodedArgs.Remove(encodedArgs.Length - 1, 1);

            return encodedArgs;
        }

        /**
        *   Decode the given launcher args into a format that our application easily can 
        *   understand. The args will be stored inside of a Dictionary<string, string> and 
        *   then return the Dictionary.
        */
        public static Dictionary<string, string> DecodeLauncherArgs(string args)
        {
            var decodedArgs = new Dictionary<string, string>();

            // args must not be null. Application_Startup passes "" when no argument matches, and
            // any string without the prefix gives an empty dictionary.
            if(!args.StartsWith(LAUNCHER_ARG_PREFIX))
                return decodedArgs;
            
            args = args.Remove(0, LAUNCHER_ARG_PREFIX.Length);

            var argArray = args.Split(';');

            foreach (string arg in argArray)
            {
                var argKeyAndValue = arg.Split(':');
                // A piece that does not split into exactly two parts is dropped, such as an empty
                // piece or a value holding ':'. For a repeated key, the last value wins. Example:
                // "-launcherArgs=a:1;b:2" decodes to {a:1, b:2}.
                if (argKeyAndValue.Length == 2)
                    decodedArgs[argKeyAndValue[0]] = argKeyAndValue[1];
            }

            return decodedArgs;
        }

        /// <summary>
        /// Assigning closes the current splash window, if any, and shows the new one, so assigning
        /// null just closes it.
        /// </summary>
        private SplashWindow SplashWindow
        {
            get { return splashWindow; }
            set
            {
                if (splashWindow != null)
                    splashWindow.Close();

                splashWindow = value;

                if (splashWindow != null)
                    splashWindow.Show();
            }
        }

        /// <summary>
        /// Handlers move from the old window to the new one, so a replaced window no longer drives
        /// the app. Setting null also detaches Closing, which lets UpdateWindowClosing clear this
        /// property without being called again.
        /// </summary>
        private SoftwareUpdateWindow SoftwareUpdateWindow
        {
            get { return softwareUpdateWindow; }
            set
            {
                if (softwareUpdateWindow != null)
                {
                    softwareUpdateWindow.DownloadNowEvent -= DownloadNowEvent;
                    softwareUpdateWindow.Closing -= UpdateWindowClosing;
                    softwareUpdateWindow.CloseProgramEvent -= CloseProgramEvent;
                    softwareUpdateWindow.SkipOptionalUpdateEvent -= SkipOptionalUpdateEvent;
                    softwareUpdateWindow.RemindMeLaterEvent -= RemindMeLaterEvent;
                }

                softwareUpdateWindow = value;

                if (softwareUpdateWindow != null)
                {
                    softwareUpdateWindow.DownloadNowEvent += DownloadNowEvent;
                    softwareUpdateWindow.Closing += UpdateWindowClosing;
                    softwareUpdateWindow.CloseProgramEvent += CloseProgramEvent;
                    softwareUpdateWindow.SkipOptionalUpdateEvent += SkipOptionalUpdateEvent;
                    softwareUpdateWindow.RemindMeLaterEvent += RemindMeLaterEvent;
                    softwareUpdateWindow.Show();
                }
            }
        }

        /// <summary>
        /// Does not close a previous login window. A new one is shown and its email box focused
        /// first, and only then is its view model initialized.
        /// </summary>
        public LoginWindow LoginWindow
        {
            get { return loginWindow; }
            set
            {
                loginWindow = value;

                if (loginWindow != null)
                {
                    loginWindow.ShowAndReset();
                    loginWindow.Initialize();
                }
            }
        }

        /// <summary>
        /// Created on first access and then shared through the static field by every caller.
        /// </summary>
        public static Reef.Gateway.Client GatewayClient
        {
            get
            {
                if (gatewayClient == null)
                    gatewayClient = new Reef.Gateway.Client();

                return gatewayClient;
            }
        }

        private void SetupLogger()
        {
            // Logs go to the data folder under the app folder; SendLogsAsync is started here and
            // not awaited.
            EventLogger.Logger.LogPath = CredentialsCache.APP_FOLDER_PATH + "/data/";
            EventLogger.Logger.SendLogsAsync();
        }

        private void SetupConfiguration()
        {
            // This is for developers to be able to set the server for what ever they want.
            SetServer(Settings.Default.Default_Server, Settings.Default.Use_SSL);

            // Runs after SetServer, so the client type is registered once the server choice is
            // made.
            RestRequestService.initClientType(ReefAppInfo.AppVersionWithBuildNumber);
        }

        /// <summary>
        /// Points ServerPath at the server named by the Default_Server setting (the launcher's too).
        /// </summary>
        public static void SetServer(string defaultServer, bool useSSL)
        {
            // A null, empty or unrecognized name leaves ServerPath as it was. ToUpper makes the
            // match case-insensitive, so "qa" selects QA.
            if (!string.IsNullOrEmpty(defaultServer))
            {
                string serverName = defaultServer.ToUpper();
                switch (serverName)
                {
                    case "DEV":    ServerPath.SetDev(useSSL);           break;
                    case "QA":     ServerPath.SetQA(useSSL);            break;
                    case "BETA":   ServerPath.SetBeta(useSSL);          break;
                    case "PROD":   ServerPath.SetProduction(useSSL);    break;
                    case "LOCAL":  ServerPath.SetLocal(useSSL);         break;
                }
            }
        }

        private void CheckForUpdate()
        {
            // The continuation used on every path that does not show the update window: login
            // first, then the gateway worker.
            Action skipUpdater = () =>
            {
                CheckAutoLogin();
                SetupClickerGateway();
            };
    
            // Do not run the updater in the following use cases:
            if (this.Args.ContainsKey(LAUNCHER_FLAG_KEY))
            {
                skipUpdater();
                return;
            }

            // Else continue to run updater..
            this.SplashWindow = new SplashWindow(ReefAppInfo.AppVersion, ReefAppInfo.Copyright);

            // Runs when RequestUpdateInfo completes, and chooses between failing, going straight
            // to login, or showing the update window.
            ReefClientAPI.Services.Implementations.NetworkRequestCallback<ReefVersionInfo> networkRequestCallback = null;

            IFacilitatorUncredentialedApi rest = DependencyResolver.Instance.UncredentialedRestApi;
            string version = ReefAppInfo.AppVersion;
            if (networkRequestCallback == null)
                networkRequestCallback = new NetworkRequestCallback<ReefVersionInfo>((ReefVersionInfo updateVersion, Exception err, IReefEventLogNetworkErrorPayload payload) =>
                {
                    // On a network error the payload is logged and the splash window loses Topmost
                    // so the error dialog is not hidden behind it. The splash window is then
                    // closed and the app shuts down.
                    if (err != null)
                    {
                        payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        EventLogger.Logger.LogEventPayload(payload);

                        this.SplashWindow.Topmost = false;
                        ErrorMessage.Show(new Exception("A problem prevented REEF from launching. Check your internet connection and try again."), "Connection Error");
                        this.SplashWindow = null;
                        Application.Current.Shutdown();
                        return;
                    }

                    this.SplashWindow = null;

                    // The Test_Update settings replace the reported version and its optional flag,
                    // so the update window can be tried out against any version.
                    if ( Settings.Default.Test_Update )
                    {
                        updateVersion.version = Settings.Default.Test_Update_Version;
                        updateVersion.optional = ! Settings.Default.Test_Update_Is_Required;
                    }

                    // When the running version compares greater than or equal to the offered
                    // version, no update window is shown.
                    if ( ReefVersionInfo.computeVersionCompare( ReefAppInfo.AppVersion ) >= ReefVersionInfo.computeVersionCompare( updateVersion.version ) )
                    {
                        skipUpdater();
                        return;
                    }

                    if (updateVersion.optional)
                    {
                        // An optional update is skipped while the reminder date lies ahead, which
                        // RemindMeLaterEvent sets to one day out, or when it is the version the
                        // user chose to skip. A required update always reaches the window.
                        if (Settings.Default.UpdateReminderDate > DateTime.Now || updateVersion.version == Settings.Default.IgnoreOptionalVersion)
                        {
                            skipUpdater();
                            return;
                        }
                    }

                    bool testingRequiredUpdateVersion = Settings.Default.Test_Update && Settings.Default.Test_Update_Is_Required;
                    this.SoftwareUpdateWindow = new SoftwareUpdateWindow(updateVersion, ReefAppInfo.AppVersion, SoftwareUpdateWindow.WindowMode.STAND_ALONE_MODE, testingRequiredUpdateVersion);                
                });

            rest.RequestUpdateInfo( version, networkRequestCallback );
        }

        private void DownloadNowEvent(ReefVersionInfo reefVersionInfo)
        {
            // UseShellExecute lets the shell open the URL with its default handler.
            Process.Start(new ProcessStartInfo(reefVersionInfo.downloadURL) { UseShellExecute = true });
        }

        private void UpdateWindowClosing(object sender, CancelEventArgs e)
        {
            // However the update window is closed, clearing the property detaches its handlers,
            // and startup then goes on to login and the gateway.
            SoftwareUpdateWindow = null;
            CheckAutoLogin();
            SetupClickerGateway();
        }

        private void CloseProgramEvent()
        {
            Application.Current.Shutdown();
        }

        private void SkipOptionalUpdateEvent(ReefVersionInfo reefVersionInfo)
        {
            // Saved so that the next start's version check skips this optional version.
            Settings.Default.IgnoreOptionalVersion = reefVersionInfo.version;
            Settings.Default.Save();
        }

        private void RemindMeLaterEvent()
        {
            // Saved so optional updates stay hidden on later starts for the next 24 hours.
            Settings.Default.UpdateReminderDate = DateTime.Now.AddDays(1);
            Settings.Default.Save();
        }

        private void CheckAutoLogin()
        {
            // A login token from the web launch service takes priority over the saved remember-me
            // choice.
            Guid? loginTokenValue = DependencyResolver.Instance.WebLaunchService.ConsumeLoginToken();
            if (loginTokenValue.HasValue)
            {
                this.LoginWindow = new LoginWindow(loginTokenValue.Value);
                return;
            }

            bool rememberMe = Settings.Default.RememberMeCheckBox;
            this.LoginWindow = new LoginWindow(rememberMe);
        }

        private void SetupClickerGateway()
        {
            // Records the thread that calls this method as the gateway client's main thread,
            // before the worker starts.
            Gateway.Client.MainThread = System.Threading.Thread.CurrentThread;

            // The gateway's device event handling runs on a background worker. Cancellation
            // support lets OnExit call CancelAsync.
            gatewayWorker = new BackgroundWorker();
            gatewayWorker.DoWork += GatewayClient.DeviceEventHandlers;
            gatewayWorker.WorkerSupportsCancellation = true;
            gatewayWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Null until SetupClickerGateway runs, and OnExit checks it to tell whether the gateway
        /// was started.
        /// </summary>
        private BackgroundWorker gatewayWorker;

        /**
        *   One program at a time: when another start already owns RECEIVE_PIPE_NAME, connect to
        *   it (that brings its login window forward) and return false. Otherwise own the pipe while
        *   this program runs, and call Activate on the UI thread for each start that connects.
        */
        private bool ListenForLaterStarts()
        {
            NamedPipeServerStream receivePipe;
            try
            {
                // At most one server instance is allowed, so creating the pipe throws IOException
                // when another copy already owns it.
                receivePipe = new NamedPipeServerStream(RECEIVE_PIPE_NAME, PipeDirection.In, 1);
            }
            catch (IOException)
            {
                // Connecting signals the running copy. A timeout after one second is ignored, and
                // this start still reports false.
                using (var sendPipe = new NamedPipeClientStream(".", RECEIVE_PIPE_NAME, PipeDirection.Out))
                {
                    try { sendPipe.Connect(1000); }
                    catch (TimeoutException) { }
                }
                return false;
            }

            // Each connection posts Activate to the UI dispatcher and then disconnects so the pipe
            // can accept the next start. As a background thread, it does not keep the process
            // alive.
            var listener = new System.Threading.Thread(() =>
            {
                while (true)
                {
                    receivePipe.WaitForConnection();
                    Dispatcher.BeginInvoke(new Action(Activate));
                    receivePipe.Disconnect();
                }
            });
            listener.IsBackground = true;
            listener.Start();
            return true;
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // A second copy shuts down before reading arguments or starting any services.
            if (!ListenForLaterStarts())
            {
                Application.Current.Shutdown();
                return;
            }

            // The first argument carrying the prefix is decoded; when none does, "" gives an empty
            // Args.
            this.Args = DecodeLauncherArgs(e.Args.FirstOrDefault(arg => arg.StartsWith(LAUNCHER_ARG_PREFIX)) ?? "");
            // webArgs stays null when the launcher did not pass it.
            string webArgs = this.Args != null && this.Args.ContainsKey(WEB_ARGS_KEY) ? this.Args[WEB_ARGS_KEY] : null;

            //Initialize all of the services
            DependencyResolver.Instance.Initialize(webArgs);  //Grab the web arguments
            
            // Allows up to 10 concurrent HTTP connections per host.
            ServicePointManager.DefaultConnectionLimit = 10;

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            // The logger and server are set up before CheckForUpdate, which makes the first server
            // request.
            this.SetupLogger();
            this.SetupConfiguration();
            this.CheckForUpdate();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Ending the log session and cancelling the worker happen only if the gateway was
            // started.
            if (gatewayWorker != null)
            {
                EventLogger.Logger.EndSession();
                gatewayWorker.CancelAsync();
            }

            GatewayClient.cleanup();

            KillProcess();
        }

        /**
        *   As we finalize the exit of REEF, write and start a batch script that
        *   kills this process, deletes the executable when it was started by the
        *   launcher, and then deletes itself.
        */
        private void KillProcess()
        {
            // The executable is kept unless the launcher started this copy. A
            // Stay_Alive_After_Exit of "true" or "false" (any case) overrides that choice, and any
            // other value leaves it.
            bool keepAssemblyFile = true;

            // Keep the executable unless it was started by the launcher.
            keepAssemblyFile = keepAssemblyFile && !this.Args.ContainsKey(LAUNCHER_FLAG_KEY);

            if (Reef.Properties.Settings.Default.Stay_Alive_After_Exit.ToLower() == "true")
                keepAssemblyFile = true;
            else if (Reef.Properties.Settings.Default.Stay_Alive_After_Exit.ToLower() == "false")
                keepAssemblyFile = false;

            string killBatFile = string.Empty;

            // Quoted so paths with spaces survive in the batch commands.
            string thisAssemblyFile = "\"" + Environment.ProcessPath + "\"";
            string cleanupReefFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\REEF Launcher\\";
            string cleanupReefFile = cleanupReefFolder + "cleanupReef.bat";
            string cleanupReefFileWithQuotes = "\"" + cleanupReefFile + "\"";
            try
            {
                // Kill Reef.
                Process thisProc = Process.GetCurrentProcess();
                // The script waits a second, force-kills this process by its PID, and waits again
                // before deleting the executable if required. Last, it deletes itself.
                killBatFile += "@ECHO OFF\n";
                killBatFile += "timeout 1 > nul\n";
                killBatFile += "Taskkill /F /PID " + thisProc.Id + "\n";

                // Try to delete Reef.
                if (!keepAssemblyFile)
                {
                    killBatFile += "timeout 1 > nul\n";
                    killBatFile += "del /F " + thisAssemblyFile + "\n";
                }

                // Delete the cleanup script itself.
                killBatFile += "del /F " + cleanupReefFileWithQuotes;

                // Create the cleanup directory if it does not already exist
                Directory.CreateDirectory(cleanupReefFolder);

                //Save out the file
                File.WriteAllText(cleanupReefFile, killBatFile);

                //Run the script we just created and kill this process
                ProcessStartInfo info = new ProcessStartInfo();
                // Runs the script without a shell or visible window.
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                info.FileName = cleanupReefFileWithQuotes;

                var p = new Process();
                p.StartInfo = info;

                // Failures to write or start the script are ignored, so the exit still goes ahead.
                try
                {
                    p.Start();
                }
                catch { }
            }
            catch (Exception)
            {
            }
        }

        void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // The exception is logged, then the same cleanup as a normal exit runs. OnExit does
            // not read its argument, so null is passed.
            Exception exception = e.ExceptionObject as Exception;
            ReefEventLogExceptionPayload payLoad = new ReefEventLogExceptionPayload(exception);
            EventLogger.Logger.LogEventPayload(payLoad);
            OnExit(null);
        }

        /// <summary>
        /// Posted by the pipe listener when a later start connects. It restores a minimized login
        /// window, activates it, and toggles Topmost to raise it above other windows before
        /// focusing it.
        /// </summary>
        public void Activate()
        {
            if(this.LoginWindow != null)
            {
                this.LoginWindow.WindowState = WindowState.Normal;
                this.LoginWindow.Activate();

                //setting z Order
                this.LoginWindow.Topmost = true;
                this.LoginWindow.Topmost = false;
                this.LoginWindow.Focus();
            }
        }
    }
}
