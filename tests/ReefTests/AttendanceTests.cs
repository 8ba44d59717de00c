/*
 * Tests how AttendeesViewModel's private static PopulateCollectionFromAttendanceData sorts
 * attendance responses into an attending and a not-attending collection. The method is reached by
 * reflection, with its generic parameter closed over the local Row type. The test calls it twice
 * on the same two collections, so the second call shows how existing rows are updated and moved,
 * and how a participant missing from the new list is dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using Reef;
using Xunit;

namespace ReefTests
{
    // AttendeesViewModel instances and the participant adapters need WPF (Dispatcher, Application) at run
    // time, so the check-in rule is run on its static list update with a plain row type.
    public class AttendanceTests
    {
        /// <summary>
        /// Keeps the user id and status of the last response passed to Update, so the assertions
        /// can check both which rows exist and what status each one holds.
        /// </summary>
        private class Row : AttendanceParticipantIdentifiable
        {
            public Guid Id { get; private set; }
            public string Status { get; private set; }

            public void Update(AttendanceParticipantResponseV1 response)
            {
                Id = response.UserId;
                Status = response.AttendanceStatus;
            }
        }

        private static void Populate(List<AttendanceParticipantResponseV1> participants, Collection<Row> attending, Collection<Row> nonAttending)
        {
            // GetMethod returns null if the method is renamed or its visibility changes, and the
            // test then fails with a NullReferenceException rather than an assertion. Invoke wraps
            // anything the method throws in a TargetInvocationException.
            typeof(AttendeesViewModel).GetMethod("PopulateCollectionFromAttendanceData", BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(typeof(Row)).Invoke(null, new object[] { participants, attending, nonAttending });
        }

        private static AttendanceParticipantResponseV1 Participant(Guid id, string status)
        {
            return new AttendanceParticipantResponseV1 { UserId = id, AttendanceStatus = status };
        }

        [Fact]
        public void CheckInMovesAParticipantToAttendingAndLeavingDropsThem()
        {
            Guid ann = Guid.NewGuid(), bob = Guid.NewGuid(), cy = Guid.NewGuid();
            var attending = new Collection<Row>();
            var nonAttending = new Collection<Row>();

            Populate(new List<AttendanceParticipantResponseV1>
            {
                Participant(ann, AttendanceParticipantResponseV1.ATTENDANCE_STATUS_NOT_CHECKED_IN),
                Participant(bob, AttendanceParticipantResponseV1.ATTENDANCE_STATUS_NOT_ATTENDING),
                Participant(cy, AttendanceParticipantResponseV1.ATTENDANCE_STATUS_CHECKED_IN)
            }, attending, nonAttending);
            // Only the checked-in status counts as attending. Both not-checked-in and
            // not-attending go to the other collection, in response order.
            Assert.Equal(new[] { cy }, new List<Row>(attending).ConvertAll(r => r.Id));
            Assert.Equal(new[] { ann, bob }, new List<Row>(nonAttending).ConvertAll(r => r.Id));
            // Kept so the second call can be shown to move this same instance rather than create a
            // new row for ann.
            Row annRow = nonAttending[0];

            // ann checks in, cy is no longer in the course's attendance
            Populate(new List<AttendanceParticipantResponseV1>
            {
                Participant(ann, AttendanceParticipantResponseV1.ATTENDANCE_STATUS_CHECKED_IN),
                Participant(bob, AttendanceParticipantResponseV1.ATTENDANCE_STATUS_NOT_ATTENDING)
            }, attending, nonAttending);
            // The single attending row is the instance kept earlier, now updated to checked in. cy
            // has no response this time and is no longer in either collection.
            Assert.Same(annRow, Assert.Single(attending));
            Assert.Equal(AttendanceParticipantResponseV1.ATTENDANCE_STATUS_CHECKED_IN, annRow.Status);
            Assert.Equal(bob, Assert.Single(nonAttending).Id);
        }
    }
}
