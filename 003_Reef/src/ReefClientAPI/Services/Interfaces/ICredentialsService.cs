/*
 * Declares a holder that exposes the current Credentials as a readable and writable property.
 */
using Reef;

namespace ReefClientAPI.Services.Interfaces
{
	public interface ICredentialsService
	{
		Credentials Credentials { get; set; }
	}
}
