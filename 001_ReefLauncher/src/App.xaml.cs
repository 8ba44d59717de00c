/*
 * Keeps the launcher to one running instance through a named mutex; the Startup handler
 * initializes the shared API resolver and points the Reef client at the server and SSL setting
 * from user settings.
 */
using System.Threading;
using System.Windows;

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
            Reef.App.SetServer(Settings.Default.Default_Server, Settings.Default.Use_SSL);
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            bool createdNew;

            // The mutex is owned by this process from creation, and the field keeps it referenced
            // while the app runs, so a second launch gets createdNew false.
            myMutex = new Mutex(true, "ReefLauncherApplication", out createdNew);

            if (!createdNew)
            {
                MessageBox.Show("REEF Launcher is already running. Exit the launcher and try again.");
                App.Current.Shutdown();
            }
        }
    }
}
