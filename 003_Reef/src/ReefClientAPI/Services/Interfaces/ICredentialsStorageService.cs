/*
 * Declares storing, loading and deleting a single Credentials object.
 */
using Reef;

namespace ReefClientAPI.Services.Interfaces
{
	public interface ICredentialsStorageService
	{
		void UpdateCredentials(Credentials credentials);
		void DeleteCredentials();
		Credentials LoadCredentials();
	}
}
