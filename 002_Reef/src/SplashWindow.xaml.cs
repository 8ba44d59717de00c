using System;
using System.Windows;

namespace Reef
{
	/// <summary>
	/// Interaction logic for SplashWindow.xaml
	/// </summary>
	public partial class SplashWindow : Window
	{
		private SplashWindowViewModel MyContext
		{
			get { return DataContext as SplashWindowViewModel; }
		}

		public SplashWindow(string version, string copyright)
		{
			InitializeComponent();

			this.MyContext.Version = version ?? "";
			this.MyContext.Copyright = copyright ?? "";
		}

		public void StartUpdate() { }

		public void UpdateDownloadProgress(int current, int total) { }
	}
}
