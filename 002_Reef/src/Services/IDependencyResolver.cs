/*
 * Central wiring for the facilitator client: exposes web-launch, credentials and REST services,
 * and constructs polling or quizzing session sockets for a given session and course.
 */
using ReefClientAPI.Services.Interfaces;
using ReefClientAPI.FacilitatorApi.Interfaces;
using ReefClientAPI.Apis.FacilitatorApi.Interfaces;
using System;

namespace Reef.Services
{
    internal interface IDependencyResolver
    {
        IWebLaunchService WebLaunchService { get; }
        ICredentialsService CredentialsService { get; }
        IFacilitatorUncredentialedApi UncredentialedRestApi { get; }
        IFacilitatorCredentialedRestApi CredentialedRestApi { get; }
        ISearchRestApi SearchRestApi { get; }
        ILtiRestApi LtiRestApi { get; }

        FacilitatorSessionSocket CreatePollingFacilitatorSessionSocket(Guid sessionId, Guid courseId);
        FacilitatorSessionSocket CreateQuizzingFacilitatorSessionSocket(Guid sessionId, Guid courseId);
        /// <summary>
        /// Needs a FacilitatorSessionSocket, so call one of the Create...SessionSocket methods
        /// first.
        /// </summary>
        IFacilitatorSocketApi CreateFacilitatorSocketApi(FacilitatorSessionSocket socket);
        void Initialize(string webLaunchUrl);
        /// <summary>
        /// Paired with EndCredentialsService, which takes no arguments.
        /// </summary>
        void StartCredentialsService(Credentials credentials);
        void EndCredentialsService();
    }
}
