/*
 * Contract for exchanging a launch-token Guid for Credentials, which are delivered through a
 * NetworkRequestCallback.
 */
using System;
using Reef;
using ReefClientAPI.Services.Implementations;

namespace ReefClientAPI.Apis.FacilitatorApi.Interfaces
{
    /// <summary>
    /// Interface for the rest api for launches from LTI-compatible LMSs
    /// </summary>
    public interface ILtiRestApi
    {
        /// <summary>
        /// Method to login using a launch token.  The equivelant of /lti/account/autologintoken/{token}
        /// </summary>
        /// <param name="token">Guid token supplied from server</param>
        /// <param name="callback">Callback with credentials.  Gets called when the login is successful or when an error occurs.</param>
        void LoginWithLaunchToken(Guid token, NetworkRequestCallback<Credentials> callback);
    }
}
