/*
 * Backs the password-reset dialog. Edits to Email clear any earlier submit error and refresh
 * IsSendEnabled. SendCommand checks the address and calls ResetPassword on the uncredentialed REST
 * API. Its callback then does one of three things: it shows a field error, raises RequestError for
 * the window, or sets IsRequestSent so the XAML swaps to the confirmation panel.
 */
using System;
using System.Net.Mail;
using System.Reflection;
using Reef.Services;
using ReefUI.Utilities;

namespace Reef
{
	public class PasswordResetModel : Utilities.ObservableValidationObject, System.ComponentModel.IDataErrorInfo
	{
		private string email;
		public string Email
		{
			get { return this.email; }
			set
			{
				if (this.email != value)
				{
					this.email = value;
					this.ClearSubmitError();
					this.OnPropertyChanged(() => Email);
					this.OnPropertyChanged(() => IsSendEnabled);
				}
			}
		}

		private bool isRequestSent;
		public bool IsRequestSent
		{
			get { return this.isRequestSent; }
			set
			{
				if (this.isRequestSent != value)
				{
					this.isRequestSent = value;
					this.OnPropertyChanged(() => IsRequestSent);
				}
			}
		}

		public bool IsSendEnabled
		{
			get
			{
				return !string.IsNullOrEmpty(Email) && string.IsNullOrEmpty(this.CurrentErrorMessage);
			}
		}

		public event Action<Exception> RequestError;

		/// <summary>
		/// The relay command that will call the password reset request.
		/// </summary>
		public RelayCommand SendCommand { get; private set; }
		/// <summary>
		/// Initializes all relay commands with their corresponding methods.
		/// </summary>
		public void InitializeCommands()
		{
			this.SendCommand = new RelayCommand(SendPasswordResetEmail);
		}
		public PasswordResetModel()
		{
			this.InitializeCommands();
		}

		/// <summary>
		/// Raised again so the Send button's IsEnabled binding follows submit errors that the base
		/// class sets or clears.
		/// </summary>
		public override void OnSubmitErrorChanged()
		{
			this.OnPropertyChanged(() => this.IsSendEnabled);
		}

		public void SendPasswordResetEmail(object ignore)
		{
			if (string.IsNullOrEmpty(this.Email))
			{
				SetSubmitError(() => Email, "Email is required.");
				return;
			}

			try
			{
				// The MailAddress constructor throws on a malformed address; the instance is
				// thrown away and only the throw matters.
				new MailAddress(Email);
			}
			catch
			{
				SetSubmitError(() => Email, "Please enter a valid email address.");
				return;
			}

			this.SpinnerIsActive = true;

			DependencyResolver.Instance.UncredentialedRestApi.ResetPassword(Email, (obj, err, payload) =>
			{
				// Cleared first so that every path through the callback stops the spinner.
				this.SpinnerIsActive = false;
				if (err != null)
				{
					// A ReefException message appears as a validation error on Email; any other
					// error is logged with the payload and raised to the window through
					// RequestError.
					if (err is ReefException)
					{
						SetSubmitError(() => Email, err.Message);
						return;
					}
					else
					{
						payload.ApplicationContext = MethodBase.GetCurrentMethod().Name;
						EventLogger.Logger.LogEventPayload(payload);
						InvokeEvent(RequestError, err);
					}
				}
				else
				{
					this.IsRequestSent = true;
				}
			});
		}
	}
}
