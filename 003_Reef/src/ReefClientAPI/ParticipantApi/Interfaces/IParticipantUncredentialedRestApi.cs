/*
 * Declares participant account creation; unlike the facilitator version it takes an institution
 * Guid and its callback yields object rather than Credentials.
 */
using System;
using ReefClientAPI.Participant;

using ReefClientAPI.Services.Implementations;

namespace ReefClientAPI.ParticipantApi.Interfaces
{
	public interface IParticipantUncredentialedRestApi
	{
		void CreateAccount(String firstName, String lastName, String email, String password, Guid institutionId, NetworkRequestCallback<object> callback);
	}
}
