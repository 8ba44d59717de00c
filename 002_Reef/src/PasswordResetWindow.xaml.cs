/*
 * Hosts PasswordResetModel, closes on either Cancel or OK, and passes request errors raised by the
 * model to ErrorMessage.Show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Reef.Utilities;

namespace Reef
{
	/// <summary>
	/// Interaction logic for PasswordResetWindow.xaml
	/// </summary>
	public partial class PasswordResetWindow : Window
	{
		private PasswordResetModel MyContext {
			get {
				return (PasswordResetModel)this.DataContext;
			}
		}

		public PasswordResetWindow()
		{
			this.InitializeComponent();

		}

		private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Runs on every DataContext change. The hard cast requires a PasswordResetModel, and
			// each change adds one more subscription.
			MyContext.RequestError += MyContext_RequestError;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void MyContext_RequestError(Exception err)
		{
			ErrorMessage.Show(err);
		}
	}
}
