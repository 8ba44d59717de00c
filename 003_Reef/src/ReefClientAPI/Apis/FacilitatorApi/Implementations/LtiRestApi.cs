using System;
using System.Net;
using Reef;
using ReefClientAPI.Apis.FacilitatorApi.Interfaces;
using ReefClientAPI.Services.Implementations;
using ReefClientAPI.Services.Interfaces;

namespace ReefClientAPI.Apis.FacilitatorApi.Implementations
{
    /// <summary>
    /// REST API class for launches from LTI-compatible LMSs, working over HTTP.
    /// Since it holds no state other than the request service, it is safe to keep one around.
    /// </summary>
    public class LtiRestApi : ILtiRestApi
    {
        /// <summary>
        /// The underlying service that will perform HTTP requests.
        /// </summary>
        private IRestRequestService RestRequestService { get; set; }

        public LtiRestApi(IRestRequestService restRequestService)
        {
            //Intercept and convert the response to a Credentials object
            RestRequestService = new RestRequestLtiInterceptor(restRequestService);
        }

        /// <summary>
        /// Method to login using a launch token.  The equivelant of /lti/account/autologintoken/{token}
        /// </summary>
        /// <param name="token">Guid token supplied from server</param>
        /// <param name="callback">Callback with credentials.  Gets called when the login is successful or when an error occurs.</param>
        public void LoginWithLaunchToken(Guid token, NetworkRequestCallback<Credentials> callback)
        {
            HttpWebRequest tokenAutoLoginRequest = (HttpWebRequest)WebRequest.Create(ServerPath.GET_LTI_BASE() + "/account/autologintoken/" + token);
            tokenAutoLoginRequest.Method = "GET";

            RestRequestService.HttpRequest<LtiTokenAutoLoginResponse>(tokenAutoLoginRequest, null, (autoLoginResponse, error, payload) =>
            {
                if (error != null)
                {
                    callback(null, error, payload);
                }
                else
                {
                    AutoLogin(autoLoginResponse, callback);
                }
            });
        }

        /// <summary>
        /// Helper method to turn the token response into an actual Credentials object.
        /// </summary>
        /// <param name="tokenAutoLoginResponse">The response from the token login</param>
        /// <param name="callback">The callback to invoke when the credentials are granted</param>
        private void AutoLogin(LtiTokenAutoLoginResponse tokenAutoLoginResponse, NetworkRequestCallback<Credentials> callback)
        {
            //Request to generate uid and seckey from token
            HttpWebRequest tokenAutoLoginRequest = (HttpWebRequest)WebRequest.Create(ServerPath.GET_LTI_BASE() + "/account/autologin");
            tokenAutoLoginRequest.Method = "POST";

            RestRequestService.HttpRequest<LtiAutoLoginResponse>(tokenAutoLoginRequest, tokenAutoLoginResponse, (autoLoginResponse, error, payload) =>
            {
                if (error != null)
                {
                    callback(null, error, payload);
                }
                else
                {
                    Credentials credentials = new Credentials(autoLoginResponse.userid, autoLoginResponse.seckey);
                    callback(credentials, null, payload);
                }
            });
        }
    }
}
