/*
 * Roster data bound to JSON: a list of entries, each a person with contact details, owned clicker
 * ids, per-clicker conflicts, and flags for self-removed or blocked users. Each conflict names a
 * clicker, a conflict type, the users involved and the current owner. Computed properties on an
 * entry, excluded from JSON, split its clickers into conflicted and non-conflicted ids and flag
 * entries that carry a non-registered clicker id. IdList wraps a plain Guid list for JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Reef {

    [Serializable]
    public class CourseRosterV4
    {

        public const String MULTIPLE_REGISTERED_CLICKER_MESSAGE = "MULTIPLE_REGISTERED_CLICKER";

        [JsonProperty("rosterEntries")]
        public List<RosterEntryV4> RosterEntries { get; set; }

        public CourseRosterV4()
        {
            this.RosterEntries = new List<RosterEntryV4>();
        }
    }

    [Serializable]
    public class ClickerConflict
    {

        [JsonProperty("clickerId")]
        public string ClickerId { get; set; }

        /// <summary>
        /// The JSON name differs from the property name here and on RegisteredUserId below, so
        /// match payloads by the JSON names.
        /// </summary>
        [JsonProperty("conflictType")]
        public string ConflictMessage { get; set; }

        [JsonProperty("conflictUsers")]
        public Guid[] ConflictUsersId { get; set; }

        [JsonProperty("curOwner")]
        public Guid RegisteredUserId { get; set; }

        public ClickerConflict()
        {
            // Starts with empty strings and an empty array, so reading a fresh conflict does not
            // hit null; RegisteredUserId stays Guid.Empty.
            this.ClickerId = "";
            this.ConflictMessage = "";
            this.ConflictUsersId = new Guid[] { };
        }

    }

    [Serializable]
    public class IdList
    {

        [JsonProperty("ids")]
        public List<Guid> Ids { get; set; }

        public IdList()
        {
            this.Ids = new List<Guid>();
        }

        public IdList(List<Guid> list)
        {
            // Stores the caller's list reference itself. Later changes made by the caller show up
            // in Ids, and a null argument leaves Ids null.
            this.Ids = list;
        }
    }

    [Serializable]
    public class RosterEntryV4
    {

        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("studentId")]
        public string StudentID { get; set; }

        [JsonProperty("clickerIds")]
        public string[] Clickers { get; set; }

        [JsonProperty("clickerConflicts")]
        public ClickerConflict[] Conflicts { get; set; }

        [JsonProperty("nonRegisteredClickerId")]
        public string NonRegisteredClickerId { get; set; }

        [JsonProperty("selfRemoved")]
        public Boolean SelfRemoved { get; set; }

        [JsonProperty("blockedUser")]
        public Boolean BlockedUser { get; set; }

        [JsonIgnore]
        public bool IsUnregistered
        {
            get
            {
                // True only for a non-null, non-empty id. The constructor sets an empty string, so
                // a fresh entry counts as registered.
                return !String.IsNullOrEmpty(this.NonRegisteredClickerId);
            }
        }

        [JsonIgnore]
        public List<string> ConflictedClickers
        {
            get
            {
                // Rebuilt on each read from Conflicts, in their order and with duplicates kept. It
                // is a new list, so editing it changes nothing in the entry.
                List<String> clickerIds = new List<string>();
                foreach (ClickerConflict conflict in this.Conflicts)
                {
                    clickerIds.Add(conflict.ClickerId);
                }
                return clickerIds;
            }
        }

        [JsonIgnore]
        public List<string> NonConflictedClickers
        {
            get
            {
                // Keeps the Clickers order and drops every id named by any conflict. Example:
                // Clickers A, B and C with one conflict on B give A and C. Each read rebuilds both
                // lists, and the Contains check scans the conflicted list once per clicker.
                List<String> remainingClickerIds = new List<string>();
                List<String> conflictedClickerIds = this.ConflictedClickers;
                foreach (String clickerId in this.Clickers)
                {
                    if (!conflictedClickerIds.Contains(clickerId))
                    {
                        remainingClickerIds.Add(clickerId);
                    }
                }
                return remainingClickerIds;
            }
        }

        public RosterEntryV4()
        {
            // Every string and array starts non-null so the computed properties can iterate them
            // on a fresh entry; Id stays Guid.Empty.
            this.NonRegisteredClickerId = "";
            this.FirstName = "";
            this.LastName = "";
            this.Email = "";
            this.StudentID = "";
            this.Clickers = new String[] { };
            this.Conflicts = new ClickerConflict[] { };
        }
        
    }

}
