/*
 * Contract for exchanging a launch-token Guid for Credentials, which are delivered through a
 * NetworkRequestCallback.
 */
using Reef;
using ReefClientAPI.Apis.FacilitatorApi.Interfaces;
using ReefClientAPI.Services.Implementations;
using System;

namespace ReefClientAPI.Apis.FacilitatorApi.Interfaces
{
    public interface ILtiRestApi
    {
        void LoginWithLaunchToken(Guid token, NetworkRequestCallback<Credentials> callback);
    }
}
