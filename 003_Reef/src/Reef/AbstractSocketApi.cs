using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Newtonsoft.Json;
using ReefClientAPI.Services.Implementations;
using ReefClientAPI.Services.Interfaces;

namespace Reef
{
    /// <summary>
    /// Provides traditional mobile REST style APIs, over session sockets.
    /// </summary>
    public abstract class AbstractSocketApi
    {
        public const int DEFAULT_TIMEOUT_SEC = 30;

        protected ReefSocket SessionSocket { get; set; }

        protected IRestRequestService RestRequestService { get; set; }

        private bool SocketIsNull
        {
            get
            {
                return SessionSocket == null;
            }
        }

        /// <summary>
        /// Sends a REST style request over the socket. Methods can be any of the standard ones GET, POST, PUT, DELETE
        /// The MIME type supported by this function is application/json.
        /// </summary>
        /// <param name="method">HTTP method</param>
        /// <param name="url">Full URL. If null the resource must not be null.</param>
        /// <param name="resource">Resource array that specifies a REST end point. If null the URL must not be null.</param>
        /// <param name="body">Raw request body, as an un-serialized object.</param>
        /// <param name="callback">The callback to call once the request is complete.</param>
        protected void SessionRequest(String method, String url, String[] resource, Object body, NetworkRequestCallback<String> callback)
        {
            byte[] bodyBytes = null;
            if (body != null)
            {
                String serializedBody = JsonConvert.SerializeObject(body);
                bodyBytes = Encoding.UTF8.GetBytes(serializedBody);
            }

            EventLogger.Logger.LogRequest(method, url, resource);

            // Make the underlying request, and return the resulting byte[] as a string upon success
            SessionRequestFullUrl(method, url, resource, "application/json", bodyBytes, (result, error, eventPayload) =>
            {
                if (error != null)
                {
                    callback(null, error, eventPayload);
                }
                else
                {
                    String resultString = result != null ? Encoding.UTF8.GetString(result) : "";
                    callback(resultString, null, eventPayload);
                }
            });
        }

        /// <summary>
        /// Sends a REST style request over the socket. Methods can be any of the standard ones GET, POST, PUT, DELETE
        /// </summary>
        /// <param name="method">HTTP method</param>
        /// <param name="url">Full URL. If null the resource must not be null.</param>
        /// <param name="resource">Resource array that specifies a REST end point. If null the URL must not be null.</param>
        /// <param name="contentType">MIME type of the body, or null if there is no body.</param>
        /// <param name="body">Raw request body, as an array of bytes.</param>
        /// <param name="callback">Callback to invoke on request completion.</param>
        protected void SessionRequestFullUrl(String method, String url, String[] resource, String contentType, byte[] body, NetworkRequestCallback<byte[]> callback)
        {
            bool socketIsNull = SocketIsNull;

            // Go through the HTTP path.
            if (socketIsNull || resource == null)
            {
                if (url != null)
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = method;
                    request.Timeout = DEFAULT_TIMEOUT_SEC * 1000;
                    request.ContentType = contentType;

                    RestRequestService.HttpProgressRequest(request, body, null, callback);
                }
                else
                {
                    // Neither path can carry the request: report it rather than leave the caller waiting.
                    IReefEventLogNetworkErrorPayload eventPayload = new ReefEventLogSocketErrorPayload(resource);
                    eventPayload.Method = method;
                    Dispatcher.CurrentDispatcher.BeginInvoke(callback, null, new System.IO.IOException("Disconnected"), eventPayload);
                }
            }

            // Go through the socket communication path
            if (!socketIsNull && resource != null)
            {
                Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

                // Put the socket communication on another thread to avoid blocking the UI
                new Thread(delegate()
                {
                    IReefEventLogNetworkErrorPayload eventPayload = new ReefEventLogSocketErrorPayload(resource);
                    eventPayload.Method = method;

                    // Simulate network lag if a request delay is configured.
                    if (ServerPath.GetRequestDelay() > 0)
                    {
                        Thread.Sleep(ServerPath.GetRequestDelay() * 1000);
                    }

                    ReefRequest request = new ReefRequest();
                    request.Resource = resource;
                    request.Method = method;
                    request.ContentType = contentType;
                    request.Body = body;

                    // Calculate the content MD5, if there is a body to hash
                    if (request.Body != null)
                    {
                        request.ContentMD5 = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(request.Body)).Replace("-", "");
                    }

                    try
                    {
                        // Build the REST resource path, for debugging
                        String resourcePath = "[";
                        foreach (String r in request.Resource)
                        {
                            resourcePath += r.ToString() + ", ";
                        }
                        resourcePath += "]";

                        Callback socketCallback = delegate(ReefRequest r, Exception err)
                        {
                            if (err != null && callback != null)
                            {
                                dispatcher.BeginInvoke(callback, null, err, eventPayload);
                                return;
                            }

                            // Update the status code in the event log
                            eventPayload.Status = r.Status;

                            switch (r.Status)
                            {
                                // These are all considered response statuses the code can handle
                                case 200:
                                case 201:
                                    if (r.ContentMD5 != null && r.Body != null)
                                    {
                                        String serverMD5 = r.ContentMD5;
                                        bool match = RestRequestService.VerifyMD5(serverMD5, r.Body);
                                        if (!match)
                                        {
                                            dispatcher.BeginInvoke(callback, null, new System.IO.IOException("MD5 mismatch"), eventPayload);
                                            return;
                                        }
                                    }

                                    dispatcher.BeginInvoke(callback, r.Body, null, eventPayload);
                                    break;

                                // These error conditions are all "expected"
                                default:
                                    try
                                    {
                                        ReefErrorResponse errorMessage = JsonConvert.DeserializeObject<ReefErrorResponse>(Encoding.UTF8.GetString(r.Body));
                                        dispatcher.BeginInvoke(callback, null, new ReefException(errorMessage), eventPayload);
                                    }
                                    catch (Exception) // NOSONAR
                                    {
                                        dispatcher.BeginInvoke(callback, null, new ReefException(r.Status), eventPayload);
                                    }
                                    break;
                            }
                        };

                        // Queue the request
                        SessionSocket.QueueAsyncRequest(request, socketCallback);
                    }
                    catch (Exception ex)
                    {
                        ReefEventLogExceptionPayload innerPayload = new ReefEventLogExceptionPayload(ex);
                        EventLogger.Logger.LogEventPayload(innerPayload);
                        
                        dispatcher.BeginInvoke(callback, null, ex, eventPayload);
                    }
                }).Start();
            }
        }
    }
}
