/*
 * Keeps a course roster as one flat collection of roster entries and mirrors it into two adapter
 * lists, active and removed, chosen by each entry's BlockedUser flag. Every change to the roster
 * collection is replayed onto the adapter lists. Every adapter PropertyChanged re-runs that list's
 * own setter, so the tab headers and button states are announced again. Remove and restore send
 * the checked ids to the online service, and on success call LoadRoster, which clears and refills
 * the roster and so rebuilds both lists from the server's data. Failures are logged and reported
 * through ErrorEvent, and the conflict lookups read the same roster to build data for the device
 * conflict dialog.
 */
#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using ReefClientAPI.Services.Implementations;
using Reef.Services;
using Reef.Utilities;
using ReefUI.Utilities;

#endregion using

namespace Reef
{
    /// <summary>
    /// Derives from SubModelBase, which supplies the OnPropertyChanged, InvokeEvent,
    /// SpinnerIsActive, Dispose and parent-model members used here.
    /// </summary>
    public class RosterModel : SubModelBase
    {
        #region Properties

        /// <summary>
        /// Highest tab index: the page has two tabs, 0 for active students and 1 for removed
        /// students.
        /// </summary>
        private const int TABCONTROL_MAX_INDEX = 1;

        public Guid CourseId { get; set; }
        private int tabControlIndex;

        /// <summary>
        /// Re-announces CourseId when the parent model changes, since the CourseId auto-property
        /// raises nothing when it is set.
        /// </summary>
        public override void OnParentModelChanged()
        {
            OnPropertyChanged(() => CourseId);
        }

        public int TabControlIndex
        {
            get { return tabControlIndex; }
            set
            {
                // Values above the highest tab are clamped, so setting 5 selects tab 1; an
                // unchanged value raises no PropertyChanged.
                int val = Math.Min(TABCONTROL_MAX_INDEX, value);
                if (tabControlIndex != val)
                {
                    tabControlIndex = val;
                    OnPropertyChanged(() => TabControlIndex);
                }
            }
        }

        private bool allUnblockedSelected;
        private bool allBlockedSelected;

