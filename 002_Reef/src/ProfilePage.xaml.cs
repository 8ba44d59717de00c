/*
 * Code-behind for a profile page whose DataContext is a ProfileModel. When the model is replaced,
 * it moves the institution-region error subscription to the new model and disposes the old one. It
 * also opens an external site for changing the picture and forwards edit clicks to EditProfile
 * subscribers.
 */
namespace Reef
{
	using System;
	using System.Windows;

	using Reef.Utilities;

	/// <summary>
	/// Interaction logic for ProfilePage.xaml
	/// </summary>
	public partial class ProfilePage : DashboardPageBaseAbstract
	{
		private const string GRAVATAR_URL = "http://en.gravatar.com/";

		private ProfileModel MyContext
		{
			get
			{
				return (ProfileModel)this.DataContext;
			}
		}

		/// <summary>
		/// Default constructor for WPF viewer support.
		/// </summary>
		public ProfilePage()
		{
			this.InitializeComponent();
		}

		public ProfilePage(DashboardViewModel parent)
			: this()
		{
			// Relies on InitializeComponent having already given the page a ProfileModel
			// DataContext; otherwise the cast in MyContext fails.
			this.MyContext.ParentModel = parent;
		}

		private void ProfilePageDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			ProfileModel oldValue = (ProfileModel)e.OldValue;
			ProfileModel newValue = (ProfileModel)e.NewValue;

			if (oldValue != null)
			{
				oldValue.InstitutionRegionErrorEvent -= this.InstitutionRegionErrorEvent;
				// The outgoing model is disposed here, so it must not be reused after being
				// swapped out.
				oldValue.Dispose();
			}

			if (newValue != null)
			{
				newValue.InstitutionRegionErrorEvent += this.InstitutionRegionErrorEvent;
			}
		}

		private void InstitutionRegionErrorEvent(string message)
		{
			ErrorMessage.Show(message, "Institution Cannot Be Selected");
		}

		private void ChangePictureClick(object sender, RoutedEventArgs e)
		{
			// UseShellExecute lets the operating system open the address in the default browser
			// instead of treating it as an executable.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(GRAVATAR_URL) { UseShellExecute = true });
		}

		public event Action<ProfileModel> EditProfile;

		private void EditProfileClick(object sender, RoutedEventArgs e)
		{
			this.Dispatcher.Invoke(this.EditProfile, this.MyContext);
		}
	}
}
