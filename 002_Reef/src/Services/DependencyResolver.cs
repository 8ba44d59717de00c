/*
 * Holds one lazily created set of service and REST API objects for the app. Initialize builds the
 * APIs that need no credentials. StartCredentialsService later builds the credentials service and
 * the credentialed REST client, and EndCredentialsService drops them again, so the credentialed
 * members are null outside that span. The socket factories build WebSocket URLs and hand the
 * current CredentialsService to each socket.
 */
using Reef.Services.Implementations;
using ReefClientAPI.FacilitatorApi.Implementations;
using ReefClientAPI.FacilitatorApi.Interfaces;
using ReefClientAPI.Services.Implementations;
using ReefClientAPI.Services.Interfaces;
using System;

namespace Reef.Services
{
    class DependencyResolver : IDependencyResolver
    {
        private static IDependencyResolver instance;
        /// <summary>
        /// Created on first access; the private constructor leaves every member unset until
        /// Initialize and StartCredentialsService run.
        /// </summary>
        public static IDependencyResolver Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new DependencyResolver();
                }
                return instance;
            }
        }

        #region STORED_VARIABLES
        public IWebLaunchService WebLaunchService { get; private set; }

        public ICredentialsService CredentialsService { get; private set; }
        public IFacilitatorUncredentialedApi UncredentialedRestApi { get; private set; }
        public IFacilitatorCredentialedRestApi CredentialedRestApi { get; private set; }
        public ISearchRestApi SearchRestApi { get; private set; }
        public ReefClientAPI.Apis.FacilitatorApi.Interfaces.ILtiRestApi LtiRestApi { get; private set; }

        private RestRequestService CredentialedRestRequestService { get; set; }
        #endregion // STORED_VARIABLES

        ///
        /// Initialization
        ///
        private DependencyResolver()
        { }

        /// <summary>
        /// Each uncredentialed API gets its own RestRequestService.
        /// </summary>
        public void Initialize(string webLaunchUrl)
        {
            this.UncredentialedRestApi = new FacilitatorUncredentialedApi(new RestRequestService(""));
            this.SearchRestApi = new SearchRestApi(new RestRequestService(""));
            this.LtiRestApi = new ReefClientAPI.Apis.FacilitatorApi.Implementations.LtiRestApi(new RestRequestService(""));

            this.WebLaunchService = new WebLaunchService(webLaunchUrl);
        }

        public void StartCredentialsService(Credentials credentials)
        {
            // Tags later log events with this user id.
            EventLogger.Logger.UserID = credentials.UserId;
            ICredentialsStorageService credentialStorageService = new CredentialsStorageService(credentials);
            this.CredentialsService = new CredentialsService(credentialStorageService);
            this.CredentialedRestRequestService = new RestRequestService(CredentialsService, "");
            // QuizSettingsViewModel.UpdateQuizSettings calls through this member, so it is null
            // before StartCredentialsService and after EndCredentialsService.
            this.CredentialedRestApi = new FacilitatorCredentialedRestApi(CredentialedRestRequestService);
        }

        public void EndCredentialsService()
        {
            // WebLaunchService and the uncredentialed APIs survive; only the credential-bound
            // objects are released.
            CredentialsService = null;
            CredentialedRestRequestService = null;
            CredentialedRestApi = null;
        }

        ///
        /// Services Implementation
        ///
        public FacilitatorSessionSocket CreatePollingFacilitatorSessionSocket(Guid sessionId, Guid courseId)
        {
            string createWsUrl, reopenWsUrl;

            // the utc offset needs to be escaped to avoid problems with + chars
            var offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
            var fullString = offset.ToString();
            // Cuts the seconds from the offset text, so "-05:00:00" becomes "-05:00" and
            // "05:30:00" becomes "05:30", before it is percent-encoded into the URL.
            var offsetString = fullString.Substring(0, fullString.LastIndexOf(":"));
            createWsUrl = ServerPath.GET_WS_BASE("v2") + "/session/course/create/" + sessionId + "?courseId="
                + Uri.EscapeDataString(courseId.ToString()) + "&utcOffset=" + Uri.EscapeDataString(offsetString);
            // Reopening uses the unversioned base path and the session id alone.
            reopenWsUrl = ServerPath.GET_WS_BASE() + "/session/reopen/" + sessionId;

            return new FacilitatorSessionSocket(createWsUrl, reopenWsUrl, sessionId, CredentialsService);
        }

        public FacilitatorSessionSocket CreateQuizzingFacilitatorSessionSocket(Guid sessionId, Guid courseId)
        {
            string createWsUrl;

            // Quizzing sockets join by course id and use the same URL for both create and reopen.
            createWsUrl = ServerPath.GET_WS_BASE("v1") + "/session/quizadmin/join/" + courseId;
            return new FacilitatorSessionSocket(createWsUrl, createWsUrl, sessionId, CredentialsService);
        }

        public IFacilitatorSocketApi CreateFacilitatorSocketApi(FacilitatorSessionSocket socket)
        {
            // Shares the credentialed request service, which is null until StartCredentialsService
            // runs.
            return new FacilitatorSocketApi(CredentialedRestRequestService, socket);
        }
    }
}
