/*
 * Orders roster entries with registered participants first, sorted by last name, and unregistered
 * clickers after them, sorted by clicker id; an unregistered x against a registered y returns 1.
 */
using System;
using System.Collections.Generic;

namespace Reef
{
    public class SessionParticipantComparer : IComparer<RosterEntryV4>
    {
        public int Compare(RosterEntryV4 x, RosterEntryV4 y)
        {
            if (x.IsUnregistered)
            {
                if (y.IsUnregistered)
                    return x.NonRegisteredClickerId.CompareTo(y.NonRegisteredClickerId);
                else
                    return 1;
            }
            else if (y.IsUnregistered)
                return -1;
            return x.LastName.CompareTo(y.LastName);
        }
    }
}
