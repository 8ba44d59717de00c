// Replacement of the real classroom-session server: the in-memory data and the operations that
// the REST endpoints and the socket requests share. Every answer is built from what earlier calls stored.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ReefServer
{
    public record Reply(int Status, byte[] Body, string ContentType = "application/json");

    public class Account
    {
        public Guid Id = Guid.NewGuid(), SecKey = Guid.NewGuid(), InstitutionId;
        public string FirstName, LastName, Email, Password, InstructorRemote, ClickerId;
        public long ClickerRegistered;
        public JsonNode Settings;
        public string FullName => (FirstName + " " + LastName).Trim();
    }

    public class Course
    {
        public Guid Id, OwnerId;
        public JsonObject Data;
        public List<Guid> Roster = new();
        public HashSet<Guid> Blocked = new();
        public bool Unarchived;
    }

    public class Answer
    {
        public string Raw;
        public JsonArray Points;
        public int Count;
    }

    public class Question
    {
        public JsonObject Data;
        public Session Session;
        public Dictionary<Guid, Answer> Answers = new();
        public Guid Id => Store.Id(Data, "id");
        public bool Ended => Data["endDate"] is JsonValue;
    }

    public class Joined
    {
        public Guid UserId;
        public long DateAdded, DateUpdated;
        public long? Submitted;
    }

    public class Session
    {
        public Guid Id, CourseId, OwnerId;
        public int Type, DefaultQuestionType = 1;
        public string Name, UtcOffset;
        public long DateAdded, DateUpdated;
        public long? EndDate, ScheduledStart, ScheduledEnd;
        public bool ResultsViewable, ScreenshotsViewable, QuizStarted;
        public double PointsPerQuestion = 1;
        public JsonObject Score;
        public List<Question> Questions = new();
        public Dictionary<Guid, Joined> Participants = new();
    }

    public class Attendance
    {
        public Guid Id = Guid.NewGuid(), CourseId;
        public long Start;
        public long? End;
        public Dictionary<Guid, long> CheckIns = new();
    }

    public class Blob
    {
        public byte[] Bytes;
        public string Type, Name;
    }

    public static partial class Store
    {
        public static readonly object Lock = new();
        public static IConfiguration Config;
        public static readonly Dictionary<Guid, Account> Accounts = new();
        public static readonly Dictionary<Guid, Course> Courses = new();
        public static readonly Dictionary<Guid, Session> Sessions = new();
        public static readonly Dictionary<Guid, Question> Questions = new();
        public static readonly Dictionary<Guid, Attendance> Attendances = new();
        public static readonly Dictionary<Guid, Blob> Files = new();
        public static readonly Dictionary<Guid, Guid> LaunchTokens = new();
        public static readonly List<JsonNode> EventLogs = new();

        public const int QUIZ = 3;
        public const int COURSE = 2;

        public static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        // ---------- replies and errors ----------
        public static Reply Ok(JsonNode node) => new(200, Encoding.UTF8.GetBytes(node?.ToJsonString() ?? "{}"));
        public static Reply Ok() => Ok(new JsonObject());
        public static Reply Fail(int status, string desc) =>
            new(status, Encoding.UTF8.GetBytes(new JsonObject { ["error"] = new JsonObject { ["code"] = status, ["desc"] = desc } }.ToJsonString()));
        public static Reply NotFound(string what) => Fail(400, what + " not found");

        public static JsonNode Parse(byte[] body)
        {
            if (body == null || body.Length == 0) return null;
            try { return JsonNode.Parse(body); } catch { return null; }
        }

        // values read through their JSON kind, so that parsed and server-made values read alike
        public static string Text(JsonNode v) => v is JsonValue && v.GetValueKind() == JsonValueKind.String ? JsonSerializer.Deserialize<string>(v.ToJsonString()) : null;
        public static string Str(JsonNode n, string key) => Text(n?[key]);
        public static double Num(JsonNode n, string key, double def = 0) =>
            n?[key] is JsonValue v && v.GetValueKind() == JsonValueKind.Number ? double.Parse(v.ToJsonString(), System.Globalization.CultureInfo.InvariantCulture) : def;
        public static bool Bool(JsonNode n, string key) => n?[key] is JsonValue v && v.GetValueKind() == JsonValueKind.True;
        public static Guid Id(JsonNode n, string key) => Guid.TryParse(Str(n, key), out var g) ? g : Guid.Empty;
        public static JsonNode Ms(long? ms) => ms == null ? null : JsonValue.Create(ms.Value);

        public static string Md5Hex(byte[] data) => Convert.ToHexString(MD5.HashData(data));

        // ---------- signing (TRGN) ----------
        public static byte[] NetworkBytes(Guid g)
        {
            var b = g.ToByteArray();
            Array.Reverse(b, 0, 4); Array.Reverse(b, 4, 2); Array.Reverse(b, 6, 2);
            return b;
        }

        public static Guid FromNetworkBytes(byte[] b)
        {
            b = (byte[])b.Clone();
            Array.Reverse(b, 0, 4); Array.Reverse(b, 4, 2); Array.Reverse(b, 6, 2);
            return new Guid(b);
        }

        /// <summary>Finds the account of a TRGN Authorization value and checks its HMAC-SHA1 over the client's string to sign.</summary>
        public static Account Verify(IEnumerable<string> authorization, string method, string md5, string contentType, long length, string date, out string error)
        {
            error = "Missing signature";
            var auth = authorization.SelectMany(a => a.Split(',')).Select(a => a.Trim()).FirstOrDefault(a => a.StartsWith("TRGN "));
            if (auth == null) return null;
            var parts = auth.Substring(5).Split(':');
            Account acct = null;
            try { Accounts.TryGetValue(FromNetworkBytes(Convert.FromBase64String(parts[0])), out acct); } catch { }
            error = "Unknown user";
            if (acct == null || parts.Length != 2) return null;
            string size = method != "GET" && method != "DELETE" && length > 0 ? length.ToString() : "";
            string s2s = method + "," + md5 + "," + contentType + "," + size + "," + date;
            var sig = Convert.ToBase64String(HMACSHA1.HashData(NetworkBytes(acct.SecKey), Encoding.UTF8.GetBytes(s2s)));
            error = "Invalid signature";
            return sig == parts[1] ? acct : null;
        }

        // ---------- accounts ----------
        public static JsonArray InstitutionList() =>
            new(Config.GetSection("Institutions").GetChildren().Select(c => (JsonNode)new JsonObject { ["id"] = c["Id"], ["name"] = c["Name"] }).ToArray());

        public static string InstitutionName(Guid id) =>
            Config.GetSection("Institutions").GetChildren().FirstOrDefault(c => Guid.TryParse(c["Id"], out var g) && g == id)?["Name"];

        public static bool ValidRemote(string r)
        {
            if (string.IsNullOrEmpty(r)) return true;
            if (r.Length != 8 || !r.All(Uri.IsHexDigit)) return false;
            byte p = 0;
            for (int i = 0; i < 3; i++) p ^= Convert.ToByte(r.Substring(i * 2, 2), 16);
            return p == Convert.ToByte(r.Substring(6, 2), 16);
        }

        static string NameError(string value, string field) =>
            string.IsNullOrWhiteSpace(value) ? field + " is required" : value.Length > 50 ? field + " cannot exceed 50 characters" : null;

        static bool ValidEmail(string e) => !string.IsNullOrWhiteSpace(e) && System.Text.RegularExpressions.Regex.IsMatch(e, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        static Account ByEmail(string email) => Accounts.Values.FirstOrDefault(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

        static JsonObject Credentials(Account a) => new() { ["userId"] = a.Id, ["secKey"] = a.SecKey };

        public static Reply CreateAccount(JsonNode b)
        {
            string err = NameError(Str(b, "firstName"), "First name") ?? NameError(Str(b, "lastName"), "Last name")
                ?? (!ValidEmail(Str(b, "email")) ? "Not a valid email address."
                : ByEmail(Str(b, "email")) != null ? "Email address already in use. Please try a different email."
                : (Str(b, "password") ?? "").Length < 8 ? "Password must be at least 8 characters."
                : !ValidRemote(Str(b, "instructorRemote")) ? "Not a valid instructor ID"
                : InstitutionName(Id(b, "institutionId")) == null ? "Not a valid institution" : null);
            if (err != null) return Fail(400, err);
            var a = new Account
            {
                FirstName = Str(b, "firstName").Trim(), LastName = Str(b, "lastName").Trim(), Email = Str(b, "email").Trim(),
                Password = Str(b, "password"), InstructorRemote = Str(b, "instructorRemote"), InstitutionId = Id(b, "institutionId")
            };
            Accounts[a.Id] = a;
            return Ok(Credentials(a));
        }

        public static Reply Login(JsonNode b)
        {
            var a = ByEmail(Str(b, "email"));
            if (a == null || a.Password != Str(b, "password")) return Fail(401, "Invalid email or password");
            return Ok(Credentials(a));
        }

        public static Reply ResetPassword(JsonNode b)
        {
            var a = ByEmail(Str(b, "email"));
            if (a == null) return Fail(400, "No account with that email address.");
            Console.WriteLine("Password reset requested for " + a.Email + " (no mail is sent by this local server)");
            return Ok();
        }

        public static Reply Profile(Account a) => Ok(new JsonObject
        {
            ["userid"] = a.Id, ["firstName"] = a.FirstName, ["lastName"] = a.LastName, ["email"] = a.Email,
            ["instructorRemote"] = a.InstructorRemote, ["secKey"] = a.SecKey, ["institutionId"] = a.InstitutionId,
            ["institutionName"] = InstitutionName(a.InstitutionId)
        });

        public static Reply UpdateProfile(Account a, JsonNode b)
        {
            var errors = new JsonObject();
            void Check(string key, string msg) { if (msg != null) errors[key] = msg; }
            Check("firstName", NameError(Str(b, "firstName"), "First name"));
            Check("lastName", NameError(Str(b, "lastName"), "Last name"));
            var other = ByEmail(Str(b, "email"));
            Check("email", !ValidEmail(Str(b, "email")) ? "Not a valid email address." : other != null && other != a ? "Email address already in use. Please try a different email." : null);
            Check("instructorRemote", ValidRemote(Str(b, "instructorRemote")) ? null : "Not a valid instructor ID");
            Check("institutionId", InstitutionName(Id(b, "institutionId")) == null ? "Not a valid institution" : null);
            if (errors.Count > 0) return new Reply(422, Encoding.UTF8.GetBytes(errors.ToJsonString()));
            a.FirstName = Str(b, "firstName").Trim(); a.LastName = Str(b, "lastName").Trim(); a.Email = Str(b, "email").Trim();
            a.InstructorRemote = string.IsNullOrEmpty(Str(b, "instructorRemote")) ? null : Str(b, "instructorRemote").ToUpper();
            a.InstitutionId = Id(b, "institutionId");
            return Ok();
        }

        public static Reply UpdatePassword(Account a, JsonNode b)
        {
            var errors = new JsonObject();
            if (Str(b, "old") != a.Password) errors["old"] = "Password is not valid";
            else if ((Str(b, "new") ?? "").Length < 8) errors["new"] = "Password must be at least 8 characters.";
            else if (Str(b, "new") != Str(b, "confirm")) errors["confirm"] = "Passwords do not match";
            if (errors.Count > 0) return new Reply(422, Encoding.UTF8.GetBytes(errors.ToJsonString()));
            a.Password = Str(b, "new");
            return Ok();
        }

        public static Reply LoadSettings(Account a) => Ok(a.Settings?.DeepClone() ?? new JsonObject { [SETTINGS_KEY] = new JsonObject() });

        public static Reply SaveSettings(Account a, JsonNode b)
        {
            a.Settings = b ?? new JsonObject();
            return Ok();
        }

        public static Reply LaunchToken(Account a)
        {
            var token = Guid.NewGuid();
            LaunchTokens[token] = a.Id;
            return Ok(new JsonObject { ["token"] = token });
        }

        // ---------- courses ----------
        public static Course OwnCourse(Account a, Guid id) => Courses.TryGetValue(id, out var c) && c.OwnerId == a.Id ? c : null;

        public static JsonObject CourseJson(Course c)
        {
            var j = (JsonObject)c.Data.DeepClone();
            j["institutionName"] = InstitutionName(Id(j, "institutionId"));
            // a course is archived once its end date has passed, until the instructor unarchives it
            if (j["dateArchived"] == null && !c.Unarchived && j["endDate"] is JsonValue end && end.GetValue<long>() < Now) j["dateArchived"] = end.DeepClone();
            return j;
        }

        public static Reply CreateCourse(Account a, JsonNode b, bool applyToSessions)
        {
            if (b is not JsonObject body) return Fail(400, "Missing course");
            var id = Id(body, "id");
            if (id == Guid.Empty) id = Guid.NewGuid();
            if (Courses.TryGetValue(id, out var c) && c.OwnerId != a.Id) return Fail(401, "Not your course");
            var data = (JsonObject)body.DeepClone();
            data["id"] = id;
            if (Id(data, "institutionId") == Guid.Empty) data["institutionId"] = a.InstitutionId;
            data["dateAdded"] = c?.Data["dateAdded"]?.DeepClone() ?? Now;
            data["dateArchived"] = c?.Data["dateArchived"]?.DeepClone();
            if (c == null) Courses[id] = c = new Course { Id = id, OwnerId = a.Id };
            c.Data = data;
            if (applyToSessions)
            {
                bool visible = Str(data["settings"], "screenshotVisibility") != "SHOW_NEVER";
                foreach (var s in Sessions.Values.Where(s => s.CourseId == id)) s.ScreenshotsViewable = visible;
            }
            return Ok(CourseJson(c));
        }

        public static Reply ListCourses(Account a) =>
            Ok(new JsonObject { ["courses"] = new JsonArray(Courses.Values.Where(c => c.OwnerId == a.Id).Select(c => (JsonNode)CourseJson(c)).ToArray()) });

        public static Reply LoadCourse(Account a, Guid id) => OwnCourse(a, id) is { } c ? Ok(CourseJson(c)) : NotFound("Course");

        public static Reply ArchiveCourse(Account a, Guid id, bool archive)
        {
            var c = OwnCourse(a, id);
            if (c == null) return NotFound("Course");
            c.Data["dateArchived"] = archive ? Now : null;
            c.Unarchived = !archive;
            return Ok();
        }

        public static Reply DeleteCourse(Account a, Guid id)
        {
            if (OwnCourse(a, id) == null) return NotFound("Course");
            Courses.Remove(id);
            foreach (var s in Sessions.Values.Where(s => s.CourseId == id).ToList()) RemoveSession(s);
            return Ok();
        }

        public static Reply ToolLink(Account a, Guid courseId, string baseUrl) =>
            OwnCourse(a, courseId) == null ? NotFound("Course")
            : Ok(new JsonObject { [TOOL_LINK_KEY] = baseUrl + "/trogon/v1/mnvgatewaytool/" + courseId });

        public static Reply Roster(Account a, Guid courseId)
        {
            var c = OwnCourse(a, courseId);
            if (c == null) return NotFound("Course");
            var students = c.Roster.Where(Accounts.ContainsKey).Select(id => Accounts[id]).ToList();
            // a clicker id held by two or more students of the course is a conflict; its first registrant owns it
            JsonArray Conflicts(Account u)
            {
                var holders = students.Where(o => u.ClickerId != null && o.ClickerId == u.ClickerId).OrderBy(o => o.ClickerRegistered).ToList();
                return holders.Count < 2 ? new JsonArray() : new JsonArray(new JsonObject
                {
                    ["clickerId"] = u.ClickerId, ["conflictType"] = "MULTIPLE_REGISTERED_CLICKER",
                    ["conflictUsers"] = new JsonArray(holders.Select(o => (JsonNode)o.Id).ToArray()), ["curOwner"] = holders[0].Id
                });
            }
            var entries = students.Select(u => (JsonNode)new JsonObject
            {
                ["id"] = u.Id, ["firstName"] = u.FirstName, ["lastName"] = u.LastName, ["email"] = u.Email, ["studentId"] = "",
                ["clickerIds"] = u.ClickerId == null ? new JsonArray() : new JsonArray(u.ClickerId), ["clickerConflicts"] = Conflicts(u),
                ["nonRegisteredClickerId"] = "", ["selfRemoved"] = false, ["blockedUser"] = c.Blocked.Contains(u.Id)
            });
            return Ok(new JsonObject { ["rosterEntries"] = new JsonArray(entries.ToArray()) });
        }

        public static Reply Block(Account a, Guid courseId, JsonNode b, bool block)
        {
            var c = OwnCourse(a, courseId);
            if (c == null) return NotFound("Course");
            foreach (var n in b?["ids"]?.AsArray() ?? new JsonArray())
            {
                var id = Guid.Parse(Text(n));
                if (block) c.Blocked.Add(id); else c.Blocked.Remove(id);
            }
            return Ok();
        }

        // ---------- sessions ----------
        public static Session OwnSession(Account a, Guid id) => Sessions.TryGetValue(id, out var s) && s.OwnerId == a.Id ? s : null;

        public static Session NewSession(Account a, Course c, Guid id, int type, string name)
        {
            var s = new Session
            {
                Id = id, CourseId = c.Id, OwnerId = a.Id, Type = type, Name = name, DateAdded = Now, DateUpdated = Now,
                Score = c.Data["scoreSettings"]?.DeepClone() as JsonObject ?? new JsonObject(),
                ResultsViewable = Str(c.Data["settings"], "resultsViewable") != "SHOW_NEVER",
                ScreenshotsViewable = Str(c.Data["settings"], "screenshotVisibility") != "SHOW_NEVER",
                PointsPerQuestion = Num(c.Data["quizSettings"], "defaultPointsPerQuestion", 1)
            };
            Sessions[id] = s;
            return s;
        }

        static void RemoveSession(Session s)
        {
            Sessions.Remove(s.Id);
            foreach (var q in s.Questions) Questions.Remove(q.Id);
        }

        public static JsonObject SessionStateJson(Session s)
        {
            Courses.TryGetValue(s.CourseId, out var c);
            Accounts.TryGetValue(s.OwnerId, out var owner);
            return new JsonObject
            {
                ["id"] = s.Id, ["type"] = s.Type, ["alias"] = Str(c?.Data, "courseId"), ["userId"] = s.OwnerId.ToString(),
                ["courseId"] = s.CourseId, ["name"] = owner?.FullName, ["sessionName"] = s.Name, ["endDate"] = Ms(s.EndDate),
                ["dateUpdated"] = s.DateUpdated, ["scheduledStartDate"] = Ms(s.ScheduledStart), ["scheduledEndDate"] = Ms(s.ScheduledEnd),
                ["questionCount"] = s.Questions.Count, ["defaultQuestionType"] = s.DefaultQuestionType,
                ["defaultPointsPerQuestion"] = s.PointsPerQuestion, ["resultsViewable"] = s.ResultsViewable,
                ["active"] = s.EndDate == null && (s.Type != QUIZ || s.QuizStarted),
                ["open"] = Sockets.HasInstructor(s.Id), ["ended"] = s.EndDate != null
            };
        }

        public static JsonObject FullState(Session s)
        {
            int slot = 0;
            var parts = s.Participants.Values.Select(p => (JsonNode)new JsonObject
            {
                ["userId"] = p.UserId, ["name"] = Accounts.TryGetValue(p.UserId, out var u) ? u.FullName : null,
                ["dateAdded"] = p.DateAdded, ["slot"] = slot++, ["dateUpdated"] = p.DateUpdated,
                ["assessmentSubmitted"] = p.Submitted != null, ["assessmentSubmittedDate"] = Ms(p.Submitted),
                ["questionsAnswered"] = s.Questions.Count(q => q.Answers.ContainsKey(p.UserId)),
                ["questionPointer"] = s.Questions.Count(q => q.Answers.ContainsKey(p.UserId))
            });
            return new JsonObject
            {
                ["session"] = SessionStateJson(s),
                ["questions"] = QuestionList(s),
                ["participants"] = new JsonArray(parts.ToArray())
            };
        }

        public static Reply SessionInfo(Account a, Guid sid) => OwnSession(a, sid) is { } s ? Ok(FullState(s)) : NotFound("Session");

        public static Reply History(Account a, Guid courseId)
        {
            if (OwnCourse(a, courseId) == null) return NotFound("Course");
            var list = Sessions.Values.Where(s => s.CourseId == courseId).OrderBy(s => s.DateAdded).Select(s => (JsonNode)new JsonObject
            {
                ["id"] = s.Id, ["courseId"] = s.CourseId, ["type"] = s.Type, ["sessionName"] = s.Name,
                ["questionCount"] = s.Questions.Count, ["questionGradedCount"] = s.Questions.Count(Graded),
                ["dateAdded"] = s.DateAdded, ["endDate"] = Ms(s.EndDate), ["resultsViewable"] = s.ResultsViewable,
                ["questionScreenshotsViewable"] = s.ScreenshotsViewable
            });
            return Ok(new JsonObject { ["sessions"] = new JsonArray(list.ToArray()) });
        }

        public static Reply EndSession(Account a, Guid sid)
        {
            var s = OwnSession(a, sid);
            if (s == null) return NotFound("Session");
            if (s.EndDate == null)
            {
                s.EndDate = s.DateUpdated = Now;
                foreach (var q in s.Questions.Where(q => !q.Ended)) q.Data["endDate"] = Now;
                Sockets.PushParticipants(s.Id, s.Type == QUIZ ? "endQuiz" : "endSession", new JsonObject { ["id"] = s.Id });
                EndAttendanceIfIdle(s.CourseId);
            }
            return Ok();
        }

        public static Reply DeleteSession(Account a, Guid sid)
        {
            var s = OwnSession(a, sid);
            if (s == null) return NotFound("Session");
            RemoveSession(s);
            return Ok();
        }

        public static Reply SetVisibility(Account a, Guid sid, bool viewable, bool screenshots)
        {
            var s = OwnSession(a, sid);
            if (s == null) return NotFound("Session");
            if (screenshots) s.ScreenshotsViewable = viewable; else s.ResultsViewable = viewable;
            return Ok();
        }

        public static Reply ScoreSettings(Account a, Guid sid) => OwnSession(a, sid) is { } s ? Ok(s.Score.DeepClone()) : NotFound("Session");

        public static Reply SaveScoreSettings(Account a, Guid sid, JsonNode b)
        {
            var s = OwnSession(a, sid);
            if (s == null || b is not JsonObject o) return NotFound("Session");
            o = (JsonObject)o.DeepClone();
            o.Remove("updateExistingScores");
            // answer scores at the old default values take the new ones; with updateExistingScores, hand-adjusted ones too
            double oldResponding = Num(s.Score, "pointsResponding"), oldCorrect = oldResponding + Num(s.Score, "pointsCorrectResponse", 1);
            double newResponding = Num(o, "pointsResponding"), newCorrect = newResponding + Num(o, "pointsCorrectResponse", 1);
            bool all = Bool(b, "updateExistingScores");
            foreach (var q in s.Questions)
                foreach (var n in q.Data["answerScoring"] as JsonArray ?? new JsonArray())
                {
                    bool right = CorrectKey(q, Str(n, "answerKey"));
                    if (all || Math.Abs(Num(n, "answerScore") - (right ? oldCorrect : oldResponding)) < 0.001)
                        n["answerScore"] = right ? newCorrect : newResponding;
                }
            s.Score = o;
            return Ok();
        }

        // ---------- quizzes ----------
        static long? IsoMs(string iso) =>
            DateTimeOffset.TryParse(iso, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var d)
                ? d.ToUnixTimeMilliseconds() : null;

        public static Reply CreateQuiz(Account a, JsonNode b)
        {
            var quiz = b?["quiz"];
            var c = OwnCourse(a, Id(quiz, "courseId"));
            if (c == null) return NotFound("Course");
            var s = NewSession(a, c, Guid.NewGuid(), QUIZ, Str(quiz, "name"));
            s.ScheduledStart = IsoMs(Str(quiz, "startDate"));
            s.ScheduledEnd = IsoMs(Str(quiz, "endDate"));
            s.UtcOffset = Str(quiz, "utcOffset");
            s.DefaultQuestionType = (int)Num(quiz, "defaultQuestionType", 1);
            s.PointsPerQuestion = Num(quiz, "pointsPerQuestion", 1);
            if (Bool(b, "createQuestions"))
                for (int i = 0; i < (int)Num(quiz, "numberOfQuestions"); i++) AddQuestion(s, s.Questions.Count);
            return Ok(new JsonObject { ["id"] = s.Id });
        }

        static Question AddQuestion(Session s, int index)
        {
            var q = new Question
            {
                Session = s,
                Data = new JsonObject
                {
                    ["id"] = Guid.NewGuid(), ["dateAdded"] = Now, ["sessionId"] = s.Id, ["questionNumber"] = 0,
                    ["questionType"] = QuizQuestionType(s.DefaultQuestionType), ["correctAnswerOther"] = false, ["correctAnswerData"] = new JsonArray(),
                    ["endDate"] = null, ["answerLengthLimit"] = 140, ["answerSignificant"] = 8, ["questionAnswerBuckets"] = new JsonObject(),
                    ["answerScoring"] = new JsonArray(), ["instructorFeedback"] = null, ["imageURL"] = null,
                    ["targetData"] = new JsonObject { ["correctLocations"] = new JsonArray(), ["gradedAnswers"] = new JsonArray() }
                }
            };
            s.Questions.Insert(index, q);
            Questions[q.Id] = q;
            Renumber(s);
            return q;
        }

        // a quiz's default type counts 1 multiple choice, 2 short answer, 3 numeric; a question's type counts 1, 2 numeric, 3 short text
        static int QuizQuestionType(int defaultType) => defaultType == 2 ? 3 : defaultType == 3 ? 2 : 1;

        static void Renumber(Session s)
        {
            for (int i = 0; i < s.Questions.Count; i++) s.Questions[i].Data["questionNumber"] = i + 1;
        }

        public static Reply QuizCount(Account a, Guid courseId) =>
            OwnCourse(a, courseId) == null ? NotFound("Course") : Ok(new JsonObject { ["count"] = Sessions.Values.Count(s => s.CourseId == courseId && s.Type == QUIZ) });

        public static Reply UpdateQuiz(Account a, Guid sid, JsonNode b)
        {
            var s = OwnSession(a, sid);
            if (s == null) return NotFound("Session");
            if (Str(b, "sessionName") != null) s.Name = Str(b, "sessionName");
            int type = (int)Num(b, "defaultQuestionType", s.DefaultQuestionType);
            // before the quiz starts, a new default type changes the questions nobody has answered
            if (type != s.DefaultQuestionType && !s.QuizStarted)
                foreach (var q in s.Questions.Where(q => q.Answers.Count == 0)) q.Data["questionType"] = QuizQuestionType(type);
            s.DefaultQuestionType = type;
            s.PointsPerQuestion = Num(b, "pointsPerQuestion", s.PointsPerQuestion);
            int count = (int)Num(b, "numberOfQuestions", s.Questions.Count);
            while (s.Questions.Count < count) AddQuestion(s, s.Questions.Count);
            while (s.Questions.Count > count) { Questions.Remove(s.Questions[^1].Id); s.Questions.RemoveAt(s.Questions.Count - 1); }
            s.DateUpdated = Now;
            return Ok(FullState(s));
        }

        public static Reply AddQuizQuestions(Account a, Guid sid, JsonNode b)
        {
            var s = OwnSession(a, sid);
            if (s == null) return NotFound("Session");
            int at = s.Questions.FindIndex(q => q.Id == Id(b, "insertReferenceQuestionId")) + 1;
            if (at == 0) at = s.Questions.Count;
            for (int i = 0; i < (int)Num(b, "numberQuestionsToAdd", 1); i++) AddQuestion(s, at + i);
            return Ok(FullState(s));
        }

        public static Reply DeleteQuizQuestions(Account a, Guid sid, JsonNode b)
        {
            var s = OwnSession(a, sid);
            if (s == null) return NotFound("Session");
            foreach (var n in b?["deletedQuestionIds"]?.AsArray() ?? new JsonArray())
            {
                var id = Guid.Parse(Text(n));
                s.Questions.RemoveAll(q => q.Id == id);
                Questions.Remove(id);
            }
            Renumber(s);
            return Ok(FullState(s));
        }

        public static Reply StartQuiz(Account a, Guid sid)
        {
            var s = OwnSession(a, sid);
            if (s == null) return NotFound("Session");
            s.QuizStarted = true;
            s.DateUpdated = Now;
            Sockets.PushParticipants(s.Id, "startQuiz", QuestionList(s));
            return Ok();
        }

        public static Reply QuizResultsOptions(Account a, Guid sid, JsonNode b)
        {
            var s = OwnSession(a, sid);
            if (s == null) return NotFound("Session");
            s.ResultsViewable = Bool(b, BOOL_PAYLOAD_KEY);
            return Ok();
        }

        // ---------- questions ----------
        public static Question OwnQuestion(Account a, Guid qid) => Questions.TryGetValue(qid, out var q) && q.Session.OwnerId == a.Id ? q : null;

        public static bool Graded(Question q) =>
            Bool(q.Data, "correctAnswerOther") || (q.Data["correctAnswerData"] as JsonArray)?.Count > 0
            || (q.Data["targetData"]?["correctLocations"] as JsonArray)?.Count > 0;

        public static JsonArray QuestionList(Session s) => new(s.Questions.Select(q => (JsonNode)QuestionJson(q)).ToArray());

        public static Reply QuestionHistory(Account a, Guid sid) =>
            OwnSession(a, sid) is { } s ? Ok(new JsonObject { ["questions"] = QuestionList(s) }) : NotFound("Session");

        public static JsonObject QuestionJson(Question q)
        {
            var j = (JsonObject)q.Data.DeepClone();
            var buckets = new JsonObject();
            foreach (var g in q.Answers.Values.Where(x => x.Raw != null).GroupBy(x => x.Raw))
                buckets[g.Key] = new JsonObject { [BUCKET_LABEL_KEY] = g.Key, [BUCKET_COUNT_KEY] = g.Count() };
            j["questionAnswerBuckets"] = buckets;
            var target = j["targetData"] as JsonObject ?? new JsonObject { ["correctLocations"] = new JsonArray() };
            target["gradedAnswers"] = GradedTargets(q);
            j["targetData"] = target;
            return j;
        }

        public static Reply PutQuestion(Account a, Guid qid, JsonNode b, Guid socketSession)
        {
            if (b is not JsonObject body) return Fail(400, "Missing question");
            var sid = Id(body, "sessionId") != Guid.Empty ? Id(body, "sessionId") : socketSession;
            Questions.TryGetValue(qid, out var q);
            var s = q?.Session ?? OwnSession(a, sid);
            if (s == null || s.OwnerId != a.Id) return NotFound("Session");
            bool isNew = q == null;
            var data = (JsonObject)body.DeepClone();
            data["id"] = qid;
            data["sessionId"] = s.Id;
            if (data["dateAdded"] is not JsonValue) data["dateAdded"] = q?.Data["dateAdded"]?.DeepClone() ?? Now;
            if (Num(data, "questionNumber") < 1) data["questionNumber"] = q?.Data["questionNumber"]?.DeepClone() ?? s.Questions.Count + 1;
            if (isNew)
            {
                q = new Question { Session = s };
                s.Questions.Add(q);
            }
            q.Data = data;
            Questions[qid] = q;
            s.DateUpdated = Now;
            if (s.EndDate != null && s.Type != QUIZ) s.EndDate = null;
            Sockets.PushParticipants(s.Id, isNew ? "question" : "update", QuestionJson(q));
            return Ok(QuestionJson(q));
        }

        public static Reply EndQuestion(Account a, Guid qid)
        {
            var q = OwnQuestion(a, qid);
            if (q == null) return NotFound("Question");
            if (!q.Ended) q.Data["endDate"] = Now;
            Sockets.PushParticipants(q.Session.Id, "endQuestion", QuestionJson(q));
            return Ok();
        }

        public static Reply DeleteQuestion(Account a, Guid qid)
        {
            var q = OwnQuestion(a, qid);
            if (q == null) return NotFound("Question");
            q.Session.Questions.Remove(q);
            Questions.Remove(qid);
            return Ok();
        }

        public static Reply GradeQuestion(Account a, Guid qid, JsonNode b)
        {
            var q = OwnQuestion(a, qid);
            if (q == null) return NotFound("Question");
            if (b?[GRADE_CORRECT_KEY] is JsonArray correct) q.Data["correctAnswerData"] = correct.DeepClone();
            if (b?[GRADE_SCORES_KEY] is JsonArray scores) q.Data["answerScoring"] = scores.DeepClone();
            if (b?[GRADE_OTHER_KEY] is JsonValue other) q.Data["correctAnswerOther"] = other.DeepClone();
            return Ok(QuestionJson(q));
        }

        public static Reply Feedback(Account a, Guid qid, JsonNode b)
        {
            var q = OwnQuestion(a, qid);
            if (q == null) return NotFound("Question");
            q.Data["instructorFeedback"] = Str(b, STRING_PAYLOAD_KEY);
            return Ok(QuestionJson(q));
        }

        public static Reply Attach(Account a, Guid attId, Guid qid, byte[] bytes, string type, string baseUrl)
        {
            var q = OwnQuestion(a, qid);
            if (q == null) return NotFound("Question");
            Files[attId] = new Blob { Bytes = bytes ?? Array.Empty<byte>(), Type = type ?? "image/jpeg" };
            q.Data["imageURL"] = baseUrl + "/trogon/v1/attachment/" + attId;
            Sockets.PushParticipants(q.Session.Id, "addAttachment", QuestionJson(q));
            return Ok();
        }

        // ---------- target questions ----------
        static bool Inside(JsonArray poly, double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = poly.Count - 1; i < poly.Count; j = i++)
            {
                double xi = Num(poly[i], "x"), yi = Num(poly[i], "y"), xj = Num(poly[j], "x"), yj = Num(poly[j], "y");
                if ((yi > y) != (yj > y) && x < (xj - xi) * (y - yi) / (yj - yi) + xi) inside = !inside;
            }
            return inside;
        }

        static JsonArray GradedTargets(Question q)
        {
            var polys = (q.Data["targetData"]?["correctLocations"] as JsonArray ?? new JsonArray())
                .Select(l => l?["geometry"]?["coordinates"] as JsonArray).Where(p => p != null).ToList();
            int index = 0;
            return new JsonArray(q.Answers.Values.Where(x => x.Points != null).Select(x => (JsonNode)new JsonObject
            {
                ["answerGraded"] = polys.Count > 0,
                ["answerLocations"] = new JsonArray(x.Points.Select(p => (JsonNode)new JsonObject
                {
                    ["x"] = Num(p, "x"), ["y"] = Num(p, "y"),
                    ["answerCorrect"] = polys.Any(poly => Inside(poly, Num(p, "x"), Num(p, "y"))), ["index"] = index++
                }).ToArray())
            }).ToArray());
        }

        public static Reply GradeTarget(Account a, Guid qid, JsonNode b)
        {
            var q = OwnQuestion(a, qid);
            if (q == null) return NotFound("Question");
            var target = q.Data["targetData"] as JsonObject ?? new JsonObject();
            target["correctLocations"] = b?["correctLocations"]?.DeepClone() ?? new JsonArray();
            q.Data["targetData"] = target;
            return Ok(new JsonObject { ["correctLocations"] = target["correctLocations"].DeepClone(), ["gradedAnswers"] = GradedTargets(q) });
        }

        // ---------- participants ----------
        public static JsonObject ParticipantJson(Guid userId) => new()
        {
            [PARTICIPANT_ID_KEY] = userId, [PARTICIPANT_NAME_KEY] = Accounts.TryGetValue(userId, out var u) ? u.FullName : null
        };

        public static void Join(Session s, Account u, string clickerId)
        {
            var clicker = clickerId?.Trim().ToUpperInvariant();
            if (!string.IsNullOrEmpty(clicker) && clicker != u.ClickerId)
            {
                u.ClickerId = clicker;
                u.ClickerRegistered = Now;
            }
            var c = Courses[s.CourseId];
            if (!c.Roster.Contains(u.Id)) c.Roster.Add(u.Id);
            if (!s.Participants.TryGetValue(u.Id, out var p))
                s.Participants[u.Id] = new Joined { UserId = u.Id, DateAdded = Now, DateUpdated = Now };
            Sockets.PushInstructor(s.Id, "sessionJoin", new JsonArray(ParticipantJson(u.Id)));
            CheckIn(c, u);
        }

        public static Reply ParticipantAnswer(Account u, Session s, Guid qid, JsonNode b)
        {
            if (!Questions.TryGetValue(qid, out var q) || q.Session != s) return NotFound("Question");
            if (q.Ended || s.EndDate != null || (s.Type == QUIZ && !s.QuizStarted)) return Fail(400, "Question is not open");
            if (!q.Answers.TryGetValue(u.Id, out var ans)) q.Answers[u.Id] = ans = new Answer();
            ans.Raw = Str(b, "rawAnswer");
            ans.Points = b?["targetAnswerLocations"]?.DeepClone() as JsonArray;
            ans.Count++;
            s.Participants[u.Id].DateUpdated = Now;
            var users = q.Answers.Select(kv => (JsonNode)new JsonObject
            {
                ["userId"] = kv.Key, ["isClicker"] = false,
                ["userAnswerCount"] = s.Type == QUIZ ? s.Questions.Count(x => x.Answers.ContainsKey(kv.Key)) : kv.Value.Count
            });
            var j = QuestionJson(q);
            Sockets.PushInstructor(s.Id, "answer", new JsonObject
            {
                ["userAnswers"] = new JsonArray(users.ToArray()), ["questionId"] = qid,
                ["questionAnswerBuckets"] = j["questionAnswerBuckets"].DeepClone(), ["targetGradedAnswers"] = j["targetData"]["gradedAnswers"].DeepClone()
            });
            return Ok();
        }

        public static Reply Submit(Account u, Session s)
        {
            s.Participants[u.Id].Submitted = Now;
            Sockets.PushInstructor(s.Id, "submitQuiz", ParticipantJson(u.Id));
            return Ok();
        }

        // ---------- attendance ----------
        // Attendance of a course opens with the first participant who joins one of its sessions, counts each
        // joining participant as checked in, and ends when the course has no open session left.
        static Attendance ActiveAttendance(Guid courseId) => Attendances.Values.FirstOrDefault(t => t.CourseId == courseId && t.End == null);

        static void CheckIn(Course c, Account u)
        {
            var t = ActiveAttendance(c.Id);
            if (t == null)
            {
                t = new Attendance { CourseId = c.Id, Start = Now };
                Attendances[t.Id] = t;
                Sockets.PushCourse(c.Id, "attendanceSessionCreate", new JsonObject { ["attendanceId"] = t.Id });
            }
            if (t.CheckIns.ContainsKey(u.Id)) return;
            t.CheckIns[u.Id] = Now;
            Sockets.PushCourse(c.Id, "attendanceSessionCheckIn", new JsonObject
            {
                ["attendanceId"] = t.Id, ["userId"] = u.Id, ["firstName"] = u.FirstName, ["lastName"] = u.LastName,
                ["attendanceStatus"] = "PRESENT", ["checkInDate"] = t.CheckIns[u.Id]
            });
        }

        static void EndAttendanceIfIdle(Guid courseId)
        {
            var t = ActiveAttendance(courseId);
            if (t == null || Sessions.Values.Any(s => s.CourseId == courseId && s.EndDate == null && Sockets.HasInstructor(s.Id))) return;
            t.End = Now;
            Sockets.PushCourse(courseId, "attendanceSessionEnd", new JsonObject { ["attendanceId"] = t.Id });
        }

        public static Reply AttendanceStatus(Account a, Guid courseId)
        {
            if (OwnCourse(a, courseId) == null) return NotFound("Course");
            var t = ActiveAttendance(courseId) ?? Attendances.Values.Where(x => x.CourseId == courseId).OrderBy(x => x.Start).LastOrDefault();
            return Ok(new JsonObject { ["courseId"] = courseId, ["attendanceId"] = t?.Id, ["active"] = t != null && t.End == null });
        }

        public static Reply AttendanceInfo(Account a, Guid attId)
        {
            if (!Attendances.TryGetValue(attId, out var t) || OwnCourse(a, t.CourseId) is not { } c) return NotFound("Attendance");
            var parts = c.Roster.Where(Accounts.ContainsKey).Select(id => Accounts[id]).Select(u => (JsonNode)new JsonObject
            {
                ["userId"] = u.Id, ["firstName"] = u.FirstName, ["lastName"] = u.LastName, ["nonRegisteredClickerId"] = null,
                ["attendanceStatus"] = t.CheckIns.ContainsKey(u.Id) ? "Checked In" : t.End != null ? "Not Attending" : "-",
                ["checkInDate"] = t.CheckIns.TryGetValue(u.Id, out var d) ? d : null
            });
            return Ok(new JsonObject
            {
                ["id"] = t.Id, ["startDate"] = t.Start, ["endDate"] = Ms(t.End), ["timeElapsedMs"] = (int)((t.End ?? Now) - t.Start),
                ["active"] = t.End == null, ["participants"] = new JsonArray(parts.ToArray())
            });
        }
    }
}
