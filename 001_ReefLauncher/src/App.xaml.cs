using System.Threading;
using System.Windows;

using Reef;
using ReefLauncher.Properties;
using ReefLauncher.Services;

namespace ReefLauncher
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private Mutex myMutex;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            DependencyResolver.Instance.Initialize();
            SetupConfiguration();
        }

        private void SetupConfiguration()
        {
            if (!string.IsNullOrEmpty(Settings.Default.Default_Server))
            {
                string serverName = Settings.Default.Default_Server.ToUpper();
                bool useSSL = Settings.Default.Use_SSL;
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

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            bool ret;

            myMutex = new Mutex(true, "ReefLauncherApplication", out ret);

            if (!ret)
            {
                MessageBox.Show("REEF Launcher is already running. Exit the launcher and try again.");
                App.Current.Shutdown();
            }
        }
    }
}
