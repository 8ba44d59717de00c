/*
 * Gives a Credentials property that holds no copy of its own. Every read calls the storage
 * service's LoadCredentials and every write calls UpdateCredentials. So a read always reflects
 * whatever the storage currently holds, including changes made directly through the storage
 * service.
 */
namespace ReefClientAPI.Services.Implementations
{
    using Reef;

    using ReefClientAPI.Services.Interfaces;

    /// <summary>
    /// Credentials Service stores credentials.
    /// The storage itself is abstracted in the ICredentialsStorageService.
    /// </summary>
    public class CredentialsService : ICredentialsService
    {
        private ICredentialsStorageService CredentialsStorageService { get; set; }

        public Credentials Credentials
        {
            get
            {
                return this.CredentialsStorageService.LoadCredentials();
            }

            set
            {
                this.CredentialsStorageService.UpdateCredentials(value);
            }
        }

        public CredentialsService(ICredentialsStorageService credentialsStorageService)
        {
            this.CredentialsStorageService = credentialsStorageService;
        }
    }
}
