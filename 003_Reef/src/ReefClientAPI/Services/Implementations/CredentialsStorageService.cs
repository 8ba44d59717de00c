/*
 * Keeps a single Credentials object in memory for the storage interface. Loading returns the held
 * object. Updating replaces it. Deleting sets it to null, so later loads return null until an
 * update.
 */
namespace ReefClientAPI.Services.Implementations
{
    using Reef;

    using ReefClientAPI.Services.Interfaces;

    public class CredentialsStorageService : ICredentialsStorageService
    {
        private Credentials Credentials { get; set; }

        public CredentialsStorageService(Credentials credentials)
        {
            this.Credentials = credentials;
        }

        public void DeleteCredentials()
        {
            this.Credentials = null;
        }

        public Credentials LoadCredentials()
        {
            return this.Credentials;
        }

        public void UpdateCredentials(Credentials credentials)
        {
            this.Credentials = credentials;
        }
    }
}
