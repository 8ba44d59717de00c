/*
 * Turns one RosterEntryV4 into a flat table row. The row holds a display name, status text, and a
 * comma-joined clicker list split into conflicted and non-conflicted parts. Conflict details come
 * from the entry's first conflict only. Only Selected raises a change notification, sent through
 * the current thread's dispatcher; the other properties are plain values filled in by the
 * constructor.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Threading;
using System.Threading;

namespace Reef
{
    public class RosterParticipantTableAdapter : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        
        public bool Selected 
        {
            get
            {
                return selected;
            }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    OnPropertyChanged("Selected");
                }
            } 
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string StudentID { get; set; }
        public string ConflictedClickers { get; set; }
        public string NonConflictedClickers { get; set; }
        /// <summary>
        /// Conflicted ids come first, so rows sort by them: "11, 22" plus ", 33" gives "11, 22,
        /// 33". A null part counts as empty in the concatenation.
        /// </summary>
        public string ClickerSortValue
        {
            get
            {
                return ConflictedClickers + NonConflictedClickers;
            }
        }
        public bool SelfRemoved { get; set; }
        public string StatusText
        {
            get
            {
                if (this.SelfRemoved)
                    return "Dropped";
                else
                    return "Active";
            }
        }
        public bool Block { get; set; }

        public bool ConflictExists { get; set; }

        public string ConflictMessage { get; set; }
        // indicates true if this is represents a clicker only
        public bool ClickerOnly { get; set; }

        public ClickerConflict Conflict { get; set; }

        public const string NOT_REGISTERED = "-- Not Registered --";
        private const string CLICKER_CONFLICT_HOVER_TEXT = "Clicker ID registered to multiple students";
        private bool selected;



        /// <summary>
        /// Only MULTIPLE_REGISTERED_CLICKER has hover text; any other message type gives an empty
        /// string.
        /// </summary>
        private string GetHoverTextForMessageType(string s)
        {
            switch (s)
            {
                case "MULTIPLE_REGISTERED_CLICKER":
                    return CLICKER_CONFLICT_HOVER_TEXT;
                default:
                    break;
            }
            return "";
        }
        
        public RosterParticipantTableAdapter(RosterEntryV4 participant)
        {
            SelfRemoved = participant.SelfRemoved;

            if(participant.Conflicts.Length > 0)
            {
                Conflict = participant.Conflicts[0];
            }
            else
            {
                Conflict = null;
            }
            // A conflict counts only when its registered user id differs from this participant's
            // id.
            if(Conflict != null && Conflict.RegisteredUserId != participant.Id)
            {
                ConflictExists = true;
                ConflictMessage = GetHoverTextForMessageType(Conflict.ConflictMessage);
            }
            else
            {
                ConflictExists = false;
            }
            ClickerOnly = participant.IsUnregistered;
            // Clicker-only rows show the placeholder name and their single clicker id, while
            // LastName and ConflictedClickers stay null.
            if (ClickerOnly)
            {
                Name = NOT_REGISTERED;
                NonConflictedClickers = participant.NonRegisteredClickerId;
            }
            else
            {
                LastName = participant.LastName;
                Name = participant.LastName + ", " + participant.FirstName;

                if (ConflictExists)
                {
                    ConflictedClickers = string.Join(", ", participant.ConflictedClickers);
                    // The leading separator lets ClickerSortValue join both parts directly:
                    // conflicted ["11","22"] and non-conflicted ["33"] give "11, 22" and ", 33".
                    // With no non-conflicted clickers, this field stays null.
                    if (participant.NonConflictedClickers.Count > 0)
                    {
                        NonConflictedClickers = ", ";
                        NonConflictedClickers += string.Join(", ", participant.NonConflictedClickers);
                    }
                }
                else
                {
                    ConflictedClickers = "";
                    // Sorting a copy leaves the participant's own Clickers array in its original
                    // order; ["C3","A1"] becomes "A1, C3".
                    string[] clickers = new string[participant.Clickers.Length];
                    Array.Copy(participant.Clickers, clickers, participant.Clickers.Length);
                    Array.Sort(clickers);
                    NonConflictedClickers = string.Join(", ", clickers);
                }
            }
            this.Id = participant.Id;
            this.Email = participant.Email;
            this.StudentID = participant.StudentID;
            this.Block = participant.BlockedUser;
        }


        public void OnPropertyChanged(string propertyName)
        {
            // FromThread returns null when the calling thread has no dispatcher, and then no
            // notification is raised; otherwise the handler runs synchronously through that
            // thread's dispatcher.
            Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            PropertyChangedEventHandler handler = PropertyChanged;
            if (dispatcher != null && handler != null)
                dispatcher.Invoke(handler, this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
