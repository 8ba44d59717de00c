/*
 * Prepares a clicker conflict for display: the clicker id, the registered owner's name, and a
 * sorted list of every student who shares the clicker. When a student list is assigned, each
 * student is wrapped in a RosterConflictInfo, flagged as conflicted unless their Id matches the
 * owner's. The list is then sorted by "Last, First" name. The constructor must set the owner
 * before the student list, because building that list reads ClickerOwner.Id.
 */
using System;
using System.Collections.Generic;

namespace Reef
{
    public class RosterConflictViewModel : Utilities.ObservableValidationObject
    {
        private ClickerConflict conflict;
        private RosterEntryV4 clickerOwner;
        private List<RosterEntryV4> conflictingStudents;

        public string ClickerOwnerName
        {
            get
            {
                if (ClickerOwner != null)
                {
                    // Returns "First Last", or an empty string when no owner has been set.
                    return ClickerOwner.FirstName + " " + ClickerOwner.LastName;
                }
                return "";
            }
        }

        public string ConflictingClickerId
        {
            get
            {
                if (Conflict != null)
                {
                    return Conflict.ClickerId;
                }
                return "";
            }
        }

        /// <summary>
        /// Stays null when the parameterless constructor is used, because only the
        /// ConflictingStudents setter builds it.
        /// </summary>
        public List<RosterConflictInfo> ConflictingStudentsInfo
        {
            get;
            set;
        }

        private ClickerConflict Conflict
        {
            get
            {
                return conflict;
            }
            set
            {
                if (conflict != value)
                {
                    conflict = value;
                    OnPropertyChanged(() => Conflict);
                    // ConflictingClickerId is derived from Conflict, so bindings to it are
                    // notified as well.
                    OnPropertyChanged(() => ConflictingClickerId);
                }
            }
        }

        private RosterEntryV4 ClickerOwner
        {
            get
            {
                return clickerOwner;
            }
            set
            {
                if (clickerOwner != value)
                {
                    clickerOwner = value;
                    OnPropertyChanged(() => ClickerOwner);
                    // ClickerOwnerName is derived from the owner, so its binding is refreshed
                    // together with it.
                    OnPropertyChanged(() => ClickerOwnerName);
                }
            }
        }

        private List<RosterEntryV4> ConflictingStudents
        {
            get
            {
                return conflictingStudents;
            }
            set
            {
                // Requires a non-null list and an owner already set; each assignment replaces
                // ConflictingStudentsInfo with a newly built, sorted list.
                conflictingStudents = value;

                ConflictingStudentsInfo = new List<RosterConflictInfo>();
                foreach (RosterEntryV4 student in conflictingStudents)
                {
                    // Only the owner, matched by Id rather than by reference, is left unflagged;
                    // every other student sharing the clicker is marked conflicted.
                    RosterConflictInfo info = new RosterConflictInfo(student, (ClickerOwner.Id != student.Id));
                    ConflictingStudentsInfo.Add(info);
                }
                ConflictingStudentsInfo.Sort();

                OnPropertyChanged(() => this.ConflictingStudentsInfo);
            }
        }

        public class RosterConflictInfo : IComparable
        {

            public String Name
            {
                get;
                set;
            }

            public bool IsConflicted
            {
                get;
                set;
            }

            public RosterEntryV4 Participant
            {
                get;
                set;
            }

            public RosterConflictInfo()
            {
                Name = "";
                IsConflicted = false;
            }

            public RosterConflictInfo(RosterEntryV4 participant, bool isConflicted)
            {
                // Stored as "Last, First" so that sorting by Name orders the list by surname.
                Name = participant.LastName + ", " + participant.FirstName;
                IsConflicted = isConflicted;
                Participant = participant;
            }

            int IComparable.CompareTo(Object obj)
            {
                RosterConflictInfo other = (RosterConflictInfo)obj;

                // Orders entries by Name using culture-aware string comparison; this is what
                // List.Sort uses above.
                return String.Compare(this.Name, other.Name);
            }
        }

        public RosterConflictViewModel()
        {
        }

        public RosterConflictViewModel(List<RosterEntryV4> allConflictingStudents, RosterEntryV4 clickerOwner, ClickerConflict conflict)
        {
            this.Conflict = conflict;
            this.ClickerOwner = clickerOwner;
            // Set last because the setter reads ClickerOwner, which the previous line assigns.
            this.ConflictingStudents = allConflictingStudents;
        }
    }
}