        /// <summary>
        /// Computed on every read and raises nothing by itself; its binding refreshes only when the
        /// UnblockedRosterParticipantAdapterList setter runs, which the adapter handlers below
        /// force. A null list, as after Dispose, reads as disabled.
        /// </summary>
        public bool BlockButtonIsEnabled
        {
            get
            {
                if (UnblockedRosterParticipantAdapterList != null)
                {
                    // Logic: if there is at least one item selected, then the button is enabled. Else, it is disabled.
                    foreach (RosterParticipantTableAdapter item in UnblockedRosterParticipantAdapterList)
                    {
                        if (item.Selected)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Same rule for the removed list: enabled while any removed adapter is Selected, refreshed
        /// only through the BlockedRosterParticipantAdapterList setter.
        /// </summary>
        public bool UnblockButtonIsEnabled
        {
            get
            {
                if (BlockedRosterParticipantAdapterList != null)
                {
                    foreach (RosterParticipantTableAdapter item in BlockedRosterParticipantAdapterList)
                    {
                        if (item.Selected)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Backs the header check box of the active grid; the XAML binds it one way, so only
        /// ToggleAllUnblockedSelection and roster changes alter it.
        /// </summary>
        public bool AllUnblockedSelected
        {
            get { return allUnblockedSelected; }
            set
            {
                if (allUnblockedSelected != value)
                {
                    allUnblockedSelected = value;
                    OnPropertyChanged(() => AllUnblockedSelected);
                }
            }
        }

        public bool AllBlockedSelected
        {
            get { return allBlockedSelected; }
            set
            {
                if (allBlockedSelected != value)
                {
                    allBlockedSelected = value;
                    OnPropertyChanged(() => AllBlockedSelected);
                }
            }
        }

        /// <summary>
        /// Tab header with the current active count, e.g. three adapters give "Active Students
        /// (3)"; a null list counts as 0.
        /// </summary>
        public string UnBlockedParticipantHeader
        {
            get
            {
                int count = 0;
                if (UnblockedRosterParticipantAdapterList != null)
                {
                    count = UnblockedRosterParticipantAdapterList.Count;
                }
                return string.Format("Active Students ({0})", count);
            }
        }

        public string BlockedParticipantHeader
        {
            get
            {
                int count = 0;
                if (BlockedRosterParticipantAdapterList != null)
                {
                    count = BlockedRosterParticipantAdapterList.Count;
                }
                return string.Format("Removed Students ({0})", count);
            }
        }

        /// <summary>
        /// Source of the roster; the two adapter lists are derived from it by
        /// RosterParticipants_CollectionChanged.
        /// </summary>
        private ObservableCollection<RosterEntryV4> rosterParticipants;

        public ObservableCollection<RosterEntryV4> RosterParticipants
        {
            get { return rosterParticipants; }
            // Only moves the CollectionChanged subscription from the old collection to the new one
            // and raises no PropertyChanged; entries already inside an assigned collection get no
            // adapters until it raises events. LoadRoster clears and refills the existing
            // collection, so its changes do reach the adapter lists.
            set
            {
                if (rosterParticipants != null)
                {
                    rosterParticipants.CollectionChanged -= RosterParticipants_CollectionChanged;
                }
                rosterParticipants = value;
                if (rosterParticipants != null)
                {
                    rosterParticipants.CollectionChanged += RosterParticipants_CollectionChanged;
                }
            }
        }

        private ObservableCollection<RosterParticipantTableAdapter> unblockedRosterParticipantAdapterList;

        public ObservableCollection<RosterParticipantTableAdapter> UnblockedRosterParticipantAdapterList
        {
            get { return unblockedRosterParticipantAdapterList; }
            // Unsubscribing before subscribing keeps one handler per collection, so assigning the
            // list to itself, as several handlers here do, leaves subscriptions as they were but
            // re-raises notices for the list, its header count and BlockButtonIsEnabled.
            set
            {
                if (unblockedRosterParticipantAdapterList != null)
                {
                    unblockedRosterParticipantAdapterList.CollectionChanged -= UnblockedRosterParticipantAdapterList_CollectionChanged;
                }
                unblockedRosterParticipantAdapterList = value;
                if (unblockedRosterParticipantAdapterList != null)
                {
                    unblockedRosterParticipantAdapterList.CollectionChanged += UnblockedRosterParticipantAdapterList_CollectionChanged;
                }
                OnPropertyChanged(() => UnblockedRosterParticipantAdapterList);
                OnPropertyChanged(() => UnBlockedParticipantHeader);
                OnPropertyChanged(() => BlockButtonIsEnabled);
            }
        }

        private ObservableCollection<RosterParticipantTableAdapter> blockedRosterParticipantAdapterList;

        public ObservableCollection<RosterParticipantTableAdapter> BlockedRosterParticipantAdapterList
        {
            get { return blockedRosterParticipantAdapterList; }
            // Same pattern as the active list, notifying the removed header and
            // UnblockButtonIsEnabled.
            set
            {
                if (blockedRosterParticipantAdapterList != null)
                {
                    blockedRosterParticipantAdapterList.CollectionChanged -= BlockedRosterParticipantAdapterList_CollectionChanged;
                }
                blockedRosterParticipantAdapterList = value;
                if (blockedRosterParticipantAdapterList != null)
                {
                    blockedRosterParticipantAdapterList.CollectionChanged += BlockedRosterParticipantAdapterList_CollectionChanged;
                }
                OnPropertyChanged(() => BlockedRosterParticipantAdapterList);
                OnPropertyChanged(() => UnblockButtonIsEnabled);
                OnPropertyChanged(() => BlockedParticipantHeader);

            }
        }


        #endregion Properties

        #region Events

        /// <summary>
        /// Raised with a generic Exception when a service call fails; the page shows it to the
        /// user.
        /// </summary>
        public event Action<Exception> ErrorEvent;

        #endregion Events

        /// <summary>
        /// Used by the XAML, which creates the model as the page's DataContext; CourseId is set
        /// afterwards by the page.
        /// </summary>
        public RosterModel()
        {
            // Collections are assigned through the setters so their CollectionChanged handlers are
            // attached before any entry arrives.
            RosterParticipants = new ObservableCollection<RosterEntryV4>();
            UnblockedRosterParticipantAdapterList = new ObservableCollection<RosterParticipantTableAdapter>();
            BlockedRosterParticipantAdapterList = new ObservableCollection<RosterParticipantTableAdapter>();

            InitializeCommands();
            // Starts on index 0, the active students tab.
            TabControlIndex = 0;
        }

        #region Commands

        private void InitializeCommands()
        {
            BlockStudentsCommand = new RelayCommand(BlockStudents);
            UnblockStudentsCommand = new RelayCommand(UnblockStudents);
            ToggleAllUnblockedSelectionCommand = new RelayCommand(ToggleAllUnblockedSelection);
            ToggleAllBlockedSelectionCommand = new RelayCommand(ToggleAllBlockedSelection);
        }

        public RelayCommand BlockStudentsCommand { get; private set; }
        public RelayCommand UnblockStudentsCommand { get; private set; }
        public RelayCommand ToggleAllUnblockedSelectionCommand { get; private set; }
        public RelayCommand ToggleAllBlockedSelectionCommand { get; private set; }

        /// <summary>
        /// Gathers the ids of checked active adapters and asks the service to block them. The lists
        /// are not changed here: after success LoadRoster fetches the roster again, and each
        /// student lands in the removed tab by the BlockedUser flag the server returns.
        /// </summary>
        private void BlockStudents(object ignore)
        {
            var studentIDs = new List<Guid>();

            foreach (var item in UnblockedRosterParticipantAdapterList)
            {
                if (item.Selected)
                {
                    studentIDs.Add(item.Id);
                }
            }
            SpinnerIsActive = true;

            DependencyResolver.Instance.CredentialedRestApi.BlockStudents(CourseId, studentIDs, (obj, error, payload) =>
            {
                // The spinner is cleared before either outcome, so it also stops on failure.
                SpinnerIsActive = false;

                // On failure the roster is left as it was; the payload is tagged with the calling
                // context and the course before logging.
                if (error != null)
                {
                    payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    payload.CourseId = CourseId.ToString();
                    EventLogger.Logger.LogEventPayload(payload);

                    InvokeEvent(ErrorEvent, new Exception(String.Format("Could not change block status for students")));
                    return;
                }
                LoadRoster();
            });
        }

        /// <summary>
        /// Mirror of BlockStudents for checked removed adapters; the reload after success moves
        /// them back to the active tab.
        /// </summary>
        private void UnblockStudents(object ignore)
        {
            var studentIDs = new List<Guid>();

            foreach (var item in BlockedRosterParticipantAdapterList)
            {
                if (item.Selected)
                {
                    studentIDs.Add(item.Id);
                }
            }
            SpinnerIsActive = true;

            DependencyResolver.Instance.CredentialedRestApi.UnblockStudents(CourseId, studentIDs, (obj, error, payload) =>
            {
                SpinnerIsActive = false;

                if (error != null)
                {
                    payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    payload.CourseId = CourseId.ToString();
                    EventLogger.Logger.LogEventPayload(payload);

                    InvokeEvent(ErrorEvent, new Exception(String.Format("Could not change block status for students")));
                    return;
                }
                LoadRoster();
            });
        }

        /// <summary>
        /// Flips the header flag first, then copies the new value to every active adapter. Example:
        /// flag false with three rows gives flag true and three checked rows, and each adapter
        /// change refreshes the Remove button through its PropertyChanged handler.
        /// </summary>
        private void ToggleAllUnblockedSelection(object ignore)
        {
            AllUnblockedSelected = !AllUnblockedSelected;

            foreach (var item in UnblockedRosterParticipantAdapterList)
            {
                item.Selected = AllUnblockedSelected;
            }
        }

        private void ToggleAllBlockedSelection(object ignore)
        {
            AllBlockedSelected = !AllBlockedSelected;

            foreach (var item in BlockedRosterParticipantAdapterList)
            {
                item.Selected = AllBlockedSelected;
            }
        }

        /// <summary>
        /// Replays roster changes onto the adapter lists. Example: the Reset raised by Clear in
        /// LoadRoster empties both lists, then each following Add wraps one entry in a new adapter
        /// and files it by BlockedUser.
        /// </summary>
        private void RosterParticipants_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Header check boxes are cleared on every roster change, since the lists they
            // summarize have changed.
            AllUnblockedSelected = false;
            AllBlockedSelected = false;

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                BlockedRosterParticipantAdapterList.Clear();
                UnblockedRosterParticipantAdapterList.Clear();
            }
            else
            {
                // Removed entries are matched by Id in both lists; in the list that does not hold
                // the entry FirstOrDefault yields null and Remove(null) just returns false.
                if (e.OldItems != null)
                {
                    foreach (RosterEntryV4 rosterEntry in e.OldItems)
                    {
                        BlockedRosterParticipantAdapterList.Remove(BlockedRosterParticipantAdapterList.FirstOrDefault(item => item.Id == rosterEntry.Id));
                        UnblockedRosterParticipantAdapterList.Remove(UnblockedRosterParticipantAdapterList.FirstOrDefault(item => item.Id == rosterEntry.Id));
                    }
                }

                // A Replace carries both old and new items, so the entry is removed and then
                // re-added, switching lists if its BlockedUser flag changed.
                if (e.NewItems != null)
                {
                    foreach (RosterEntryV4 rosterEntry in e.NewItems)
                    {
                        var item = new RosterParticipantTableAdapter(rosterEntry);

                        if (rosterEntry.BlockedUser)
                        {
                            BlockedRosterParticipantAdapterList.Add(item);
                        }
                        else
                        {
                            UnblockedRosterParticipantAdapterList.Add(item);
                        }
                    }
                }
            }
            // Self-assignments re-run both setters so both headers and both button states are
            // announced again after the lists changed.
            UnblockedRosterParticipantAdapterList = UnblockedRosterParticipantAdapterList;
            BlockedRosterParticipantAdapterList = BlockedRosterParticipantAdapterList;
        }

        /// <summary>
        /// Hooks each added adapter's PropertyChanged and unhooks removed ones, so checking a row
        /// re-evaluates the Remove button.
        /// </summary>
        private void UnblockedRosterParticipantAdapterList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (RosterParticipantTableAdapter oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= OnUnblockedRosterParticipantAdapterPropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (RosterParticipantTableAdapter newItem in e.NewItems)
                {
                    newItem.PropertyChanged += OnUnblockedRosterParticipantAdapterPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Same bookkeeping for removed adapters and the Restore button.
        /// </summary>
        private void BlockedRosterParticipantAdapterList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (RosterParticipantTableAdapter oldItem in e.OldItems)
                {
                    oldItem.PropertyChanged -= OnBlockedRosterParticipantAdapterPropertyChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (RosterParticipantTableAdapter newItem in e.NewItems)
                {
                    newItem.PropertyChanged += OnBlockedRosterParticipantAdapterPropertyChanged;
                }
            }
        }
        /// <summary>
        /// Any adapter property change re-runs the list setter, which re-announces the header and
        /// BlockButtonIsEnabled.
        /// </summary>
        private void OnUnblockedRosterParticipantAdapterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UnblockedRosterParticipantAdapterList = UnblockedRosterParticipantAdapterList;
        }

        private void OnBlockedRosterParticipantAdapterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            BlockedRosterParticipantAdapterList = BlockedRosterParticipantAdapterList;
        }

        /// <summary>
        /// Setting each collection to null runs its setter and detaches this model's
        /// CollectionChanged handlers; the header and button getters treat the null lists as empty.
        /// </summary>
        public override void Dispose()
        {
            RosterParticipants = null;
            UnblockedRosterParticipantAdapterList = null;
            BlockedRosterParticipantAdapterList = null;
        }

        /// <summary>
        /// Linear scan for the entry whose Id matches the conflict's RegisteredUserId; returns null
        /// when that user is not on the roster.
        /// </summary>
        public RosterEntryV4 FindCurrentOwner(ClickerConflict c)
        {
            foreach (var participant in RosterParticipants)
            {
                if (participant.Id == c.RegisteredUserId )
                {
                    return participant;
                }
            }
            return null;
        }

        /// <summary>
        /// For each id in ConflictUsersId, adds every roster entry with that Id, so the result
        /// follows ConflictUsersId order and ids missing from the roster are skipped. Example: ids
        /// A and B with only B on the roster give just B.
        /// </summary>
        public List<RosterEntryV4> FindConflictedParticipants(ClickerConflict c)
        {
            List<RosterEntryV4> retval = new List<RosterEntryV4>();

            foreach (var conflictUserId in c.ConflictUsersId)
            {
                foreach (var participant in RosterParticipants)
                {
                    if (participant.Id == conflictUserId)
                    {
                        retval.Add(participant);
                    }
                }
            }

            return retval;
        }
        #endregion Commands

        #region Network

        /// <summary>
        /// Requests the course roster and, on success, clears RosterParticipants and adds each
        /// participant; the Clear and the Adds drive RosterParticipants_CollectionChanged to
        /// rebuild both adapter lists.
        /// </summary>
        public void LoadRoster()
        {
            SpinnerIsActive = true;
            DependencyResolver.Instance.CredentialedRestApi.GetRoster(CourseId, new NetworkRequestCallback<CourseRosterV4>((obj, error, payload) =>
            {
                SpinnerIsActive = false;

                // On failure the current roster stays; this payload is also tagged with the quiz
                // session type before logging.
                if (error != null)
                {
                    payload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                    payload.SessionType = EventLogger.PAYLOAD_SESSION_TYPE_QUIZ;
                    payload.CourseId = CourseId.ToString();
                    EventLogger.Logger.LogEventPayload(payload);

                    InvokeEvent(ErrorEvent, new Exception(String.Format("Could not load roster")));
                    return;
                }

                RosterParticipants.Clear();
                foreach (var item in obj.RosterEntries)
                {
                    RosterParticipants.Add(item);
                }
            }));
        }

        #endregion Network
    }
}
