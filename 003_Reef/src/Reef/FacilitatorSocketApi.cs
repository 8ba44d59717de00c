/*
 * Sends the facilitator's REST calls: ending sessions, quizzes and questions; storing, grading and
 * giving feedback on questions; toggling student results; loading session state, history and
 * attendance; uploading attachments and fetching images. Most methods build a URL from
 * ServerPath.GET_HTTP_BASE, an API version and an id. They pass it with an HTTP method, a string
 * array, an optional body and a callback to SessionRequest, or to SessionRequestFullUrl for raw
 * bytes. Typed calls wrap the callback: errors pass through, a success string is parsed with
 * Json.NET, and a JsonReaderException is logged and returned as the error. DownloadImage runs its
 * own HttpWebRequest on a new thread and posts results through the caller's dispatcher.
 */
using System;
using System.Collections.Generic;
using ReefClientAPI.Services.Implementations;
using ReefClientAPI.Services.Interfaces;
using IO = System.IO;
using System.Windows;
using System.Windows.Threading;
using ReefClientAPI.Services;
using System.Net;
namespace Reef
{
    
    public class FacilitatorSocketApi : AbstractSocketApi, IFacilitatorSocketApi
    {
        /// <summary>
        /// RestRequestService must be non-null by the time DownloadImage gets a response with a
        /// Content-MD5 header, because the checksum check goes through it.
        /// </summary>
        public FacilitatorSocketApi(IRestRequestService restRequestService, FacilitatorSessionSocket facilitatorSessionSocket)
        {
            RestRequestService = restRequestService;
            SessionSocket = facilitatorSessionSocket;
        }

