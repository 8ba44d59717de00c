/*
 * Sends HTTP requests to a REST server on background threads and hands each outcome back through
 * the dispatcher of the thread that started the request. HttpRequest serializes an optional object
 * body as JSON, signs the request when a credentials service is present, and deserializes the JSON
 * reply into the caller's type. HttpProgressRequest sends raw bytes, reports download progress and
 * returns the raw reply after checking its MD5. Both first pass the request through
 * DebugFailOnceWrapper and tag it with the static ClientTypeStr. The signature covers the
 * Content-MD5 and Date headers, so the body and its hash are set before SignHttpWebRequest runs.
 */
namespace ReefClientAPI.Services.Implementations
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;
    using Reef;
    using ReefClientAPI.Services.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using System.Windows.Threading;

    /// <summary>
    /// Each public request method returns at once, and the response is read on a new Thread per
    /// request. The NetworkRequestCallback is queued with BeginInvoke and receives the data, an
    /// error and the event-log payload, in that order.
    /// </summary>
    public class RestRequestService : IRestRequestService
    {
        /// <summary>
        /// In seconds. HttpWebRequest.Timeout is in milliseconds, so HttpRequest multiplies this by
        /// 1000, giving 60000.
        /// </summary>
        public const int DEFAULT_TIMEOUT_SEC = 60;

        /// <summary>
        /// When this is null, neither request method signs, so requests go out without an
        /// Authorization header.
        /// </summary>
        private ICredentialsService CredentialsService { get; set; }

        /// <summary>Debug param to cause the first HttpRequest to every api URL to fail.</summary>
        public static bool debugFailOnce = false;
        /// <summary>
        /// Keyed by the URL up to and including the '?' (or the whole URL when there is none) and
        /// valued by the time that path was last redirected. It is static, so every instance shares
        /// it.
        /// </summary>
        public static Dictionary<string, DateTime> debugFailedUrls = new Dictionary<string, DateTime>();

        /// <summary>
        /// Seconds a path stays exempt after a redirect. DebugFailOnceWrapper converts it to ticks:
        /// 10 s × 10,000,000 ticks per second = 100,000,000.
        /// </summary>
        public static int debugFailResetTime = 10;

        /// <summary>
        /// Sent as the Client-Tag header on every request. It stays null until initClientType is
        /// called with a non-empty version.
        /// </summary>
        public static string ClientTypeStr { get; private set; }

        public RestRequestService(string baseUrl)
        {
        }

        /// <summary>
        /// Credentials are read from the service each time a request is signed rather than copied
        /// here.
        /// </summary>
        public RestRequestService(ICredentialsService credentialsService, string baseUrl)
            : this(baseUrl)
        {
            this.CredentialsService = credentialsService;
        }

        public static void initClientType(string version)
        {
            // An empty version leaves ClientTypeStr unchanged. For example, version "V" gives
            // "REEF/INSTRUCTOR/V/WIN/" followed by the OS version string.
            if (version.Length > 0)
            {
                ClientTypeStr = "REEF/INSTRUCTOR/" + version + "/WIN/" + Environment.OSVersion.ToString();
            }
        }

        /// <summary>OBSOLETE: use HttpWebRequest version below</summary>
        public void HttpRequest<T>(HttpWebRequest req, object requestBody, NetworkRequestCallback<T> callback)
        {
            // This overload always applies the 60-second default timeout.
            HttpRequest(req, true, requestBody, callback);
        }

        /// <summary>
        /// Prepares the request on the calling thread, then sends it on a new thread. The callback
        /// runs on the caller's dispatcher with the deserialized T or default(T), an error or null,
        /// and a payload holding the method, the URL and, once a response arrives, the status.
        /// </summary>
        public void HttpRequest<T>(HttpWebRequest req, bool useDefaultTimeout, object requestBody, NetworkRequestCallback<T> callback)
        {
            // debug fail once check
            req = DebugFailOnceWrapper(req);

            // prepare to log all errors
            var httpErrorPayload = new ReefEventLogHttpErrorPayload();
            httpErrorPayload.Method = req.Method;
            httpErrorPayload.Url = req.RequestUri.ToString();

            // 60 second timeout is too fast for file downloads.
            // app data and avatar can specifically disable this timeout
            if (useDefaultTimeout)
            {
                // When useDefaultTimeout is false, the request keeps whatever Timeout it already
                // had.
                req.Timeout = DEFAULT_TIMEOUT_SEC * 1000;
            }

            // append identifier strings
            req.Headers["Client-Tag"] = ClientTypeStr;

            // Catch the parent dispatcher so that BeginInvoke can be used within the async task
            var parentDispatcher = Dispatcher.CurrentDispatcher;

            // Dispatcher.CurrentDispatcher creates a dispatcher for the calling thread if it has
            // none, so callbacks reach the caller only if that thread runs a dispatcher loop.
            Thread thread = new Thread(new ThreadStart(delegate()
            {
                // Introduce a one-time delay, if configured
                if (ServerPath.GetRequestDelay() > 0) Thread.Sleep(ServerPath.GetRequestDelay() * 1000);

                HttpWebResponse resp;

                // GET resp, handling exceptions.  OTHERWISE WILL RETURN NULL AND ASYNC CALLBACK WILL SEE FAILURE!
                try
                {
                    // Writing the body first fills Content-MD5, which the signature includes. The
                    // returned byte count becomes the signed content length; -1, meaning nothing
                    // was written, is signed as an empty length.
                    if (requestBody != null)
                    {
                        if (CredentialsService != null)
                        {
                            SignHttpWebRequest(req, CredentialsService.Credentials, SetRequestBody(req, requestBody));
                        }
                        else
                        {
                            SetRequestBody(req, requestBody);
                        }
                    }
                    else if (CredentialsService != null)
                    {
                        // A request without a body is signed with the default length -1, so the
                        // length field of the signed string is empty.
                        SignHttpWebRequest(req, CredentialsService.Credentials);
                    }

                    // GetResponse throws WebException for error statuses. The catch below keeps
                    // that response, so error bodies are still parsed.
                    resp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException ex)
                {
                    // ex.Response is null when no response arrived at all, and the null check
                    // below then reports "Could not connect".
                    resp = (HttpWebResponse)ex.Response;
                }
                catch (Exception ex)
                {
                    // Any other failure, including one from writing or signing, reaches the
                    // callback with default(T) and a payload without a status.
                    parentDispatcher.BeginInvoke(callback, default(T), ex, httpErrorPayload);
                    return;
                }

                // Parse Reef errors
                if (resp == null)
                {
                    // report network failure
                    parentDispatcher.BeginInvoke(callback, default(T), new IOException("Could not connect"), httpErrorPayload);
                    return;
                }

                // server responded.  all callbacks that return to the caller will have an HTTP processed response.
                using(Stream stm = resp.GetResponseStream())
                {
                    JsonSerializer json = new JsonSerializer();
                    T data = default(T);
                    Exception error = null;
                    // Recorded before parsing so that every callback from here on carries the HTTP
                    // status.
                    httpErrorPayload.Status = (int)resp.StatusCode;

                    switch (resp.StatusCode)
                    {
                        case HttpStatusCode.OK:
                        case HttpStatusCode.Created:
                            try
                            {
                                JsonTextReader reader = new JsonTextReader(new StreamReader(stm));
                                data = json.Deserialize<T>(reader);
                            }
                            catch (Exception ex)
                            {
                                error = new IOException("Invalid Data", ex);
                            }
                            break;
                        // Both values are set here: the body is parsed as T and handed back
                        // alongside the validation error, so the caller can read the server's
                        // details. If parsing throws, the error is replaced and data stays
                        // default(T).
                        case HttpStatusCode.UnprocessableEntity:
                            error = new Exception("Failed server validation");
                            try
                            {
                                data = json.Deserialize<T>(new JsonTextReader(new StreamReader(stm)));
                            }
                            catch (Exception ex)
                            {
                                error = new IOException("Could not parse error body for failed validation", ex);
                            }
                            break;
                        // These bodies are read as ReefErrorResponse. If reading or converting it
                        // throws, the error falls back to one built from the status code alone.
                        case HttpStatusCode.BadRequest:
                        case HttpStatusCode.Unauthorized:
                            try
                            {
                                using (StreamReader streamReader = new StreamReader(stm))
                                using (JsonTextReader jsonReader = new JsonTextReader(streamReader))
                                {
                                    ReefErrorResponse response = json.Deserialize<ReefErrorResponse>(jsonReader);
                                    error = new ReefException(response.Error);
                                }
                            }
                            catch (Exception)
                            {
                                error = new ReefException(resp.StatusCode);
                            }
                            break;
                        // Any other status, including other 2xx and 3xx codes, yields default(T)
                        // and a status-based ReefException without reading the body.
                        default:
                            error = new ReefException(resp.StatusCode); 
                            break;
                    }

                    // Queued rather than run, so the callback executes later on the caller's
                    // dispatcher thread. The body has already been read, so disposing the stream
                    // afterwards does not affect it.
                    parentDispatcher.BeginInvoke(callback, data, error, httpErrorPayload);
                }
            }));
            // IsBackground is left at its default of false, so a pending request keeps the process
            // alive until it completes or times out.
            thread.Start();
        }

        /// <summary>
        /// Acts only when debugFailOnce is set. The first request to a path is swapped for a new
        /// request whose URL has "trogon" rewritten to "trogon/blah", while repeats within
        /// debugFailResetTime seconds pass through unchanged.
        /// </summary>
        private HttpWebRequest DebugFailOnceWrapper(HttpWebRequest req)
        {
            if (RestRequestService.debugFailOnce)
            {
                // fail once per URL per 10 seconds
                string url = req.RequestUri.ToString();
                int queryStringPos = url.IndexOf("?");
                if (queryStringPos == -1)
                {
                    queryStringPos = url.Length - 1;
                }

                String path = url.Substring(0, queryStringPos + 1);
                if (RestRequestService.debugFailedUrls.ContainsKey(path))
                {
                    DateTime lastFail = RestRequestService.debugFailedUrls[path];
                    // With the reset time at 10, a path marked at tick T passes through while now
                    // ≤ T + 100,000,000, that is, for ten seconds.
                    if ((lastFail.Ticks + debugFailResetTime * 10000000) >= DateTime.Now.Ticks)
                    {
                        // this URL already failed within the reset time, let it through
                        return req;
                    }
                }

                // jenkins needs this... never fail basic preference requests
                if (!path.Contains("update"))
                {
                    // The time is recorded before swapping, so the next request to this path
                    // within the window goes out unchanged. Paths containing "update" are never
                    // swapped or recorded.
                    RestRequestService.debugFailedUrls[path] = DateTime.Now;

                    // Only the method is copied. Headers, timeout and content type set on the
                    // original request are not carried over.
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url.Replace("trogon", "trogon/blah"));
                    request.Method = req.Method;
                    return request;
                }
            }

            return req;
        }

        /// <summary>
        /// Don't deserialize these requests.  Returns 
        /// </summary>
        /// <returns>This method returns the created HttpWebRequest object which can be used for cancelling the upload via the Abort method.</returns>
        public HttpWebRequest HttpProgressRequest(HttpWebRequest req, byte[] body, Action<long, long> progressCallback, NetworkRequestCallback<byte[]> callback)
        {
            // debug fail once check
            req = DebugFailOnceWrapper(req);

            // prepare event log
            IReefEventLogNetworkErrorPayload eventPayload = new ReefEventLogHttpErrorPayload(req.RequestUri.ToString());
            // Headers and the signature are set here on the calling thread; only the upload and
            // the read happen on the worker thread below.
            eventPayload.Method = req.Method;

            // request headers
            if (body != null)
            {
                // BitConverter gives the 16-byte MD5 as "AB-CD-...", and removing the dashes
                // leaves 32 uppercase hex characters. The header is signed, so it must exist
                // before SignHttpWebRequest runs.
                req.Headers["Content-MD5"] = BitConverter.ToString(MD5.Create().ComputeHash(body)).Replace("-", "");
            }

            // append identifier strings
            req.Headers["Client-Tag"] = ClientTypeStr;

            // sign the request
            if (CredentialsService != null)
            {
                // The raw body length is signed. A null body passes -1, which signing turns into
                // an empty length field.
                SignHttpWebRequest(req, CredentialsService.Credentials, body == null ? -1 : body.Length);
            }

            var parentDispatcher = Dispatcher.CurrentDispatcher;

            new Thread(new ThreadStart(delegate()
            {
                // Introduce a one-time delay, if configured
                if (ServerPath.GetRequestDelay() > 0) System.Threading.Thread.Sleep(ServerPath.GetRequestDelay() * 1000);

                HttpWebResponse response = null;
                byte[] responseBody = null;
                // Stays 0 if GetResponse throws, so progress for error responses reports a length
                // of 0. HttpWebResponse.ContentLength is -1 when the server sends no length.
                long responseContentLength = 0;

                // GET response, handling exceptions.  OTHERWISE WILL RETURN NULL AND ASYNC CALLBACK WILL SEE FAILURE!
                try
                {
                    if (body != null)
                    {
                        // The upload runs on the worker, so a large body does not block the
                        // calling thread.
                        Stream requestStream = req.GetRequestStream();
                        requestStream.Write(body, 0, body.Length);
                        requestStream.Flush();
                        requestStream.Close();
                    }

                    response = (HttpWebResponse)req.GetResponse();

                    // catch progress if we know content length
                    responseContentLength = response.ContentLength;
                }
                catch (WebException ex)
                {
                    response = (HttpWebResponse)ex.Response;
                }
                catch (IOException ex)
                {
                    // Only logged. The response stays null, so the check below reports
                    // "Disconnected" to the callback.
                    Console.WriteLine(ex.GetType().Name + ": " + ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
                catch (ProtocolViolationException ex)
                {
                    // Raised, for example, when a body is written to a GET request, and reported
                    // with the exception itself.
                    parentDispatcher.BeginInvoke(callback, null, ex, eventPayload);
                    return;
                }

                if (response == null)
                {
                    parentDispatcher.BeginInvoke(callback, null, new IOException("Disconnected"), eventPayload);
                    return;
                }

                // has basic network connectivity and server response
                eventPayload.Status = (int) response.StatusCode;

                // progress and readStream
                try
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        // do not track the progress of every read if there is no callback
                        if (progressCallback == null)
                        {
                            // Without a progress callback, the whole stream is copied in one call.
                            response.GetResponseStream().CopyTo(ms);
                        }
                        else
                        {
                            long total = 0;
                            // Reads in 51200-byte chunks and calls progressCallback on this worker
                            // thread after every read, including the final 0-byte read, so the
                            // last call reports the full total. For example, with 120000 bytes and
                            // full reads: (120000, 51200), (120000, 102400), (120000, 120000),
                            // (120000, 120000).
                            byte[] buffer = new byte[51200];
                            int bytesRead;
                            do
                            {
                                bytesRead = response.GetResponseStream().Read(buffer, 0, buffer.Length);
                                ms.Write(buffer, 0, bytesRead);
                                total += bytesRead;
                                progressCallback(responseContentLength, total);
                            } while (bytesRead > 0);
                        }

                        responseBody = ms.ToArray();
                    }
                }
                catch (IOException ex)
                {
                    response.Close();
                    parentDispatcher.BeginInvoke(callback, null, ex, eventPayload);
                    return;
                }
                catch (WebException ex)
                {
                    // A RequestCanceled status comes from calling Abort on the returned request.
                    // In that case no callback is invoked at all, so a cancelled transfer is
                    // silent.
                    response.Close();
                    // request canceled exceptions are not error events
                    if (ex == null || ex.Status != WebExceptionStatus.RequestCanceled)
                    {
                        parentDispatcher.BeginInvoke(callback, null, ex, eventPayload);
                    }

                    return;
                }
                catch (Exception ex)
                {
                    response.Close();
                    parentDispatcher.BeginInvoke(callback, null, ex, eventPayload);
                    return;
                }

                // Parse HTTP Status and MD5 verification
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                    case HttpStatusCode.Created:
                        // MD5 is checked only when the server sent Content-MD5. VerifyMD5 compares
                        // hex strings ignoring case.
                        if (response.Headers["Content-MD5"] != null && responseBody != null)
                        {
                            string md5 = response.Headers["Content-MD5"];
                            if (VerifyMD5(md5, responseBody) == false)
                            {
                                // MD5 failed
                                parentDispatcher.BeginInvoke(callback, null, new IOException("MD5 mismatch"), eventPayload);
                                // Breaking here skips the success callback, so only the mismatch
                                // error is delivered.
                                break;
                            }
                        }

                        // success
                        parentDispatcher.BeginInvoke(callback, responseBody, null, eventPayload);
                        break;
                    default:

                        // Parse error response
                        try
                        {
                            // Other statuses, including those that arrived through WebException,
                            // are parsed from the already-buffered body as UTF-8 JSON. If that
                            // throws, the error is built from the status code instead.
                            ReefErrorResponse error = JsonConvert.DeserializeObject<ReefErrorResponse>(Encoding.UTF8.GetString(responseBody));
                            parentDispatcher.BeginInvoke(callback, null, new ReefException(error), eventPayload);
                        }
                        catch (Exception)
                        {
                            // error parsing response
                            parentDispatcher.BeginInvoke(callback, null, new ReefException(response.StatusCode), eventPayload);
                        }

                        break;
                }

                // Reached on the success, mismatch and error-status paths alike, so each of them
                // closes the response.
                response.Close();
            })).Start();

            // This is the request actually sent, which differs from the argument when
            // DebugFailOnceWrapper swapped it, so Abort must be called on the returned object.
            return req;
        }

        /// <summary>
        /// Serializes the object as JSON and writes it to the request body, setting the Content-MD5 header.
        /// </summary>
        /// <param name="body">A serializable object.</param>
        /// <returns>The number of bytes written, or -1 if there was nothing to write or writing failed.</returns>
        public int SetRequestBody(HttpWebRequest req, object body)
        {
            // nothing to write
            if (body == null)
            {
                return -1;
            }

            // Null-valued properties are left out of the JSON, so the Content-MD5 covers only the
            // fields actually sent.
            string jsonStr = JsonConvert.SerializeObject(body, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });

            byte[] jsonStrBytes = Encoding.UTF8.GetBytes(jsonStr);

            // Set before the request stream is opened, so the connection is not kept open for
            // reuse after this request.
            req.KeepAlive = false;
            if(jsonStrBytes.Length <= 0) {
                return jsonStrBytes.Length;
            }

            try
            {

                // Only WebException is caught here. Other exceptions propagate to the caller, and
                // HttpRequest passes them to its callback.
                using (Stream rs = req.GetRequestStream())
                {
                    // request headers
                    req.Headers["Content-MD5"] = BitConverter.ToString(MD5.Create().ComputeHash(jsonStrBytes)).Replace("-", "");

                    // request body
                    rs.Write(jsonStrBytes, 0, jsonStrBytes.Length);
                    rs.Close();
                }
            }
            catch (WebException we)
            {
                // custom event handling for this exception
                var payload = new ReefEventLogExceptionPayload(we);
                EventLogger.Logger.LogEventPayload(payload);

                // -1 makes the signature's length field empty, the same as for a request without a
                // body.
                return -1;
            }

            // This is a byte count, not a character count: non-ASCII characters take more than one
            // UTF-8 byte each.
            return jsonStrBytes.Length;
        }

        /// <summary>
        /// Signs an HTTP request with user credentials.
        /// </summary>
        /// <param name="credentials">User credentials.</param>
        /// <param name="req">An HTTP request.</param>
        /// <param name="contentLength">contentLength must be provided for large object transfers</param>
        public void SignHttpWebRequest(HttpWebRequest req, Credentials credentials, long contentLength = -1)
        {
            // HTTP signing method
            //
            // ClientSig = Base64(HMAC-SHA1(StringToSign))
            //
            // StringToSign = HTTPMethod + "," +
            //				   Content-MD5 + "," +
            //				   Content-Type + "," + 
            //                 RequestContentLength + "," +
            //                 Request.Date


            if (credentials == null)
            {
                // Without credentials, the request is left unsigned.
                return;
            }

            string httpMethod = req.Method;
            // Must already be set by SetRequestBody or HttpProgressRequest; otherwise an empty
            // field is signed.
            string md5 = req.Headers.Get("Content-MD5");
            string contentType = req.ContentType;
            long size = contentLength;

            DateTime date = req.Date;

            // C# behavior that is used by AJAX in browser that signs HTTP headers
            if (date == DateTime.MinValue)
            {
                // When no Date is set, the current UTC time is written to req.Date, so the Date
                // header sent matches the date inside the signed string.
                req.Date = date = DateTime.Now.ToUniversalTime();
            }

            // protection against someone forgetting the set the content length
            if (size < 0)
            {
                size = 0;
            }

            // Zero and negative lengths both produce an empty field rather than "0".
            string sizeStr = "";
            if (size > 0)
            {
                sizeStr = size.ToString();
            }

            // For example, a POST with Content-MD5 "ABC", content type "application/json" and
            // length 42 signs "POST,ABC,application/json,42," followed by the "R" (RFC 1123) date.
            // A GET without a body signs "GET,,,," followed by the date, because GET and DELETE
            // always leave the length empty.
            string s2s = httpMethod + "," +
                         StringOrEmpty(md5) + "," +
                         StringOrEmpty(contentType) + "," +
                         (req.Method == "GET" || req.Method == "DELETE" ? "" : sizeStr) + "," +
                         date.ToString("R");

            var data = Encoding.UTF8.GetBytes(s2s);

            // The HMAC key is the credential's SecKey converted by GuidIMS.ToNetworkBytes, the
            // same conversion used for UserId below.
            HMACSHA1 hmacsha1 = new HMACSHA1(GuidIMS.ToNetworkBytes(credentials.SecKey));
            hmacsha1.Initialize();
            var sig_data = hmacsha1.ComputeHash(new MemoryStream(data));

            // Guid -> 128-bit network byte array -> Base64 encoded string
            var userIdBase64 = Convert.ToBase64String(GuidIMS.ToNetworkBytes(credentials.UserId));

            // The HMAC-SHA1 digest is 20 bytes, which is 28 Base64 characters. The header reads
            // "TRGN " followed by the Base64 user id, ":" and this digest.
            var digest = Convert.ToBase64String(sig_data);

            // insert signature header
            req.Headers.Add("Authorization", "TRGN " + userIdBase64 + ":" + digest);
        }

        /// <summary>
        /// Lets an absent header or content type contribute an empty field between the commas of
        /// the signed string.
        /// </summary>
        public string StringOrEmpty(string str)
        {
            if (str != null)
            {
                return str;
            }

            return "";
        }

        /// <summary>
        /// Recomputes the body's MD5 in the same dash-free hex form used for outgoing headers and
        /// compares it with the server's value, ignoring case.
        /// </summary>
        public bool VerifyMD5(string serverMd5, byte[] response)
        {
            var hashedBytes = MD5.Create().ComputeHash(response);
            string hashedStr = BitConverter.ToString(hashedBytes).Replace("-", ""); ;

            return serverMd5.ToLower() == hashedStr.ToLower();
        }
    }
}
