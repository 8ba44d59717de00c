/*
 * Backs a profile screen: it shows the parent model's current profile and holds editable copies of
 * its fields, plus a separate set of password fields. Typing in the institution box starts a
 * delayed search that refills AutoCompleteList. Saving a profile runs local checks first, then a
 * fresh institution search, then a name match against the results, then the server update, and
 * finally a profile reload. Saving a password runs local checks and then one server call. Both
 * flows report problems through the submit-error state, and that state also drives the two
 * Save...Enabled flags.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Timers;
using Reef.Services;
using Reef.Utilities;
using ReefUI.Utilities;

namespace Reef
{
    /// <summary>
    /// The read-only properties read through to ParentModel.Profile and fall back to placeholders
    /// when there is none. The Edited* properties and the password properties hold what the user
    /// has typed and has not yet saved.
    /// </summary>
    public class ProfileModel : SubModelBase, System.ComponentModel.IDataErrorInfo
    {
        public delegate void AutoCompleteCallback();

        /// <summary>
        /// Results of the latest institution search. They are used both to spot an exact pick while
        /// typing and to resolve the institution's Id on save.
        /// </summary>
        List<ReefInstitution> autoCompleteList;
        /// <summary>
        /// Holds at most one pending debounce timer for the institution search; swap it only
        /// through SearchTimer.
        /// </summary>
        Timer searchTimer;

        /// <summary>
        /// Pending form values. ResetProfileChanges fills them from the profile, and only a
        /// successful save plus reload makes them the stored values.
        /// </summary>
        string editedInstitution;
        string editedFirstName;
        string editedLastName;
        string editedEmail;
        string editedInstructorRemote;
        /// <summary>
        /// Cleared to empty strings by ResetPasswordChanges after a successful change or a parent
        /// change.
        /// </summary>
        string oldPassword;
        string newPassword;
        string newPasswordConfirm;
        public bool passwordModalIsShowing;

        /// <summary>
        /// Edits are reset before the notifications so that bindings read edited values that
        /// already match the new profile. ResetPasswordChanges also clears every submit error, so
        /// no error from the previous profile survives.
        /// </summary>
        public override void OnParentModelChanged()
        {
            ResetProfileChanges();
            ResetPasswordChanges();

            OnPropertyChanged(() => FirstName);
            OnPropertyChanged(() => LastName);
            OnPropertyChanged(() => FullName);
            OnPropertyChanged(() => EditedFirstName);
            OnPropertyChanged(() => EditedLastName);
            OnPropertyChanged(() => Institution);
            OnPropertyChanged(() => EditedInstitution);
            OnPropertyChanged(() => Email);
            OnPropertyChanged(() => EditedEmail);
            OnPropertyChanged(() => InstructorRemote);
            OnPropertyChanged(() => InstructorRemoteExists);
            OnPropertyChanged(() => EditedInstructorRemote);
            OnPropertyChanged(() => GravatarPath);
        }
        /// <summary>
        /// Does nothing when there is no parent. A different reference is written to the parent and
        /// then OnParentModelChanged runs, which discards any unsaved edits.
        /// </summary>
        public ProfileV3 Profile
        {
            get
            {
                if (ParentModel != null)
                {
                    return ParentModel.Profile;
                }
                return null;
            }
            set
            {
                if (ParentModel != null)
                {
                    if (ParentModel.Profile != value)
                    {
                        ParentModel.Profile = value;
                        OnParentModelChanged();
                    }
                }
            }
        }
        /// <summary>
        /// Gives an empty string instead of asking the parent when no parent is attached.
        /// </summary>
        public string GravatarPath
        {
            get
            {
                if (ParentModel == null)
                {
                    return "";
                }
                return ParentModel.GravatarPath;
            }
        }
        /// <summary>
        /// The placeholder also reaches EditedFirstName through ResetProfileChanges, so with no
        /// profile the form shows "FirstName".
        /// </summary>
        string FirstName
        {
            get
            {
                if (Profile != null)
                {
                    return Profile.FirstName;
                }
                return "FirstName";
            }
        }
        string LastName
        {
            get
            {
                if (Profile != null)
                {
                    return Profile.LastName;
                }
                return "LastName";
            }
        }
        /// <summary>
        /// Joins with one space, so with no profile this reads "FirstName LastName".
        /// </summary>
        public string FullName
        {
            get
            {
                return FirstName + " " + LastName;
            }
        }

        /// <summary>
        /// The setter always notifies, even when the same list is assigned again.
        /// </summary>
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
        public string Institution
        {
            get
            {
                if (Profile != null)
                {
                    return Profile.InstitutionName;
                }
                return "Sample Institution";
            }
        }
        /// <summary>
        /// Gives Guid.Empty when no profile is loaded.
        /// </summary>
        public Guid InstitutionId
        {
            get
            {
                if (Profile != null)
                {
                    return Profile.InstitutionId;
                }
                return default(Guid);
            }
        }
        /// <summary>
        /// Every edited setter follows the same pattern: act only on a real change, clear this
        /// field's own submit error, notify, then re-evaluate SaveProfileChangesEnabled because it
        /// depends on this value.
        /// </summary>
        public string EditedInstitution
        {
            get
            {
                return editedInstitution;
            }
            set
            {
                if (editedInstitution != value)
                {
                    editedInstitution = value;
                    RemoveSubmitError(() => EditedInstitution);
                    OnPropertyChanged(() => EditedInstitution);
                    OnPropertyChanged(() => SaveProfileChangesEnabled);

                }
            }
        }
        public string Email
        {
            get
            {
                if (Profile != null)
                {
                    return Profile.Email;
                }
                return "email@institution.example";
            }
        }
        /// <summary>
        /// Gives "" rather than null when the profile has no remote ID, so resetting the edits puts
        /// an empty string into EditedInstructorRemote.
        /// </summary>
        public string InstructorRemote
        {
            get
            {
                if (Profile != null && InstructorRemoteExists)
                {
                    return Profile.InstructorRemote;
                }

                return "";
            }
        }
        public bool InstructorRemoteExists
        {
            get
            {
                return Profile != null && !String.IsNullOrEmpty(Profile.InstructorRemote);
            }
        }
        public string EditedFirstName
        {
            get
            {
                return editedFirstName;
            }
            set
            {
                if (editedFirstName != value)
                {
                    editedFirstName = value;
                    RemoveSubmitError(() => EditedFirstName);
                    OnPropertyChanged(() => EditedFirstName);
                    OnPropertyChanged(() => SaveProfileChangesEnabled);
                }
            }
        }
        public string EditedLastName
        {
            get
            {
                return editedLastName;
            }
            set
            {
                if (editedLastName != value)
                {
                    editedLastName = value;
                    RemoveSubmitError(() => EditedLastName);
                    OnPropertyChanged(() => EditedLastName);
                    OnPropertyChanged(() => SaveProfileChangesEnabled);
                }
            }
        }
        public string EditedEmail
        {
            get
            {
                return editedEmail;
            }
            set
            {
                if (editedEmail != value)
                {
                    editedEmail = value;
                    RemoveSubmitError(() => EditedEmail);
                    OnPropertyChanged(() => EditedEmail);
                    OnPropertyChanged(() => SaveProfileChangesEnabled);
                }
            }
        }
        public string EditedInstructorRemote
        {
            get
            {
                return editedInstructorRemote;
            }
            set
            {
                if (editedInstructorRemote != value)
                {
                    editedInstructorRemote = value;
                    RemoveSubmitError(() => EditedInstructorRemote);
                    OnPropertyChanged(() => EditedInstructorRemote);
                    OnPropertyChanged(() => SaveProfileChangesEnabled);
                }
            }
        }
        public string OldPassword
        {
            get
            {
                return oldPassword;
            }
            set
            {
                if (oldPassword != value)
                {
                    oldPassword = value;
                    RemoveSubmitError(() => OldPassword);
                    OnPropertyChanged(() => OldPassword);
                    OnPropertyChanged(() => SavePasswordChangesEnabled);
                }
            }
        }
        /// <summary>
        /// Also clears the confirm field's error, because the mismatch error is attached to
        /// NewPasswordConfirm and a new value here can resolve it.
        /// </summary>
        public string NewPassword
        {
            get
            {
                return newPassword;
            }
            set
            {
                if (newPassword != value)
                {
                    newPassword = value;
                    RemoveSubmitError(() => NewPassword);
                    RemoveSubmitError(() => NewPasswordConfirm);
                    OnPropertyChanged(() => NewPassword);
                    OnPropertyChanged(() => NewPasswordConfirm);
                    OnPropertyChanged(() => SavePasswordChangesEnabled);
                }
            }
        }
        public string NewPasswordConfirm
        {
            get
            {
                return newPasswordConfirm;
            }
            set
            {
                if (newPasswordConfirm != value)
                {
                    newPasswordConfirm = value;
                    RemoveSubmitError(() => NewPasswordConfirm);
                    OnPropertyChanged(() => NewPasswordConfirm);
                    OnPropertyChanged(() => SavePasswordChangesEnabled);
                }
            }
        }

        /// <summary>
        /// Needs all fields except the instructor remote ID, and no current submit error. An
        /// unresolved server error therefore keeps Save disabled until the offending field is
        /// edited.
        /// </summary>
        public bool SaveProfileChangesEnabled
        {
            get
            {
                return (!string.IsNullOrEmpty(EditedFirstName) &&
                        !string.IsNullOrEmpty(EditedLastName) &&
                        !string.IsNullOrEmpty(EditedEmail) &&
                        !string.IsNullOrEmpty(EditedInstitution) &&
                        string.IsNullOrEmpty(this.CurrentErrorMessage));
            }
        }
        /// <summary>
        /// Only checks that the fields are present. Length and match are checked in
        /// IsValidPasswordChanges when saving.
        /// </summary>
        public bool SavePasswordChangesEnabled
        {
            get
            {
                return (!string.IsNullOrEmpty(OldPassword) &&
                        !string.IsNullOrEmpty(NewPassword) &&
                        !string.IsNullOrEmpty(NewPasswordConfirm) &&
                        string.IsNullOrEmpty(this.CurrentErrorMessage));
            }
        }
        /// <summary>
        /// The public backing field can be written directly, and that path bypasses the change
        /// notification.
        /// </summary>
        public bool PasswordModalIsShowing
        {
            get
            {
                return passwordModalIsShowing;
            }
            set
            {
                if (passwordModalIsShowing != value)
                {
                    passwordModalIsShowing = value;
                    OnPropertyChanged(() => PasswordModalIsShowing);
                }
            }
        }
        public RelayCommand SaveProfileChangesCommand { get; private set; }
        public RelayCommand SavePasswordChangesCommand { get; private set; }

        /// <summary>
        /// Raised through InvokeEvent only after a successful save. InstitutionRegionErrorEvent
        /// carries the server's institution message instead of a field error.
        /// </summary>
        public event Action ProfileChangesComplete;
        public event Action PasswordChangesComplete;
        public event Action<string> InstitutionRegionErrorEvent;

        /// <summary>
        /// Starting with an empty list lets InstitutionTextChanged scan it before any search has
        /// run.
        /// </summary>
        public ProfileModel()
        {
            SaveProfileChangesCommand = new RelayCommand(SaveProfileChange);
            SavePasswordChangesCommand = new RelayCommand(SavePasswordChange);

            AutoCompleteList = new List<ReefInstitution>();
        }

        /// <summary>
        /// Stops and unhooks the old timer before replacing it, so an earlier timer can't fire a
        /// stale search. Assigning null cancels any pending search.
        /// </summary>
        Timer SearchTimer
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
        /// An exact, case-sensitive match against a listed name counts as picking that entry, so no
        /// new search starts. Otherwise each call replaces the timer, and the search runs only
        /// after 250 ms with no further call. Empty text cancels the pending search.
        /// </summary>
        public void InstitutionTextChanged(string text)
        {
            bool institutionWasSelected = false;
            foreach (ReefInstitution inst in AutoCompleteList)
            {
                if (text.Equals(inst.Name))
                {
                    institutionWasSelected = true;
                    break;
                }
            }

            // Setting Enabled already starts the new timer, and Start leaves it running.
            if (text.Length > 0 && AutoCompleteList != null && institutionWasSelected == false)
            {
                Timer newTimer = new Timer();
                newTimer.Enabled = true;
                newTimer.Interval = 250;
                SearchTimer = newTimer;
                SearchTimer.Start();
            }
            else
            {
                SearchTimer = null;
            }
        }
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the work is passed to
        /// InvokeEvent. Clearing SearchTimer stops the timer; since AutoReset is on by default, it
        /// would otherwise fire every 250 ms. The query uses EditedInstitution as it stands at that
        /// moment, not the text passed in.
        /// </summary>
        void SearchEvent(Object sender, EventArgs e)
        {
            InvokeEvent(new Action(delegate
            {
                SearchTimer = null;
                SetAutocompleteList(true, null);
            }));
        }
        /// <summary>
        /// Both Save...Enabled flags read CurrentErrorMessage, so any change to the submit error
        /// must re-notify them.
        /// </summary>
        public override void OnSubmitErrorChanged()
        {
            OnPropertyChanged(() => SaveProfileChangesEnabled);
            OnPropertyChanged(() => SavePasswordChangesEnabled);
        }

        /// <summary>
        /// Stops at the first failing check, so only one field error is set at a time. The
        /// institution is not checked here; SaveProfileChange checks it later against search
        /// results.
        /// </summary>
        public bool IsValidProfileChanges()
        {            
            //first name must not be empty
            if (string.IsNullOrEmpty(EditedFirstName))
            {
                SetSubmitError(() => EditedFirstName, "Name format invalid. Please provide a first name");
                return false;
            }
            //last name must not be empty
            if (string.IsNullOrEmpty(EditedLastName))
            {
                SetSubmitError(() => EditedLastName, "Name format invalid. Please provide a last name");
                return false;
            }
            //InstructorId may be empty, but must meet criteria if not
            if (!IsValidInstructorID())
            {
                return false;
            }
            //email needs to be in correct format
            try
            {
                // The constructor throws on a malformed address, and on null or empty input. For
                // example "user@host" passes while "user" fails, and every exception lands in the
                // catch below.
                MailAddress m = new MailAddress(EditedEmail);
            }
            catch
            {
                SetSubmitError(() => EditedEmail, "Email format not valid. Please enter a valid Email address");
                return false;
            }
            return true;
        }
        /// <summary>
        /// The rule itself lives in ProfileV3.IsValidInstructorRemote; this method only maps a
        /// failure to an error on the remote ID field.
        /// </summary>
        public bool IsValidInstructorID()
        {
            if (!ProfileV3.IsValidInstructorRemote(EditedInstructorRemote))
            {
                SetSubmitError(() => EditedInstructorRemote, "Not a valid remote ID");
                return false;
            }
            return true;
        }
        /// <summary>
        /// The checks run in a fixed order and the first failure wins. For example, new "abc12345"
        /// with confirm "abc1234" reports a mismatch on the confirm field, while matching "abc" and
        /// "abc" gets past the emptiness check and fails with the 8-character message.
        /// </summary>
        bool IsValidPasswordChanges()
        {
            //old password must not be empty
            if (string.IsNullOrEmpty(OldPassword))
            {
                SetSubmitError(() => OldPassword, "Password is not valid");
                return false;
            }
            //old password must be at least 8 characters
            if (OldPassword.Length < 8)
            {
                // A short old password gets the same generic message the server rejection produces
                // below.
                SetSubmitError(() => OldPassword, "Password is not valid");
                return false;
            }
            //passwords must match
            if (!NewPassword.Equals(NewPasswordConfirm))
            {
                SetSubmitError(() => NewPasswordConfirm, "New passwords do not match");
                return false;
            }
            //new passwords must not be empty
            if (string.IsNullOrEmpty(NewPassword) || string.IsNullOrEmpty(NewPasswordConfirm))
            {
                SetSubmitError(() => NewPassword, "Password is not valid");
                return false;
            }
            //new password must be at least 8 characters
            if (NewPassword.Length < 8)
            {
                SetSubmitError(() => NewPassword, "Password must be at least 8 characters");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs each edited setter, so each changed field also clears its own error and re-notifies
        /// SaveProfileChangesEnabled.
        /// </summary>
        public void ResetProfileChanges()
        {
            EditedInstitution = Institution;
            EditedEmail = Email;
            EditedFirstName = FirstName;
            EditedLastName = LastName;
            EditedInstructorRemote = InstructorRemote;
        }
        /// <summary>
        /// ClearSubmitError removes every error, not just the password ones, so a pending profile
        /// field error is cleared too.
        /// </summary>
        public void ResetPasswordChanges()
        {
            OldPassword = "";
            NewPassword = "";
            NewPasswordConfirm = "";
            ClearSubmitError();
        }

        /// <summary>
        /// Bails out while any submit error remains, including one left from an earlier attempt.
        /// The fresh search shows the spinner, and once the list is replaced the callback checks
        /// whether the typed institution matches a returned name exactly.
        /// </summary>
        public void SaveProfileChange(object ignore)
        {
            if (!IsValidProfileChanges() || !IsValidInstructorID())
            {
                return;
            }
            if (CurrentErrorMessage != null)
            {
                return;
            }

            SetAutocompleteList(false, CheckUserSelectedInsitution);
        }
        /// <summary>
        /// Turns the spinner on before the call and off in the callback whatever the outcome.
        /// </summary>
        public void SavePasswordChange(object ignore)
        {
            if (!IsValidPasswordChanges())
            {
                return;
            }

            SpinnerIsActive = true;
            DependencyResolver.Instance.CredentialedRestApi.PasswordUpdate(OldPassword, NewPassword, NewPasswordConfirm,
            delegate (object obj, Exception err, IReefEventLogNetworkErrorPayload payload)
            {
                SpinnerIsActive = false;

                if (err != null)
                {
                    // 422 responses are treated as expected rejections and not logged. Every
                    // error, logged or not, shows the same message on the old-password field.
                    if(payload.Status != 422)
                    {
                        payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        EventLogger.Logger.LogEventPayload(payload);
                    }

                    SetSubmitError(() => OldPassword, "Password is not valid");
                    return;
                }

                // Success clears the fields and errors before listeners hear
                // PasswordChangesComplete.
                ResetPasswordChanges();
                InvokeEvent(PasswordChangesComplete);
            });
        }

        /// <summary>
        /// Typing-driven searches pass ignoreSpinner so that background lookups don't show the
        /// spinner. Both the error case and a null collection leave an empty list, so a save that
        /// follows finds no match and reports the institution error. The callback runs after the
        /// list is replaced, on success or failure.
        /// </summary>
        void SetAutocompleteList(bool ignoreSpinner, AutoCompleteCallback callback)
        {
            if (!ignoreSpinner)
            {
                SpinnerIsActive = true;
            }
            DependencyResolver.Instance.SearchRestApi.RequestAutoComplete(EditedInstitution, 25, delegate (InstitutionCollection institutionCollection, Exception err, IReefEventLogNetworkErrorPayload eventPayload)
            {
                if (!ignoreSpinner)
                {
                    SpinnerIsActive = false;
                }
                if (err != null)
                {
                    AutoCompleteList = new List<ReefInstitution>();
                }
                else
                {
                    AutoCompleteList = institutionCollection != null ? institutionCollection.Institutions : new List<ReefInstitution>();
                }
                if (callback != null)
                {
                    callback();
                }
            });
        }
        /// <summary>
        /// The first entry whose name equals EditedInstitution exactly supplies the Id. Free text
        /// that matches no returned entry is rejected before anything is sent.
        /// </summary>
        void CheckUserSelectedInsitution()
        {
            Guid? institutionId = null;
            foreach(ReefInstitution inst in AutoCompleteList)
            {
                if (EditedInstitution.Equals(inst.Name))
                {
                    institutionId = inst.Id;
                    break;
                }
            }

            if (institutionId == null)
            {
                SetSubmitError(() => EditedInstitution, "New institutions are not supported at this time. Please use an existing institution provided in the 'Primary Institution' field.");
                return;
            }

            
            SpinnerIsActive = true;
            DependencyResolver.Instance.CredentialedRestApi.ProfileUpdate(EditedFirstName, EditedLastName, EditedEmail, EditedInstructorRemote, (Guid)institutionId, 
            delegate (ProfileErrorResponse errorResponse, Exception err, IReefEventLogNetworkErrorPayload payload)
            {
                SpinnerIsActive = false;
                // Non-422 failures are logged and shown as a general error. A 422 carries
                // per-field messages that are checked in a fixed order, and only the first
                // non-empty one is shown. The institution message goes to
                // InstitutionRegionErrorEvent rather than to a field.
                if (err != null)
                {
                    //other error occurred
                    if (payload.Status != 422)
                    {
                        payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        EventLogger.Logger.LogEventPayload(payload);
                        SetPropertyAgnosticSubmitError("Unable to update profile");
                        return;
                    }
                    //catch any validation errors that are necessary to display to the user
                    if (!String.IsNullOrEmpty(errorResponse.InstitutionIdError))
                    {
                        //There was a problem with the institution region
                        InvokeEvent(InstitutionRegionErrorEvent, errorResponse.InstitutionIdError);
                        return;
                    }
                    if (!String.IsNullOrEmpty(errorResponse.FirstNameError))
                    {
                        SetSubmitError(() => EditedFirstName, errorResponse.FirstNameError);
                        return;
                    }
                    if (!String.IsNullOrEmpty(errorResponse.LastNameError))
                    {
                        SetSubmitError(() => EditedLastName, errorResponse.LastNameError);
                        return;
                    }
                    if (!String.IsNullOrEmpty(errorResponse.EmailError))
                    {
                        SetSubmitError(() => EditedEmail, errorResponse.EmailError);
                        return;
                    }
                    if (!String.IsNullOrEmpty(errorResponse.InstructorRemoteError))
                    {
                        SetSubmitError(() => EditedInstructorRemote, errorResponse.InstructorRemoteError);
                        return;
                    }
                    //should not get here unless new error messages are added to the server
                    //but not added here.
                    SetPropertyAgnosticSubmitError("Unknown server validation error.");
                    return;

                }

                // The update is only confirmed at this point, so the profile is reloaded to show
                // the stored values.
                SpinnerIsActive = true;
                DependencyResolver.Instance.CredentialedRestApi.LoadProfile(
                delegate (ProfileV3 profile, Exception err2, IReefEventLogNetworkErrorPayload payload2)
                {
                    SpinnerIsActive = false;

                    if (err2 != null)
                    {
                        payload2.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                        EventLogger.Logger.LogEventPayload(payload2);
                        SetPropertyAgnosticSubmitError("Unable to refresh profile");
                        return;
                    }

                    // The old email is read before Profile is replaced, because the saved course
                    // is keyed by email and the update may have changed it. Assigning Profile runs
                    // OnParentModelChanged, which resets the edits to the reloaded values.
                    string userName = Profile.Email;
                    Profile = profile;
                    Guid? currentCourse = CredentialsCache.LoadCourse(userName);
                    if (currentCourse != null)
                    {
                        // Copies the saved course to the key for the possibly new email, so it
                        // remains after an email change.
                        CredentialsCache.SaveCourse(Profile.Email, (Guid)currentCourse); 
                    }
                    // Runs before ProfileChangesComplete so that listeners see the refreshed image
                    // state.
                    ParentModel.ResetGravatarImage();
                    InvokeEvent(ProfileChangesComplete);
                });
            });
        }
    }
}
