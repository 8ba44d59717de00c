/*
 * Listens on a participant's session socket and turns pushed server messages into .NET events. The
 * base socket calls HandleRequests with a batch of requests and a path. The path picks a handler.
 * Each handler looks only at the last request in the batch, decodes its UTF-8 JSON body into a
 * session, question or question-list object, and raises the matching event if anyone subscribes.
 * The constructor sets the connection details that the base class uses. The header overrides give
 * the values this socket reports to the server.
 */
namespace Reef
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using ReefClientAPI.Participant;
    using ReefClientAPI.Services.Interfaces;
    using ReefClientAPI.Services.Implementations;

    using Newtonsoft.Json;

    using WebSocket4Net;

    public class ParticipantSessionSocket : ReefSocket
    {
        public ParticipantSessionSocket(string connectionUrl, Guid sessionId, ICredentialsService credentialsService)
        {
            this.ConnectUrl = connectionUrl;
            // The reconnect URL starts out equal to the connect URL.
            this.ReconnectUrl = connectionUrl;
            this.SessionId = sessionId;
            this.CredentialsService = credentialsService;

            // A new socket starts in NotStarted.
            this.ReefSessionSocketState = ReefSessionSocketState.NotStarted;
        }
        #region Events
        public event Action<SessionState> SessionEvent;
        public event Action EndSessionEvent;
        public event Action<QuestionV5> QuestionEvent;
        public event Action<QuestionV5> QuestionUpdateEvent;
        public event Action<QuestionV5> QuestionEndEvent;
        public event Action<List<QuestionV5>> StartQuizEvent;
        public event Action EndQuizEvent;

        #endregion
        protected override string WS_ACK_HEADER_VAL
        {
            get
            {
                // Override of the base class's acknowledgement header value.
                return "false";
            }
        }

        protected override string WS_VER_HEADER_VAL
        {
            get
            {
                // Override of the base class's version header value.
                return "3";
            }
        }

        protected override string WS_CLIENT_HEADER_VAL
        {
            get
            {
                // Reuses the client type string from RestRequestService, so the socket and the
                // REST calls report the same client type.
                return RestRequestService.ClientTypeStr;
            }
        }

        #region Callbacks
        /// <summary>
        /// The path is compared by exact, case-sensitive string match. A path matching none of the
        /// branches is ignored with no event and no error.
        /// </summary>
        protected override void HandleRequests(List<ReefRequest> requestList, string path)
        {
            if (path == "session")
            {
                this.HandleSession(requestList);
            }
            else if (path == "endSession")
            {
                this.HandleEndSession(requestList);
            }
            else if (path == "question")
            {
                this.HandleQuestion(requestList);
            }
            else if (path == "update")
            {
                this.HandleQuestionUpdate(requestList);
            }
            else if (path == "targetUpdate")
            {
                // A targetUpdate message is matched but raises no event.
                ;
            }
            else if (path == "endQuestion")
            {
                this.HandleEndQuestion(requestList);
            }
            else if (path == "addAttachment")
            {
                // An addAttachment message is matched but raises no event.
                ;
            }
            else if (path == "startQuiz")
            {
                this.HandleStartQuiz(requestList);
            }
            else if (path == "endQuiz")
            {
                this.HandleEndQuiz(requestList);
            }
        }

        // Session room requests
        #region Session starting and stopping
        private void HandleSession(List<ReefRequest> reqs)
        {
            if (reqs != null && reqs.Count > 0)
            {
                // Only the last request in the batch counts, so earlier entries with the same path
                // are dropped. For example, two queued session updates raise SessionEvent once,
                // with the newer state.
                ReefRequest lastReq = reqs.Last();
                // The body is parsed only when the first resource segment repeats the path name.
                // Otherwise the batch raises nothing.
                if (lastReq.Resource[0] == "session")
                {
                    byte[] response = reqs.Last().Body;
                    string responseBody = System.Text.Encoding.UTF8.GetString(response);

                    var sessionData = JsonConvert.DeserializeObject<SessionState>(responseBody);

                    // An event with no subscribers is null, so the check avoids a
                    // NullReferenceException and also skips work nobody listens to.
                    if (this.SessionEvent != null)
                    {
                        SessionEvent.Invoke(sessionData);
                    }
                }
            }
        }

        /// <summary>
        /// The request list and any body are ignored. EndSessionEvent fires on every endSession
        /// message, even an empty batch.
        /// </summary>
        private void HandleEndSession(List<ReefRequest> reqs)
        {
            if (this.EndSessionEvent != null)
            {
                this.EndSessionEvent.Invoke();
            }
        }
        #endregion

        #region Handling questions
        // questions
        private void HandleQuestion(List<ReefRequest> reqs)
        {
            if (reqs != null && reqs.Count > 0)
            {
                ReefRequest lastReq = reqs.Last();
                if (lastReq.Resource[0] == "question")
                {
                    byte[] response = reqs.Last().Body;
                    string responseBody = System.Text.Encoding.UTF8.GetString(response);

                    // New, updated and ended questions all share the QuestionV5 shape, so the
                    // three handlers differ only in the resource name they check and the event
                    // they raise.
                    var questionResponse = JsonConvert.DeserializeObject<QuestionV5>(responseBody);

                    if (this.QuestionEvent != null)
                    {
                        this.QuestionEvent.Invoke(questionResponse);
                    }
                }
            }
        }

        private void HandleQuestionUpdate(List<ReefRequest> reqs)
        {
            if (reqs != null && reqs.Count > 0)
            {
                ReefRequest lastReq = reqs.Last();
                if (lastReq.Resource[0] == "update")
                {
                    byte[] response = reqs.Last().Body;
                    string responseBody = System.Text.Encoding.UTF8.GetString(response);

                    var questionResponse = JsonConvert.DeserializeObject<QuestionV5>(responseBody);

                    if (this.QuestionUpdateEvent != null)
                    {
                        QuestionUpdateEvent.Invoke(questionResponse);
                    }
                }
            }
        }

        private void HandleEndQuestion(List<ReefRequest> reqs)
        {
            if (reqs != null && reqs.Count > 0)
            {
                ReefRequest lastReq = reqs.Last();
                if (lastReq.Resource[0] == "endQuestion")
                {
                    byte[] response = reqs.Last().Body;
                    string responseBody = System.Text.Encoding.UTF8.GetString(response);

                    var questionResponse = JsonConvert.DeserializeObject<QuestionV5>(responseBody);

                    if (this.QuestionEndEvent != null)
                    {
                        this.QuestionEndEvent.Invoke(questionResponse);
                    }
                }
            }
        }
        #endregion
        #region Handling quizzes
        // quizzes
        private void HandleStartQuiz(List<ReefRequest> reqs)
        {
            if (reqs != null && reqs.Count > 0)
            {
                ReefRequest lastReq = reqs.Last();
                if (lastReq.Resource[0] == "startQuiz")
                {
                    byte[] response = reqs.Last().Body;
                    string responseBody = System.Text.Encoding.UTF8.GetString(response);

                    // The startQuiz body is a JSON array, so it becomes a list holding the whole
                    // quiz's questions in one event.
                    var questionResponses = JsonConvert.DeserializeObject<List<QuestionV5>>(responseBody);

                    if (this.StartQuizEvent != null)
                    {
                        this.StartQuizEvent.Invoke(questionResponses);
                    }
                }
            }
        }

        /// <summary>
        /// Like HandleEndSession, this fires on every endQuiz message and reads no body.
        /// </summary>
        private void HandleEndQuiz(List<ReefRequest> reqs)
        {
            if (this.EndQuizEvent != null)
            {
                this.EndQuizEvent.Invoke();
            }
        }
        #endregion


        #endregion
    }
}
