/*
 * Issues the calls that work without a signed-in account: the update check, login, account
 * creation, password reset and plain file downloads. Each method builds an HttpWebRequest from
 * ServerPath.GET_HTTP_BASE or from a URL it is given, then passes it to the injected
 * IRestRequestService, which reports the outcome through the callback.
 */
using System;
using Reef;
using ReefClientAPI.FacilitatorApi.Interfaces;
using ReefClientAPI.Services.Interfaces;
using ReefClientAPI.Services.Implementations;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Threading;

namespace ReefClientAPI.FacilitatorApi.Implementations
{
    public class FacilitatorUncredentialedApi : IFacilitatorUncredentialedApi
    {
        private IRestRequestService RestRequestService { get; set; }


        public FacilitatorUncredentialedApi(IRestRequestService restRequestService)
        {
            this.RestRequestService = restRequestService;
        }


        public void RequestUpdateInfo(String currentVersion, NetworkRequestCallback<ReefVersionInfo> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v2") + "/update/check");
			// 15 * 1000 ms is 15 seconds. This is the only call here that uses the HttpRequest
			// overload with an extra Boolean argument, which it sets to false.
			request.Timeout = 15 * 1000;
            request.ContentType = "application/json; charset=UTF-8";
            request.Method = "POST";

			JObject jsonData = new JObject();
			jsonData["version"] = (String)currentVersion;
			// The platform is always sent as "win".
			jsonData["platform"] = (String)"win";
			jsonData["secret"] = (String)"UPDATE_CHECK_SECRET_PLACEHOLDER";

            RestRequestService.HttpRequest<ReefVersionInfo>(request, false, jsonData, callback);
		}

        public void Login(string email, string password, NetworkRequestCallback<Credentials> callback)
        {
            HttpWebRequest loginRequest = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/account/login");
            loginRequest.Method = "PUT";
            
			JObject jsonData = new JObject();
			jsonData["email"] = email;
			jsonData["password"] = password;

            RestRequestService.HttpRequest<Credentials>(loginRequest, jsonData, callback);
        }

		public void CreateAccount(String firstName, String lastName, String email, String password, String instructorRemote, String institutionId, NetworkRequestCallback<Credentials> callback)
		{
            HttpWebRequest createAccountRequest = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v2") + "/account/create/facilitator");
            createAccountRequest.Method = "PUT";
			JObject jsonData = new JObject();
			jsonData["firstName"] = firstName;
			jsonData["lastName"] = lastName;
			jsonData["email"] = email;
			jsonData["password"] = password;
			// Unlike ProfileUpdate, institutionId is passed as a string here rather than a Guid.
			jsonData["institutionId"] = institutionId;

			// instructorRemote is upper-cased and sent only when it is non-empty. Otherwise the
			// key is left out of the body entirely.
			if(!String.IsNullOrEmpty(instructorRemote))
			{
				jsonData["instructorRemote"] = instructorRemote.ToUpper();
			}
			RestRequestService.HttpRequest<Credentials>(createAccountRequest, jsonData, callback);
		}

		public void ResetPassword(String email, NetworkRequestCallback<object> callback)
		{
            HttpWebRequest resetPasswordRequest = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/account/password/reset");
            resetPasswordRequest.Method = "PUT";
            JObject jsonData = new JObject();
            jsonData["email"] = email;

            RestRequestService.HttpRequest<object>(resetPasswordRequest, jsonData, callback);
		}


        public HttpWebRequest DownloadFile(String downloadUrl, Action<long, long> progressCallback, NetworkRequestCallback<byte[]> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(downloadUrl);
            // Timeout (10 s) limits the wait for the response, while ReadWriteTimeout (20 s)
            // limits reads from the response stream. Whatever HttpProgressRequest returns is
            // handed back to the caller.
            request.Timeout = 10 * 1000;
            request.ReadWriteTimeout = 20 * 1000;
            request.Method = "GET";
            return RestRequestService.HttpProgressRequest(request, null, progressCallback, callback);
         }
    }
}
