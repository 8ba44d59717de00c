/*
 * Turns batches of incoming socket requests for a facilitator's session into typed events.
 * HandleRequests takes one batch and the path it arrived on, and picks the single handler for that
 * path. Each handler decodes the UTF-8 JSON bodies and raises at most one event per batch. The
 * session, attendance-create and attendance-end handlers act only on the last request in the
 * batch. The other handlers gather every body in the batch into one list or dictionary. The
 * constructor only copies its arguments into inherited members and marks the socket as not
 * started.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ReefClientAPI.Services.Implementations;
using ReefClientAPI.Services.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Reef
{
    public class FacilitatorSessionSocket : ReefSocket
    {
        public event Action<Guid> SessionInitialized;
        public event Action<List<Participant>> SubmitQuizEvent;
        /// <summary>
        /// Raised once per answer batch with the dictionary that AnswerUpdateBody.MergeList builds
        /// from every decoded body, keyed by Guid.
        /// </summary>
        public event Action<Dictionary<Guid, AnswerUpdateBody>> Response;
        public event Action<List<Participant>> ParticipantJoined;
        public event Action<List<Participant>> ParticipantLeft;

        public event Action<Guid> AttendanceSessionCreated;
        public event Action<List<AttendanceSessionCheckInEvent>> AttendanceSessionCheckIn;
        public event Action<Guid> AttendanceSessionEnded;

        protected override string WS_ACK_HEADER_VAL => "false";

        protected override string WS_VER_HEADER_VAL => "3";

        protected override string WS_CLIENT_HEADER_VAL => RestRequestService.ClientTypeStr;

        /// <summary>
        /// Nothing is checked here: null URLs or a null credentials service are stored exactly as
        /// passed.
        /// </summary>
        public FacilitatorSessionSocket(string connectionUrl, string reconnectUrl, Guid sessionId,
            ICredentialsService credentialsService)
        {
            ConnectUrl = connectionUrl;
            ReconnectUrl = reconnectUrl;
            SessionId = sessionId;
            CredentialsService = credentialsService;
            ReefSessionSocketState = ReefSessionSocketState.NotStarted;
        }

        /// <summary>
        /// Paths are matched by exact, case-sensitive string equality, and at most one branch runs.
        /// A batch whose path is not listed here is dropped with no event and no error.
        /// </summary>
        protected override void HandleRequests(List<ReefRequest> requestList, string path)
        {
            if ("session" == path) HandleSession(requestList);
            else if ("submitQuiz" == path) HandleSubmit(requestList);
            else if ("sessionLeave" == path) HandleSessionLeave(requestList);
            else if ("attendanceSessionCreate" == path) HandleAttendanceSessionCreate(requestList);
            else if ("attendanceSessionCheckIn" == path) HandleAttendanceSessionCheckIn(requestList);
            else if ("attendanceSessionEnd" == path) HandleAttendanceSessionEnd(requestList);
            else if ("sessionJoin" == path) HandleSessionJoin(requestList);
            else if ("answer" == path) HandleAnswer(requestList);
        }

        /// <summary>
        /// Only reqs.Last() is read, so a batch of three session requests raises one event carrying
        /// the third one's id. If the last request's resource is not "session", nothing is raised
        /// even when earlier requests match. The explicit Guid cast fails if "id" is missing or not
        /// a GUID.
        /// </summary>
        private void HandleSession(List<ReefRequest> reqs)
        {
            if ((reqs != null) && (reqs.Count > 0))
            {
                ReefRequest req = reqs.Last();

                if (req.Resource[0] == "session")
                {
                    JObject json = JObject.Parse(Encoding.UTF8.GetString(req.Body));
                    if (SessionInitialized != null)
                        SessionInitialized((Guid)json["id"]);
                }
            }
        }

        /// <summary>
        /// Requests whose first resource segment is not "submitQuiz" are skipped. The event still
        /// fires with an empty list when none match. For example, a batch of three requests with
        /// two matching yields a two-participant list.
        /// </summary>
        private void HandleSubmit(List<ReefRequest> reqs)
        {
            if ((reqs != null) && (reqs.Count > 0))
            {
                List<Participant> participants = new List<Participant>();

                foreach (ReefRequest req in reqs)
                {
                    if (req.Resource[0] == "submitQuiz")
                    {
                        Participant activityParticipant =
                            JsonConvert.DeserializeObject<Participant>(Encoding.UTF8.GetString(req.Body));
                        participants.Add(activityParticipant);
                    }
                }
                if (SubmitQuizEvent != null)
                    SubmitQuizEvent(participants);
            }
        }

        /// <summary>
        /// No resource check is made here, so every body in the batch is treated as an
        /// AnswerUpdateBody before merging.
        /// </summary>
        private void HandleAnswer(List<ReefRequest> reqs)
        {
            if ((reqs != null) && (reqs.Count > 0))
            {
                var list = new List<AnswerUpdateBody>();
                foreach (ReefRequest req in reqs)
                {
                    var body = Encoding.UTF8.GetString(req.Body);
                    var answer = JsonConvert.DeserializeObject<AnswerUpdateBody>(body);
                    list.Add(answer);
                }

                var answers = AnswerUpdateBody.MergeList(list);

                if (Response != null)
                    Response(answers);
            }
        }

        /// <summary>
        /// Each body holds an array of participants, unlike leave and submit, which hold a single
        /// participant. A body that deserializes to null, such as the JSON literal null, is
        /// skipped. Bodies holding two and one participants produce a combined list of three.
        /// </summary>
        private void HandleSessionJoin(List<ReefRequest> reqs)
        {
            if ((reqs != null) && (reqs.Count > 0))
            {
                List<Participant> joinParticipants = new List<Participant>();

                foreach (ReefRequest req in reqs)
                {
                    List<Participant> participants =
                        JsonConvert.DeserializeObject<List<Participant>>(Encoding.UTF8.GetString(req.Body));
                    if (participants != null)
                        joinParticipants.AddRange(participants);
                }

                if (ParticipantJoined != null)
                    ParticipantJoined(joinParticipants);
            }
        }

        /// <summary>
        /// Each matching body holds one participant. Non-matching requests are skipped, and the
        /// event fires even if the resulting list is empty.
        /// </summary>
        private void HandleSessionLeave(List<ReefRequest> reqs)
        {
            if ((reqs != null) && (reqs.Count > 0))
            {
                List<Participant> participants = new List<Participant>();

                foreach (ReefRequest req in reqs)
                {
                    if (req.Resource[0] == "sessionLeave")
                    {
                        Participant participant =
                            JsonConvert.DeserializeObject<Participant>(Encoding.UTF8.GetString(req.Body));
                        participants.Add(participant);
                    }
                }
                if (ParticipantLeft != null)
                    ParticipantLeft(participants);
            }
        }

        /// <summary>
        /// As with HandleSession, only the last request in the batch is considered. The event
        /// passes just the AttendanceId from the decoded body.
        /// </summary>
        private void HandleAttendanceSessionCreate(List<ReefRequest> reqs)
        {
            if ((reqs != null) && (reqs.Count > 0))
            {
                ReefRequest req = reqs.Last();

                if (req.Resource[0] == "attendanceSessionCreate")
                {
                    AttendanceSessionCreateEvent eve =
                        JsonConvert.DeserializeObject<AttendanceSessionCreateEvent>(Encoding.UTF8.GetString(req.Body));
                    if (AttendanceSessionCreated != null)
                        AttendanceSessionCreated(eve.AttendanceId);
                }
            }
        }

        /// <summary>
        /// Like HandleAnswer, this does no resource check: each body in the batch becomes one
        /// check-in entry, in arrival order.
        /// </summary>
        private void HandleAttendanceSessionCheckIn(List<ReefRequest> reqs)
        {
            if ((reqs != null) && (reqs.Count > 0))
            {
                List<AttendanceSessionCheckInEvent> participants = new List<AttendanceSessionCheckInEvent>();

                foreach (ReefRequest req in reqs)
                {
                    AttendanceSessionCheckInEvent participant =
                        JsonConvert.DeserializeObject<AttendanceSessionCheckInEvent>(Encoding.UTF8.GetString(req.Body));
                    participants.Add(participant);
                }
                if (AttendanceSessionCheckIn != null)
                    AttendanceSessionCheckIn(participants);
            }
        }

        /// <summary>
        /// Mirrors HandleAttendanceSessionCreate: the last request must have resource
        /// "attendanceSessionEnd", and only its AttendanceId is raised.
        /// </summary>
        private void HandleAttendanceSessionEnd(List<ReefRequest> reqs)
        {
            if ((reqs != null) && (reqs.Count > 0))
            {
                ReefRequest req = reqs.Last();

                if (req.Resource[0] == "attendanceSessionEnd")
                {
                    AttendanceSessionEndEvent eve =
                        JsonConvert.DeserializeObject<AttendanceSessionEndEvent>(Encoding.UTF8.GetString(req.Body));
                    if (AttendanceSessionEnded != null)
                        AttendanceSessionEnded(eve.AttendanceId);
                }
            }
        }
    }
}
