using System;

namespace Reef
{
	/// <summary>
	/// Used by the AttendeesViewModel to keep its lists in step with attendance check-ins. Uniquely identifies a participant model and their top level adapter view
	/// </summary>
	public interface AttendanceParticipantIdentifiable
	{
		Guid Id { get; }
		void Update(AttendanceParticipantResponseV1 attendanceParticipantResponseV1);
	}
}
