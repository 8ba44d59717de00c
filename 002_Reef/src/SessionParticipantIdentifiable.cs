/*
 * Contract keyed by a stable Guid Id, whose implementer can be updated with a newer Participant.
 */
using System;

namespace Reef
{
	/// <summary>
	/// Used by the AttendeesViewModel to keep its lists in step with the session's participants. Uniquely identifies a participant model and their top level adapter view
	/// </summary>
	public interface SessionParticipantIdentifiable
	{
		Guid Id { get; }
		void Update(Participant participant);
	}
}