        /// <summary>
        /// Build and send API call to server to END session
        /// </summary>
        /// <param name="sessionId">Unique identifier of session to be ended</param>
        public void CloseSession(Guid sessionId, NetworkRequestCallback<string> callback) 
        {
            // PUT with no body; the callback gets the server's raw string reply, not a parsed
            // object.
            var path = ServerPath.GET_HTTP_BASE("v1") + "/session/end/" + sessionId;
            SessionRequest("PUT", path, new string[] { "session", "end", sessionId.ToString() }, null, callback);
        }
        #region Quesiton Updates
        /// <summary>
        /// An argument passed as null leaves the matching field of the request body untouched, so a
        /// caller can send only the parts of the grading it wants to change.
        /// </summary>
        public void UpdateQuestion(Guid QuestionId, List<string> CorrectAnswers, Dictionary<string,float> QuestionScore, bool? OtherSelected, NetworkRequestCallback<QuestionV5> callback) 
        {            
            QuestionUpdateRequestBody requestBody = new QuestionUpdateRequestBody();
            if (CorrectAnswers != null) 
            {
                requestBody.CorrectAnswers = CorrectAnswers;
            }
            if (QuestionScore != null) 
            {
                // Flattens the map into one AnswerScoringData per answer key: for example {"A": 1,
                // "B": 0.5} becomes two entries, A scored 1 and B scored 0.5. An empty map still
                // sets AnswerScores, to an empty list.
                var scores = new List<AnswerScoringData>();
                foreach (var key in QuestionScore.Keys) 
                {
                    var answerScore = new AnswerScoringData();
                    answerScore.AnswerKey = key;
                    answerScore.AnswerScore = QuestionScore[key];
                    scores.Add(answerScore);
                }
                requestBody.AnswerScores = scores;
            }
            if (OtherSelected != null) 
            {
                requestBody.OtherSelected = (bool)OtherSelected;
            }

            var path = ServerPath.GET_HTTP_BASE("v1") + "/question/grade/update/" + QuestionId.ToString();
            // The wrapper passes transport errors straight to the caller with a null question; a
            // successful reply is parsed as the updated QuestionV5.
            SessionRequest("POST", path, new string[] {"questionGradeUpdate", QuestionId.ToString()}, requestBody,
                (string result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {
                if (error != null) {
                    callback(null, error, eventPayload);
                    return;
                }
                try {
                    var question = Newtonsoft.Json.JsonConvert.DeserializeObject<QuestionV5>(result);
                    callback(question, null, eventPayload);
                } catch (Newtonsoft.Json.JsonReaderException e) {
                    // Only a JsonReaderException is caught here: it is logged through EventLogger
                    // and then handed to the caller as the error with a null result.
                    ReefEventLogExceptionPayload exceptionPayload = new ReefEventLogExceptionPayload(e);
                    EventLogger.Logger.LogEventPayload(exceptionPayload);
                    callback(null,e, eventPayload);
                }
            });
        }
        #endregion
        #region Instructor Feedback
        public void SetInstructorFeedback(string feedback, QuestionV5 question, NetworkRequestCallback<QuestionV5> callback) 
        {
            // Surrounding whitespace is trimmed; a null feedback skips the trim and is still
            // wrapped and sent.
            if (feedback != null) 
            {
                feedback = feedback.Trim();
            }

            var request = new StringRequestBodyPayload<string>(feedback);
            // question must be non-null, since its Identifier is read for both the URL and the
            // string array.
            var path = ServerPath.GET_HTTP_BASE("v1") + "/question/feedback/" + question.Identifier.ToString();
            SessionRequest("POST", path, new string[] {"questionFeedback", question.Identifier.ToString()},
            request, (string result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {
                if (error != null) {
                    callback(null, error, eventPayload);
                    return;
                }
                try {
                    var updatedQuestion = Newtonsoft.Json.JsonConvert.DeserializeObject<QuestionV5>(result);
                    callback(updatedQuestion, null, eventPayload);
                } catch (Newtonsoft.Json.JsonReaderException e) {
                    ReefEventLogExceptionPayload exceptionPayload = new ReefEventLogExceptionPayload(e);
                    EventLogger.Logger.LogEventPayload(exceptionPayload);
                    callback(null,e, eventPayload);
                }
            });
        }
        #endregion
        #region Student Feedback
        /// <summary>
        /// Build and send API call to server to turn on the results/screenshot flag for students
        /// </summary>
        /// <param name="feedbackEnabled">Enable or Disable results for the session</param>
        public void SetStudentFeedbackEnabled(Guid sessionId, bool feedbackEnabled, NetworkRequestCallback<string> callback) 
        {
            // The flag is sent as a BooleanRequestBodyPayload body, so passing false turns the
            // option off through the same endpoint.
            var request = new BooleanRequestBodyPayload<bool>(feedbackEnabled);
            var path = ServerPath.GET_HTTP_BASE("v1") + "/session/quiz/results/options/" + sessionId;
            SessionRequest("POST", path, new string[] { "quizResultsOptions", sessionId.ToString() }, request, callback);
        }
        #endregion
        #region Session Info
        /// <summary>
        /// Build and send API call to server to request all questions and the roster for the current session provided the facilitator has active the session
        /// </summary>
        public void LoadFullSessionState(Guid sessionId, NetworkRequestCallback<FullSessionState> callback) 
        {
            // Uses the v2 base, unlike most calls here, which use v1; the reply is parsed into
            // FullSessionState with its session, questions and participants.
            var path = ServerPath.GET_HTTP_BASE("v2") + "/session/info/" + sessionId;
            SessionRequest("GET", path, new string[] { "sessionInfoV2", sessionId.ToString() }, null,
                (string result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) =>
                {
                    if (error != null)
                    {
                        callback(null, error, eventPayload);
                        return;
                    }
                    try {
                        FullSessionState fss = Newtonsoft.Json.JsonConvert.DeserializeObject<FullSessionState>(result);
                        callback(fss, null, eventPayload);
                    } catch (Newtonsoft.Json.JsonReaderException e) {
                        ReefEventLogExceptionPayload exceptionPayload = new ReefEventLogExceptionPayload(e);
                        EventLogger.Logger.LogEventPayload(exceptionPayload);
                        callback(null,e, eventPayload);
                    }
                });
        }
        #endregion
        #region Quiz Events
        public void StartQuiz(Guid sessionId, NetworkRequestCallback<string> callback) 
        {
            // Starting and ending a quiz are both bodyless POSTs keyed by session id, and both
            // callbacks see the raw string reply.
            var path = ServerPath.GET_HTTP_BASE("v1") + "/session/quiz/start/" + sessionId.ToString();
            SessionRequest("POST", path, new string[] {"startQuiz", sessionId.ToString() }, null, callback);
        }
        public void EndQuiz(Guid sessionId, NetworkRequestCallback<string> callback) 
        {
            var path = ServerPath.GET_HTTP_BASE("v1") + "/session/quiz/end/" + sessionId.ToString();
            SessionRequest("POST", path, new string[] { "endQuiz", sessionId.ToString() }, null, callback);
        }
        #endregion
        #region Question Updates
        /// <summary>
        /// Build and send API call to server to store a question
        /// </summary>
        /// <param name="question">The question being stored</param>
        public void PutQuestion(Guid sessionId, QuestionV5 question, NetworkRequestCallback<QuestionV5> callback) 
        {
            // A null question returns at once and the callback is never called, so the caller gets
            // no completion in that case.
            if(question == null) {
                return;
            }

            // The missing identifier is filled in on the caller's own object, so afterwards it
            // carries the same new Guid that is used in the URL and the body.
            if(question.Identifier.Equals(Guid.Empty)) {
                question.Identifier = Guid.NewGuid();
            }

            // Only an empty SessionId is replaced with sessionId; a question already tied to a
            // session keeps that one.
            if(question.SessionId.Equals(Guid.Empty)) {
                question.SessionId = sessionId;
            }

            // Runs before the request is built, so the serialized body carries whatever
            // RoundAnswers changed in the question.
            question.RoundAnswers();

            // The question object itself is the PUT body; the reply is parsed into a separate
            // QuestionV5 for the callback, and the passed-in question is not updated from it.
            var path = ServerPath.GET_HTTP_BASE("v1") + "/question/" + question.Identifier;
            SessionRequest("PUT", path, new string[] {"question", question.Identifier.ToString() }, question,
                (string result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {
                if (error != null) {
                    callback(null, error, eventPayload);
                    return;
                }
                try {
                    var updatedQuestion = Newtonsoft.Json.JsonConvert.DeserializeObject<QuestionV5>(result);
                    callback(updatedQuestion, null, eventPayload);
                } catch (Newtonsoft.Json.JsonReaderException e) {
                    ReefEventLogExceptionPayload exceptionPayload = new ReefEventLogExceptionPayload(e);
                    EventLogger.Logger.LogEventPayload(exceptionPayload);
                    callback(null,e, eventPayload);
                }
            });
        }
        public void GradeTargetQuestion(Guid questionId, TargetGradedRequest targetGradedRequest, NetworkRequestCallback<TargetGradedResultsData> callback) 
        {
            var path = ServerPath.GET_HTTP_BASE("v1") + "/question/target/grade/" + questionId.ToString();
            // Passes null where the other calls pass a string array of a name and an id; the reply
            // is parsed into TargetGradedResultsData.
            SessionRequest("POST", path, null, targetGradedRequest,
            (string result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {
                if (error != null) {
                    callback(null, error, eventPayload);
                    return;
                }
                try {
                    var targetGradedAnswerResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<TargetGradedResultsData>(result);
                    callback(targetGradedAnswerResponse, null, eventPayload);
                } catch (Newtonsoft.Json.JsonReaderException e) {
                    ReefEventLogExceptionPayload exceptionPayload = new ReefEventLogExceptionPayload(e);
                    EventLogger.Logger.LogEventPayload(exceptionPayload);
                    callback(null,e, eventPayload);
                }
            });
        }
        #endregion
        #region Question TR2 Stuff
        public void EndQuestion(Guid questionId, NetworkRequestCallback<string> callback) 
        {
            // Unlike the other question paths, this one has no /question prefix; it is a bodyless
            // PUT with a raw string reply.
            var path = ServerPath.GET_HTTP_BASE("v1") + "/endQuestion/" + questionId;
            SessionRequest("PUT", path, new string[] {"endQuestion", questionId.ToString()}, null, callback);
        }
        #endregion
        #region Attachments
        /// <summary>
        /// Build and send API call to server to upload attachment files
        /// </summary>
        public void UploadAttachment(Attachment att, QuestionV5 question, NetworkRequestCallback<byte[]> callback) 
        {
            // The attachment id goes in the path and the question id in the query string.
            var path = ServerPath.GET_HTTP_BASE ("v1") + "/attachment/" + att.Identifier + "?questionId=" + question.Identifier.ToString ();
            // Sends att.Content as raw bytes tagged with att.ContentType instead of a serialized
            // object, and the callback receives bytes.
            SessionRequestFullUrl ("PUT", path, new string[] { "attachment", att.Identifier.ToString (), "forQuestion", question.Identifier.ToString () }, att.ContentType, att.Content, callback);
        }

        public void DownloadImage(string url, NetworkRequestCallback<byte[]> callback) 
        {
            // A null url returns without calling the callback.
            if (url == null) {
                return;
            }

            // The request is created here, but GetResponse runs only on the worker thread below,
            // so this method does not block on the network.
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "GET";

            // One payload records the url, the method and later the HTTP status, and it goes with
            // every callback from this download.
            var eventPayload = new ReefEventLogHttpErrorPayload(url);
            eventPayload.Method = "GET";

            // Captured on the calling thread, and every callback is queued to it with BeginInvoke.
            // Callbacks therefore run on that thread, which must be pumping its dispatcher, like a
            // WPF UI thread, for them to run at all.
            var dispatcher = Dispatcher.CurrentDispatcher;

            var t = new System.Threading.Thread((System.Threading.ThreadStart)delegate {
                HttpWebResponse response = null;
                byte[] content = null;

                try {
                    // A WebException for a non-success status still carries the response, which is
                    // then read and classified by status below. When no response exists at all, as
                    // after a failed connection, it is null and the Disconnected path is taken.
                    response = (HttpWebResponse)req.GetResponse ();
                } catch (WebException webEx) {
                    // This exception will be raised if the server didn't return a success status
                    // Try to retrieve more information about the network error
                    response = (HttpWebResponse)webEx.Response;
                } catch(IO.IOException ioEx) {
                    // An IOException is only written to the console; response stays null, so the
                    // caller gets the Disconnected error.
                    Console.WriteLine(ioEx.GetType().Name + ": " + ioEx.Message);
                    Console.WriteLine(ioEx.StackTrace);
                }

                if (response != null) {
                    try {
                        // The whole body is read into memory before the status is checked, so
                        // error responses are read too.
                        using (var ms = new IO.MemoryStream()) {
                            response.GetResponseStream().CopyTo(ms);
                            content = ms.ToArray();
                        }
                    }
                    catch(IO.IOException ioEx) {
                        // A read failure closes the response and reports that IOException; Status
                        // is not set on the payload in this path.
                        response.Close();
                        dispatcher.BeginInvoke(callback, null, ioEx, eventPayload);
                        return;
                    }

                    // Set before the switch, so both the success callback and the status-error
                    // callback carry the status code.
                    eventPayload.Status = (int)response.StatusCode;

                    // Check the status code of the response - we only care about:
                    // 200 OK and 201 Created responses
                    switch (response.StatusCode)
                    {
                        // Only 201 and 200 count as success; any other status, for example 204 or
                        // 404, is reported as a ReefException built from the status code.
                        case HttpStatusCode.Created:
                        case HttpStatusCode.OK:
                            // check MD5 checksum for accuracy
                            if (response.Headers ["Content-MD5"] != null && content != null) {
                                // The checksum is verified only when the server sent a Content-MD5
                                // header; without one, the content is delivered unverified.
                                string serverMD5 = response.Headers ["Content-MD5"];
                                // On a mismatch the response is closed and the caller gets an
                                // IOException with no content.
                                if (!RestRequestService.VerifyMD5 (serverMD5, content)) {
                                    response.Close();
                                    dispatcher.BeginInvoke (callback, null, new IO.IOException ("MD5 mismatch"), eventPayload);
                                    return;
                                }
                            }
                            dispatcher.BeginInvoke(callback, content, null, eventPayload);
                            break;
                        default:
                            dispatcher.BeginInvoke(callback, null, new ReefException(response.StatusCode), eventPayload);
                            break;
                    }

                    // Closes the response after either status branch; the early returns above
                    // close it themselves.
                    response.Close();
                    return;
                }

                // Reached only when no response was obtained, after an IOException or a
                // WebException without a response.
                dispatcher.BeginInvoke(callback, null, new IO.IOException("Disconnected"), eventPayload);
            });
            // A new thread is started for each call, and the method returns right away.
            t.Start();
        }
        #endregion

        public void GetQuestionHistory(Guid sessionId, NetworkRequestCallback<QuestionListResponseDataV5> callback) 
        {
            // Uses the v4 base with the session id as a query parameter; the reply is a wrapper
            // holding the questions list.
            var path = ServerPath.GET_HTTP_BASE("v4") + "/question?sessionId=" + sessionId;
            SessionRequest("GET", path, new string[] {"questionHistory", sessionId.ToString()}, null,
                (string result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {
                if (error != null) {
                    callback(null, error, eventPayload);
                    return;
                }
                try {
                    QuestionListResponseDataV5 questions = Newtonsoft.Json.JsonConvert.DeserializeObject<QuestionListResponseDataV5>(result);
                    callback(questions, null, eventPayload);
                } catch (Newtonsoft.Json.JsonReaderException e) {
                    ReefEventLogExceptionPayload exceptionPayload = new ReefEventLogExceptionPayload(e);
                    EventLogger.Logger.LogEventPayload(exceptionPayload);
                    callback(null,e, eventPayload);
                }
            });
        }

        /// <summary>
        /// The caller gets no result back: the message is sent as UTF-8 JSON bytes, and only a
        /// failure is acted on, by the logging callback below. A null message throws from GetBytes
        /// before any request is made.
        /// </summary>
        public void SendClickerMessage(string message) 
        {
            var path = ServerPath.GET_HTTP_BASE("v1") + "/clicker/session/process";
            byte[] data = System.Text.Encoding.UTF8.GetBytes(message);

            SessionRequestFullUrl("PUT", path, new string[] { "clickerMessage", "json" }, "application/json", 
                data, TemporaryClickerMessageCallback);
        }

        public void GetAttendanceInfo(Guid attendanceId, NetworkRequestCallback<CourseAttendanceInfoResponseDataV1> callback)
        {
            // The attendance id goes in the path; the reply is parsed into
            // CourseAttendanceInfoResponseDataV1.
            var path = ServerPath.GET_HTTP_BASE("v1") + "/course/attendance/info/" + attendanceId;

            SessionRequest("GET", path, new string[] { "attendanceInfo", attendanceId.ToString() }, null,
                (string result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) => {
                if (error != null) {
                    callback(null, error, eventPayload);
                    return;
                }
                try {
                    CourseAttendanceInfoResponseDataV1 attendanceInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<CourseAttendanceInfoResponseDataV1>(result);
                    callback(attendanceInfo, null, eventPayload);
                } catch (Newtonsoft.Json.JsonReaderException e) {
                    ReefEventLogExceptionPayload exceptionPayload = new ReefEventLogExceptionPayload(e);
                    EventLogger.Logger.LogEventPayload(exceptionPayload);
                    callback(null,e, eventPayload);
                }
            });
        }

        /// <summary>
        /// Callback for SendClickerMessage(). Logs the network error payload if the request failed.
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <param name="err">Err.</param>
        /// <param name="eventPayload">Event payload.</param>
        private static void TemporaryClickerMessageCallback(byte[] obj, Exception err, IReefEventLogNetworkErrorPayload eventPayload) 
        {
            // Successful replies are ignored; when err is set, eventPayload is dereferenced, so it
            // must be non-null then.
            if (err != null) {
                // Before logging, the payload is tagged through reflection with this method's own
                // name, TemporaryClickerMessageCallback.
                eventPayload.ApplicationContext = System.Reflection.MethodBase.GetCurrentMethod().Name;
                EventLogger.Logger.LogEventPayload(eventPayload);
            }
        }
    }
}
