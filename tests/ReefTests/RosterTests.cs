/*
 * Tests how RosterParticipantTableAdapter presents a roster entry: whether a clicker conflict is
 * flagged, how clicker ids split into conflicted and other, the display name and the status. Owner
 * and Other are fixed ids, so one conflict can name one as the registered user and the other as
 * conflicting.
 */
using System;
using Reef;
using Xunit;

namespace ReefTests
{
    public class RosterTests
    {
        private static readonly Guid Owner = new Guid("11111111-1111-1111-1111-111111111111");
        private static readonly Guid Other = new Guid("22222222-2222-2222-2222-222222222222");

        /// <summary>
        /// Every entry shares the name Ann Lee; only id, clickers and conflicts vary.
        /// </summary>
        private static RosterEntryV4 Entry(Guid id, string[] clickers, params ClickerConflict[] conflicts)
        {
            return new RosterEntryV4 { Id = id, FirstName = "Ann", LastName = "Lee", Clickers = clickers, Conflicts = conflicts };
        }

        [Fact]
        public void AClickerRegisteredToAnotherStudentIsFlaggedOnlyOnTheNonOwner()
        {
            // C1 is registered to Owner, and Other is listed as also claiming it.
            var conflict = new ClickerConflict { ClickerId = "C1", ConflictMessage = CourseRosterV4.MULTIPLE_REGISTERED_CLICKER_MESSAGE, RegisteredUserId = Owner, ConflictUsersId = new[] { Other } };

            var other = new RosterParticipantTableAdapter(Entry(Other, new[] { "C1", "A2" }, conflict));
            Assert.True(other.ConflictExists);
            Assert.Equal("Clicker ID registered to multiple students", other.ConflictMessage);
            // Only C1 is in conflict; the remaining clickers follow with a leading ", " separator.
            Assert.Equal("C1", other.ConflictedClickers);
            Assert.Equal(", A2", other.NonConflictedClickers);
            // Name is shown last name first.
            Assert.Equal("Lee, Ann", other.Name);

            var owner = new RosterParticipantTableAdapter(Entry(Owner, new[] { "C1", "B3", "A2" }, conflict));
            // The registered owner is not flagged, though the conflict stays attached to the
            // entry.
            Assert.False(owner.ConflictExists);
            Assert.Same(conflict, owner.Conflict);
            Assert.Equal("", owner.ConflictedClickers);
            // With nothing to flag, all of the owner's clickers are listed sorted: A2, B3, C1.
            Assert.Equal("A2, B3, C1", owner.NonConflictedClickers);
        }

        [Fact]
        public void AnUnregisteredClickerShowsAsNotRegisteredAndADroppedStudentAsDropped()
        {
            // An entry with only an unregistered clicker id and no clickers or conflicts.
            var clickerOnly = new RosterEntryV4 { Id = Other, NonRegisteredClickerId = "9F", Clickers = new string[0], Conflicts = new ClickerConflict[0] };
            var adapter = new RosterParticipantTableAdapter(clickerOnly);
            Assert.True(adapter.ClickerOnly);
            Assert.Equal(RosterParticipantTableAdapter.NOT_REGISTERED, adapter.Name);
            Assert.Equal("9F", adapter.NonConflictedClickers);
            Assert.Null(adapter.Conflict);

            var dropped = Entry(Owner, new string[0]);
            // Only SelfRemoved is changed from the plain entry, so it alone produces the Dropped
            // status.
            dropped.SelfRemoved = true;
            Assert.Equal("Dropped", new RosterParticipantTableAdapter(dropped).StatusText);
        }
    }
}
