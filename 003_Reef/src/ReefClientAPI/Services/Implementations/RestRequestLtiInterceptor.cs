/*
 * Wraps another IRestRequestService and forwards every call to it. Before each HTTP request goes
 * through, it sets an Authorization header using the ApiKey scheme and a JSON UTF-8 content type.
 * MD5 verification works on a response, not a request, so it passes through without any header
 * changes.
 */
namespace ReefClientAPI.Services.Implementations
{
    using System.Net;

    using Newtonsoft.Json;

    using ReefClientAPI.Services.Interfaces;

    public class RestRequestLtiInterceptor : IRestRequestService
    {
        /// <summary>
        /// The constant is sent unchanged after the "ApiKey " prefix in every request's
        /// Authorization header.
        /// </summary>
        private const string LTI_API_KEY = @"YOUR_LTI_API_KEY";

        private IRestRequestService wrappedRestRequestService;

        public RestRequestLtiInterceptor(IRestRequestService restRequestService)
        {
            this.wrappedRestRequestService = restRequestService;
        }

        public HttpWebRequest HttpProgressRequest(HttpWebRequest req, byte[] body, System.Action<long, long> progressCallback, NetworkRequestCallback<byte[]> callback)
        {
            // Headers must be set before the wrapped service sends the request, so this call must
            // come before the delegation.
            this.AddLtiSpecs(req);
            return this.wrappedRestRequestService.HttpProgressRequest(req, body, progressCallback, callback);
        }

        public void HttpRequest<T>(HttpWebRequest req, object requestBody, NetworkRequestCallback<T> callback)
        {
            this.AddLtiSpecs(req);
            this.wrappedRestRequestService.HttpRequest(req, requestBody, callback);
        }

        public void HttpRequest<T>(HttpWebRequest req, bool useDefaultTimeout, object requestBody, NetworkRequestCallback<T> callback)
        {
            this.AddLtiSpecs(req);
            this.wrappedRestRequestService.HttpRequest(req, useDefaultTimeout, requestBody, callback);
        }

        public bool VerifyMD5(string serverMd5, byte[] response)
        {
            return this.wrappedRestRequestService.VerifyMD5(serverMd5, response);
        }

        private void AddLtiSpecs(HttpWebRequest req)
        {
            // Assigning through the indexer replaces any Authorization header the caller already
            // set.
            req.Headers["Authorization"] = "ApiKey " + RestRequestLtiInterceptor.LTI_API_KEY;
            // The content type is forced to JSON on every request, including ones with no body.
            req.ContentType = "application/json; charset=UTF-8";
        }
    }
}
