/*
 * Web-launch arguments: OriginalArgs exposes the raw key/value strings, and each Consume method
 * returns a login, start-poll or start-quiz token as a nullable Guid.
 */
using ReefClientAPI.Apis.FacilitatorApi.Interfaces;
using ReefClientAPI.FacilitatorApi.Interfaces;
using ReefClientAPI.Services.Interfaces;
using System;
using System.Collections.Generic;

namespace Reef.Services
{
    public interface IWebLaunchService
    {
        Dictionary<string, string> OriginalArgs { get; }

        void ConsumeAll();
        Guid? ConsumeLoginToken();
        Guid? ConsumeStartPollToken();
        Guid? ConsumeStartQuizToken();
    }
}
