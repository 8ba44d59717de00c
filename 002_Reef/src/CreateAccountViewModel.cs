/*
 * Drives the create-account form. Each field setter stores its value, clears that field's submit
 * error and re-raises CreateButtonEnabled, so the button tracks both completeness and error state.
 * Typing in the institution box schedules a debounced server search that fills AutoCompleteList
 * with up to 25 matches. CreateAccount first validates locally. It then refreshes that list to
 * turn the typed institution name into an id and calls the account REST API. Known server messages
 * are mapped onto their fields, and on success AccountCreated is raised with the returned
 * credentials.
 */
using System.Collections.Generic;
using System.Net.Mail;
using System.Timers;
using ReefUI.Utilities;
using ReefClientAPI.Services.Implementations;

using Reef.Services;
using Reef.Utilities;

namespace Reef
{
    public class CreateAccountViewModel : ObservableValidationObject, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Results of the last institution search; GetInstitutionId resolves names only against
        /// this list, so an institution counts as valid only if the latest search returned it.
        /// </summary>
        private List<ReefInstitution> autoCompleteList;
        public List<ReefInstitution> AutoCompleteList
        {
            get
            {
                return autoCompleteList;
            }
            set
            {
                autoCompleteList = value;
                OnPropertyChanged(() => AutoCompleteList);
            }
        }

        /// <summary>
        /// Raised only after the server accepts the new account, carrying the credentials it
        /// returned.
        /// </summary>
        public event System.Action<Credentials> AccountCreated;

        /// <summary>
        /// Starts empty and the getter maps null back to empty, so the remote ID sent to the server
        /// is never null.
        /// </summary>
        private string instructorRemoteID = "";
        private string institution;
		private string firstName;
		private string lastName;
		private string email;
		private string password;
		private string confirmPassword;

        private bool isTermsAccepted;

        public CreateAccountViewModel()
        {
            InitializeCommands();
            AutoCompleteList = new List<ReefInstitution>();
        }

		public RelayCommand CreateAccountCommand { get; private set; }

		public string Institution
		{
			get
			{
				return institution;
			}
			set
			{
				if (institution != value)
				{
					institution = value;
					OnPropertyChanged(() => Institution);
                    RemoveSubmitError(() => Institution);
                    OnPropertyChanged(() => CreateButtonEnabled);
				}
			}
		}

		public string FirstName
		{
			get
			{
				return firstName;
			}
			set
			{
				if (firstName != value)
				{
					firstName = value;
                    RemoveSubmitError(() => FirstName);
                    OnPropertyChanged(() => FirstName);
                    OnPropertyChanged(() => CreateButtonEnabled);
                }
			}
		}

		public string LastName
		{
			get
			{
				return lastName;
			}
			set
			{
				if (lastName != value)
				{
					lastName = value;
                    RemoveSubmitError(() => LastName);
                    OnPropertyChanged(() => LastName);
                    OnPropertyChanged(() => CreateButtonEnabled);
                }
			}
		}

		public string Email
		{
			get
			{
				return email;
			}
			set
			{
				if (email != value)
				{
					email = value;
                    RemoveSubmitError(() => Email);
                    OnPropertyChanged(() => Email);
                    OnPropertyChanged(() => CreateButtonEnabled);
                }
			}
		}

		public string Password
		{
			get
			{
				return password;
			}
			set
			{
				if (password != value)
				{
					password = value;
                    OnPropertyChanged(() => Password);
                    RemoveSubmitError(() => Password);
                    RemoveSubmitError(() => ConfirmPassword); // clear out the error related to mismatched passwords when editing the pw
                    // Raising ConfirmPassword as well lets its bound view re-read the mismatch
                    // error that was just cleared.
                    OnPropertyChanged(() => ConfirmPassword);
                    OnPropertyChanged(() => CreateButtonEnabled);
                }
			}
		}

		public string ConfirmPassword
		{
			get
			{
				return confirmPassword;
			}
			set
			{
				if (confirmPassword != value)
				{
					confirmPassword = value;
                    RemoveSubmitError(() => ConfirmPassword);
                    OnPropertyChanged(() => ConfirmPassword);
                    OnPropertyChanged(() => CreateButtonEnabled);
                }
			}
		}

		public string InstructorRemoteID
		{
			get
			{
			    if (instructorRemoteID == null)
			        return "";
				return instructorRemoteID;
			}
			set
			{
				if (instructorRemoteID != value)
				{
					instructorRemoteID = value;
                    RemoveSubmitError(() => InstructorRemoteID);
                    OnPropertyChanged(() => InstructorRemoteID);
                    OnPropertyChanged(() => CreateButtonEnabled);
                }
			}
		}

