// Replacement of the real classroom-session server: the session WebSocket. Binary frames both ways,
// a JSON header, "\n\n", then the body; requests get a RESP with the same request-id, events go out as PUSH.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace ReefServer
{
    public class Conn
    {
        public Account Acct;
        public Guid SessionId, CourseId;
        public bool Participant;
        public string BaseUrl, ClickerId;
        public readonly Channel<byte[]> Out = Channel.CreateUnbounded<byte[]>();
    }

    public static class Sockets
    {
        static readonly List<Conn> Conns = new();

        public static bool HasInstructor(Guid sid) => Conns.Any(c => !c.Participant && c.SessionId == sid);

        public static void PushInstructor(Guid sid, string ev, JsonNode body) => Push(Conns.Where(c => !c.Participant && c.SessionId == sid), ev, body);

        public static void PushParticipants(Guid sid, string ev, JsonNode body) => Push(Conns.Where(c => c.Participant && c.SessionId == sid), ev, body);

        public static void PushCourse(Guid courseId, string ev, JsonNode body) => Push(Conns.Where(c => !c.Participant && c.CourseId == courseId), ev, body);

        static void Push(IEnumerable<Conn> to, string ev, JsonNode body)
        {
            var frame = Frame(new JsonObject { ["method"] = "PUSH", ["resource"] = new JsonArray(ev) }, Encoding.UTF8.GetBytes(body.ToJsonString()));
            foreach (var c in to.ToList()) c.Out.Writer.TryWrite(frame);
        }

        static byte[] Frame(JsonObject header, byte[] body)
        {
            var head = Encoding.UTF8.GetBytes(header.ToJsonString() + "\n\n");
            return head.Concat(body ?? Array.Empty<byte>()).ToArray();
        }

        public static void Map(WebApplication app)
        {
            app.Map("/trogon/v2/session/course/create/{sid:guid}", (HttpContext c, Guid sid, Guid courseId, string utcOffset) => Accept(c, false, a =>
            {
                if (Store.Sessions.TryGetValue(sid, out var s)) return s.OwnerId == a.Id ? s : null;
                var course = Store.OwnCourse(a, courseId);
                if (course == null) return null;
                TimeSpan.TryParse((utcOffset ?? "").TrimStart('+'), out var offset);
                // no ':' in the name, since the export offers it as a file name
                return Store.NewSession(a, course, sid, Store.COURSE, $"{DateTimeOffset.UtcNow.ToOffset(offset):MMM d, yyyy h.mm tt}");
            }));
            app.Map("/trogon/v1/session/reopen/{sid:guid}", (HttpContext c, Guid sid) => Accept(c, false, a =>
            {
                var s = Store.OwnSession(a, sid);
                if (s != null) s.EndDate = null;
                return s;
            }));
            app.Map("/trogon/v1/session/quizadmin/join/{courseId:guid}", (HttpContext c, Guid courseId) => Accept(c, false, a =>
                Store.Sessions.Values.Where(s => s.OwnerId == a.Id && s.CourseId == courseId && s.Type == Store.QUIZ)
                    .OrderBy(s => s.EndDate != null).ThenByDescending(s => s.DateUpdated).FirstOrDefault()));
            // participants join the course's newest open session (the URL is this replacement's own: no participant client is in the tree)
            app.Map("/trogon/v1/session/participant/join/{courseId:guid}", (HttpContext c, Guid courseId) => Accept(c, true, a =>
                Store.Courses.TryGetValue(courseId, out var course) && !course.Blocked.Contains(a.Id)
                    ? Store.Sessions.Values.Where(s => s.CourseId == courseId && s.EndDate == null).OrderByDescending(s => s.DateAdded).FirstOrDefault()
                    : null));
        }

        static async Task Accept(HttpContext http, bool participant, Func<Account, Session> attach)
        {
            var req = http.Request;
            Conn conn;
            lock (Store.Lock)
            {
                var acct = Store.Verify(req.Headers.Authorization, "GET", "", "", 0, req.Headers.Date, out var err);
                var s = acct == null ? null : attach(acct);
                if (!http.WebSockets.IsWebSocketRequest || s == null)
                {
                    http.Response.StatusCode = acct == null ? 401 : 400;
                    return;
                }
                conn = new Conn { Acct = acct, SessionId = s.Id, CourseId = s.CourseId, Participant = participant, BaseUrl = req.Scheme + "://" + req.Host, ClickerId = req.Query["clickerId"] };
            }
            using var ws = await http.WebSockets.AcceptWebSocketAsync();
            lock (Store.Lock)
            {
                Conns.Add(conn);
                var s = Store.Sessions[conn.SessionId];
                if (participant)
                {
                    Push(new[] { conn }, "session", Store.SessionStateJson(s));
                    Store.Join(s, conn.Acct, conn.ClickerId);
                }
                else
                {
                    Push(new[] { conn }, "session", new JsonObject { ["id"] = s.Id });
                    // only the students still connected are announced; those who left keep their answers in the session
                    var present = s.Participants.Keys.Where(id => Conns.Any(c => c.Participant && c.SessionId == s.Id && c.Acct.Id == id)).ToList();
                    if (present.Count > 0)
                        Push(new[] { conn }, "sessionJoin", new JsonArray(present.Select(id => (JsonNode)Store.ParticipantJson(id)).ToArray()));
                }
            }
            var writer = Task.Run(async () =>
            {
                await foreach (var frame in conn.Out.Reader.ReadAllAsync())
                    await ws.SendAsync(frame, WebSocketMessageType.Binary, true, CancellationToken.None);
            });
            try
            {
                var buffer = new byte[64 * 1024];
                var message = new MemoryStream();
                while (ws.State == WebSocketState.Open)
                {
                    var r = await ws.ReceiveAsync(buffer, CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    var reply = Handle(conn, message.ToArray());
                    message.SetLength(0);
                    if (reply != null) conn.Out.Writer.TryWrite(reply);
                }
            }
            catch (Exception) { }
            finally
            {
                lock (Store.Lock)
                {
                    Conns.Remove(conn);
                    if (participant && Store.Sessions.ContainsKey(conn.SessionId))
                        PushInstructor(conn.SessionId, "sessionLeave", Store.ParticipantJson(conn.Acct.Id));
                }
                conn.Out.Writer.TryComplete();
                try { await writer; } catch (Exception) { }
                if (ws.State == WebSocketState.CloseReceived)
                    await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).ContinueWith(t => { });
            }
        }

        /// <summary>Splits one client frame (header JSON, two separator bytes, body) and answers it with a RESP frame.</summary>
        static byte[] Handle(Conn conn, byte[] data)
        {
            int depth = 0, end = -1;
            for (int i = 0; i < data.Length && end < 0; i++)
            {
                if (data[i] == '"') { for (i++; i < data.Length && !(data[i] == '"' && data[i - 1] != '\\'); i++) { } }
                else if (data[i] == '{') depth++;
                else if (data[i] == '}' && --depth == 0) end = i + 1;
            }
            if (end < 0) return null;
            var header = JsonNode.Parse(Encoding.UTF8.GetString(data, 0, end));
            var body = data.Length > end + 2 ? data[(end + 2)..] : null;
            var resource = (header["resource"] as JsonArray)?.Select(Store.Text).ToArray() ?? Array.Empty<string>();
            Reply reply;
            lock (Store.Lock)
            {
                try
                {
                    reply = conn.Participant ? ParticipantRequest(conn, resource, body) : FacilitatorRequest(conn, resource, Store.Str(header, "Content-Type"), body);
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is KeyNotFoundException)
                {
                    reply = Store.Fail(400, "Bad request: " + ex.Message);
                }
            }
            var resp = new JsonObject
            {
                ["method"] = "RESP", ["request-id"] = Store.Str(header, "request-id"), ["status"] = reply.Status,
                ["Content-MD5"] = Store.Md5Hex(reply.Body)
            };
            return Frame(resp, reply.Body);
        }

        static Reply FacilitatorRequest(Conn conn, string[] res, string contentType, byte[] body)
        {
            var a = conn.Acct;
            var json = Store.Parse(body);
            Guid Arg(int i) => Guid.Parse(res[i]);
            switch (res.FirstOrDefault())
            {
                case "session": return Store.EndSession(a, Arg(2));
                case "endQuiz": return Store.EndSession(a, Arg(1));
                case "startQuiz": return Store.StartQuiz(a, Arg(1));
                case "sessionInfoV2": return Store.SessionInfo(a, Arg(1));
                case "questionHistory": return Store.QuestionHistory(a, Arg(1));
                case "quizResultsOptions": return Store.QuizResultsOptions(a, Arg(1), json);
                case "question": return Store.PutQuestion(a, Arg(1), json, conn.SessionId);
                case "endQuestion": return Store.EndQuestion(a, Arg(1));
                case "questionGradeUpdate": return Store.GradeQuestion(a, Arg(1), json);
                case "questionFeedback": return Store.Feedback(a, Arg(1), json);
                case "attachment": return Store.Attach(a, Arg(1), Arg(3), body, contentType, conn.BaseUrl);
                case "attendanceInfo": return Store.AttendanceInfo(a, Arg(1));
                case "clickerMessage": return Store.ClickerMessage(a, json);
                default: return Store.Fail(400, "Unknown resource");
            }
        }

        static Reply ParticipantRequest(Conn conn, string[] res, byte[] body)
        {
            var s = Store.Sessions[conn.SessionId];
            switch (res.FirstOrDefault())
            {
                case "answer": return Store.ParticipantAnswer(conn.Acct, s, Guid.Parse(res[1]), Store.Parse(body));
                case "submit": return Store.Submit(conn.Acct, s);
                case "questionHistory": return Store.Ok(new JsonObject { ["questions"] = Store.QuestionList(s) });
                default: return Store.Fail(400, "Unknown resource");
            }
        }
    }
}
