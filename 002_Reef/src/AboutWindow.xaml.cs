/*
 * Code-behind for a window that closes on its OK button and, when one of three named link elements
 * is pressed, opens the matching web page with the system's default handler.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;

namespace Reef
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        public AboutWindowViewModel MyContext { get { return (AboutWindowViewModel)DataContext; } }        

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Hyperlink_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is matched against the named link elements, so a press on any other
            // element opens nothing.
            if (sender.Equals(PrivacyPolicyLink))
            {	// Link to the Privacy Policy page
				// UseShellExecute lets the shell open the URL as a document rather than try to run
				// it as a program.
				Process.Start(new ProcessStartInfo(ServerPath.GET_HTTP_BASE() + "/portal/privacy-policy") { UseShellExecute = true });
            }
			else if (sender.Equals(TermsOfServiceLink))
			{	// Link to the Terms of Service page
				Process.Start(new ProcessStartInfo(ServerPath.GET_HTTP_BASE() + "/portal/terms-of-use") { UseShellExecute = true });
			}
            else if (sender.Equals(SupportLink))
            {	// Link to the support page
                Process.Start(new ProcessStartInfo("http://support.example/") { UseShellExecute = true });
            }
        }
    }
}