        /// <summary>
        /// Indicates whether the user has accepted the terms
        /// </summary>
        public bool IsTermsAccepted
        {
            get
            {
                return isTermsAccepted;
            }
            set
            {
                if (isTermsAccepted != value)
                {
                    isTermsAccepted = value;
                    OnPropertyChanged(() => IsTermsAccepted);
                    OnPropertyChanged(() => CreateButtonEnabled);
                }
            }
        }

        public bool CreateButtonEnabled
        {
            get
            {
                // The button is enabled only when all six text fields are non-empty, no submit
                // error is showing and the terms are accepted; the remote ID is optional here. For
                // example, with every field filled and the terms ticked but "Passwords do not
                // match" set, this returns false until Password or ConfirmPassword is edited and
                // that error is cleared.
                var hasInput = !string.IsNullOrEmpty(Institution) && !string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName) && !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password) && !string.IsNullOrEmpty(ConfirmPassword);
                return hasInput && string.IsNullOrEmpty(CurrentErrorMessage) && IsTermsAccepted;
            }
        }

        private System.Timers.Timer searchTimer;
        /// <summary>
        /// Replacing the timer stops and unhooks the previous one first, so only the newest
        /// countdown can fire SearchEvent; assigning null cancels any pending search.
        /// </summary>
        private System.Timers.Timer SearchTimer
        {
            get
            {
                return searchTimer;
            }
            set
            {
                if (searchTimer != null)
                {
                    searchTimer.Stop();
                    searchTimer.Elapsed -= SearchEvent;
                }
                searchTimer = value;
                if (searchTimer != null)
                {
                    searchTimer.Elapsed += SearchEvent;
                }
            }
        }

        /// <summary>
        /// Each call replaces the timer and restarts a 250 ms wait, so a search runs only after
        /// typing pauses. No search is scheduled when the text is empty or equals,
        /// case-sensitively, a name already in the list, and in both cases a pending search is
        /// cancelled. For example, typing "Sta", "Stat", "State" less than 250 ms apart sends one
        /// request, which uses the Institution value at that moment rather than the text passed
        /// here.
        /// </summary>
        public void InstitutionTextChanged(string text)
        {
            bool found = false;
            foreach (var data in AutoCompleteList)
            {
                if (text.Equals(data.Name))
                {
                    found = true;
                    break;
                }
            }
            if (text.Length > 0 && AutoCompleteList != null && !found)
            {
                SearchTimer = new Timer
                {
                    Enabled = true,
                    Interval = 250
                };
                SearchTimer.Start();
                return;
            }
            SearchTimer = null;
        }

        private void SearchEvent(object sender, System.EventArgs e)
        {
            InvokeEvent(new System.Action(() =>
            {
                // Clearing SearchTimer first stops the repeating timer, so one pause produces one
                // request; the search runs without the spinner so typing is not blocked.
                SearchTimer = null;

                SetAutocompleteList(true);
            }));
        }

        public void InitializeCommands()
        {
            CreateAccountCommand = new RelayCommand(CreateAccount);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, so each attempt sets only one submit
        /// error: email format, password match, a length of at least 8, remote ID, then whether the
        /// institution is in the current list.
        /// </summary>
        public void ValidateFields()
        {
            try
            {
                // The MailAddress constructor throws on null, empty or malformed input; the object
                // is built only to test the format.
                new MailAddress(Email);
            }
            catch
            {
                this.SetSubmitError(() => Email, "Please enter a valid email address.");
                return;
            }

            if (Password != ConfirmPassword)
            {
                this.SetSubmitError(() => ConfirmPassword, "Passwords do not match");
                return;
            }

            if (Password.Length < 8)
            {
                this.SetSubmitError(() => Password, "Password must be at least 8 characters.");
                return;
            }

            if (!IsValidInstructorID())
                return;

            if (!IsValidInstitutionId())
                this.SetSubmitError(() => Institution, "New institutions are not supported at this time. Please use an existing institution provided in the 'Your Institution' field.");       
        }

        /// <summary>
        /// Besides returning the result, this sets a submit error on InstructorRemoteID when
        /// ProfileV3 rejects the value.
        /// </summary>
        public bool IsValidInstructorID()
        {
            if (!ProfileV3.IsValidInstructorRemote(InstructorRemoteID))
            {
                this.SetSubmitError(() => InstructorRemoteID, "Not a valid remote ID");
                return false;
            }
            return true;
        }

        public bool IsValidInstitutionId()
        {
            return GetInstitutionId() != null;
        }

        /// <summary>
        /// Returns the Id of the first entry whose Name exactly equals Institution, or null when
        /// none matches; IsValidInstitutionId and CreateAccount treat null as an unknown
        /// institution.
        /// </summary>
        public string GetInstitutionId()
        {
            string institutionId = null;
            foreach (var data in AutoCompleteList)
            {
                if (Institution.Equals(data.Name))
                {
                    institutionId = data.Id.ToString();
                    break;
                }
            }
            return institutionId;
        }

        public void CreateAccount(object ignore)
        {
            /* Validate user inputted info */
            ValidateFields();
            // ValidateFields reports failures only through the submit error, so a non-null message
            // here means the form was rejected locally.
            if (CurrentErrorMessage != null)
                return;

            // The list is fetched again, with the spinner, before the id is resolved, so the name
            // is checked against fresh server results for the current Institution text. If that
            // fetch fails, the callback never runs and no account is requested.
            SetAutocompleteList(false, () =>
            {
                string institutionId = GetInstitutionId();
                if (institutionId == null)
                {
                    this.SetSubmitError(() => Institution, "New institutions are not supported at this time. Please use an existing institution provided in the 'Your Institution' field.");
                    return;
                }
                SpinnerIsActive = true;
                DependencyResolver.Instance.UncredentialedRestApi.CreateAccount(FirstName, LastName, Email, Password, InstructorRemoteID, institutionId, new NetworkRequestCallback<Credentials>((credentials, err, payload) =>
                {
                    SpinnerIsActive = false;
                    if (err != null)
                    {
                        var rErr = err as ReefException;
                        if (rErr != null)
                        {
                            string reply = err.Message;
                            // Known server messages are matched word for word and shown on their
                            // field; any other ReefException goes to a dialog, so a change in
                            // server wording falls through to the dialog.
                            if (reply == "First name is required" || reply == "First name cannot exceed 50 characters")
                            {
                                this.SetSubmitError(() => FirstName, reply);
                                return;
                            }
                            if (reply == "Last name is required" || reply == "Last name cannot exceed 50 characters")
                            {
                                this.SetSubmitError(() => LastName, reply);
                                return;
                            }
                            if (reply == "Not a valid email address." || reply == "Email address already in use. Please try a different email.")
                            {
                                this.SetSubmitError(() => Email, reply);
                                return;
                            }
                            if (reply == "Password is not valid." || reply == "Password must be at least 8 characters.")
                            {
                                this.SetSubmitError(() => Password, reply);
                                return;
                            }
                            if (reply.Equals("Not a valid instructor ID"))
                            {
                                this.SetSubmitError(() => InstructorRemoteID, reply);
                                return;
                            }
                            ErrorMessage.Show(err);
                            return;
                        }
                        // Errors that are not a ReefException are logged with their payload,
                        // tagged with the name of the currently running method, and then shown.
                        payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        EventLogger.Logger.LogEventPayload(payload);
                        ErrorMessage.Show(err);
                        return;
                    }
                    // Reached only without an error; subscribers get the server's credentials
                    // through InvokeEvent.
                    InvokeEvent(AccountCreated, credentials);
                }));
            });
        }

        public override void OnSubmitErrorChanged()
        {
            // Any change in the submit error can flip CreateButtonEnabled, so bindings are told to
            // re-read it.
            this.OnPropertyChanged(() => CreateButtonEnabled);
        }

        public delegate void AutoCompleteCallback();
        /// <summary>
        /// ignoreSpinner is true for background searches while typing and false when creating an
        /// account. The search asks for at most 25 institutions matching Institution. On error the
        /// list is emptied, the error is shown and the callback is skipped. A null collection also
        /// becomes an empty list, and the callback runs only after AutoCompleteList is updated.
        /// </summary>
        private void SetAutocompleteList(bool ignoreSpinner, AutoCompleteCallback callback = null)
        {
            if (!ignoreSpinner)
            {
                SpinnerIsActive = true;
            }
            DependencyResolver.Instance.SearchRestApi.RequestAutoComplete(Institution, 25, new NetworkRequestCallback<InstitutionCollection>((institutionCollection, err, payload) =>
            {
                if (!ignoreSpinner)
                {
                    SpinnerIsActive = false;
                }
                if (err != null)
                {
                    AutoCompleteList = new List<ReefInstitution>();
                    ErrorMessage.Show(err);
                    return;
                }

                AutoCompleteList = institutionCollection != null ? institutionCollection.Institutions : new List<ReefInstitution>();

                if (callback != null)
                    callback();
            }));
        }
	}
}
