// Replacement of the real classroom-session server: exports, the update check and its downloads, the
// LTI launch-token login, the institution search, the event-log upload and the JSON keys of the client's
// models that carry no attribute in 003.
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;

namespace ReefServer
{
    public static partial class Store
    {
        // JSON keys of the 003 models that the code here builds or reads in more than one place
        public const string SETTINGS_KEY = "settings";
        public const string TOOL_LINK_KEY = "toolLink";
        public const string STRING_PAYLOAD_KEY = "value";
        public const string BOOL_PAYLOAD_KEY = "value";
        public const string GRADE_CORRECT_KEY = "correctAnswerData";
        public const string GRADE_SCORES_KEY = "answerScoring";
        public const string GRADE_OTHER_KEY = "correctAnswerOther";
        public const string BUCKET_LABEL_KEY = "bucketLabel";
        public const string BUCKET_COUNT_KEY = "countValue";
        public const string PARTICIPANT_ID_KEY = "userId";
        public const string PARTICIPANT_NAME_KEY = "name";
        public const string LTI_TOKEN_KEY = "token";

        // ---------- exports ----------
        static readonly (string Format, string Category, string Description)[] ExportFormats =
        {
            ("reef", "reef", "Session results (*.csv)"),
            ("lms", "lms", "Participant totals for an LMS (*.csv)"),
            ("gradebook", "gradebooks", "Session gradebook (*.csv)")
        };

        public static Reply Formats() => Ok(new JsonObject
        {
            ["formats"] = new JsonArray(ExportFormats.Select(f => (JsonNode)new JsonObject
            {
                ["format"] = f.Format, ["extension"] = "csv", ["description"] = f.Description, ["category"] = f.Category
            }).ToArray())
        });

        static string Csv(params object[] cells) =>
            string.Join(",", cells.Select(c => "\"" + Convert.ToString(c, CultureInfo.InvariantCulture)?.Replace("\"", "\"\"") + "\"")) + "\r\n";

        static Dictionary<string, double> Scoring(Question q) =>
            (q.Data["answerScoring"] as JsonArray ?? new JsonArray()).Where(n => Str(n, "answerKey") != null)
                .GroupBy(n => Str(n, "answerKey")).ToDictionary(g => g.Key, g => Num(g.First(), "answerScore"));

        static bool Correct(Question q, Answer ans)
        {
            if (ans.Points != null)
                return GradedTargets(q).Any(g => g["answerLocations"].AsArray().Any(l => Bool(l, "answerCorrect")
                    && ans.Points.Any(p => Num(p, "x") == Num(l, "x") && Num(p, "y") == Num(l, "y"))));
            return Bool(q.Data, "correctAnswerOther") || CorrectKey(q, ans.Raw);
        }

        // whether the question's correct answers hold this answer key
        static bool CorrectKey(Question q, string key) =>
            (q.Data["correctAnswerData"] as JsonArray ?? new JsonArray()).Select(Text).Any(c => string.Equals(c, key, StringComparison.OrdinalIgnoreCase));

        public static double Points(Session s, Question q, Answer ans)
        {
            var scoring = Scoring(q);
            if (ans.Raw != null && scoring.TryGetValue(ans.Raw, out var own)) return own;
            double responding = s.Type == QUIZ ? 0 : Num(s.Score, "pointsResponding");
            double right = s.Type == QUIZ ? s.PointsPerQuestion : Num(s.Score, "pointsCorrectResponse", 1);
            if (!Graded(q)) return scoring.TryGetValue("Ungraded", out var u) ? u : responding;
            bool ok = Correct(q, ans);
            return scoring.TryGetValue(ok ? "Correct" : "Incorrect", out var v) ? v : ok ? responding + right : responding;
        }

        static string Person(Guid id) => Accounts.TryGetValue(id, out var u) ? u.FullName : id.ToString();

        static byte[] DetailCsv(IEnumerable<Session> sessions)
        {
            var sb = new StringBuilder(Csv("Session", "Question", "Participant", "Email", "Answer", "Points"));
            foreach (var s in sessions)
                foreach (var q in s.Questions)
                    foreach (var (id, ans) in q.Answers)
                        sb.Append(Csv(s.Name, Num(q.Data, "questionNumber"), Person(id), Accounts.GetValueOrDefault(id)?.Email,
                            ans.Raw ?? string.Join(" ", ans.Points?.Select(p => "(" + Num(p, "x") + ";" + Num(p, "y") + ")") ?? Array.Empty<string>()),
                            Points(s, q, ans)));
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        static byte[] TotalsCsv(List<Session> sessions)
        {
            var people = sessions.SelectMany(s => s.Participants.Keys).Distinct().ToList();
            var sb = new StringBuilder(Csv(new object[] { "Last Name", "First Name", "Email" }.Concat(sessions.Select(s => s.Name)).Append("Total").ToArray()));
            foreach (var id in people)
            {
                var points = sessions.Select(s => s.Questions.Sum(q => q.Answers.TryGetValue(id, out var a) ? Points(s, q, a) : 0)).ToList();
                var u = Accounts.GetValueOrDefault(id);
                sb.Append(Csv(new object[] { u?.LastName, u?.FirstName, u?.Email }.Concat(points.Cast<object>()).Append(points.Sum()).ToArray()));
            }
            return Encoding.UTF8.GetBytes(sb.ToString());
        }

        public static Reply Gradebook(Account a, Guid sid)
        {
            var s = OwnSession(a, sid);
            return s == null ? NotFound("Session") : new Reply(200, DetailCsv(new[] { s }), "text/csv");
        }

        public static Reply Export(Account a, JsonNode b, string baseUrl)
        {
            var sessions = (b?["sessions"] as JsonArray ?? new JsonArray()).Select(n => OwnSession(a, Guid.Parse(Text(n)))).Where(s => s != null).ToList();
            if (OwnCourse(a, Id(b, "course")) == null || sessions.Count == 0) return NotFound("Course or session");
            var id = Guid.NewGuid();
            Files[id] = new Blob { Bytes = Str(b, "format") == "lms" ? TotalsCsv(sessions) : DetailCsv(sessions), Type = "text/csv", Name = a.Id.ToString() };
            return Ok(new JsonObject { ["fileUrl"] = baseUrl + "/trogon/v1/gradebook/export/file/" + id });
        }

        public static Reply ExportFile(Account a, Guid id) =>
            Files.TryGetValue(id, out var f) && f.Name == a.Id.ToString() ? new Reply(200, f.Bytes, f.Type) : NotFound("File");

        public static Reply Attachment(Guid id) => Files.TryGetValue(id, out var f) && f.Name == null ? new Reply(200, f.Bytes, f.Type) : NotFound("Attachment");

        // ---------- update check ----------
        public static Reply UpdateInfo(string baseUrl)
        {
            var r = Config.GetSection("Release");
            var version = r["Version"];
            var parts = version.Split('.');
            long compare = parts.Length == 3 ? long.Parse(parts[0]) * 1000000000000 + long.Parse(parts[1]) * 1000000 + long.Parse(parts[2]) : 0;
            bool hasFile = File.Exists(r["File"]);
            return Ok(new JsonObject
            {
                ["platform"] = "win", ["version"] = version, ["versionCompare"] = compare, ["optional"] = r.GetValue("Optional", true),
                ["notesURL"] = baseUrl + "/trogon/v1/update/notes",
                ["downloadURL"] = hasFile ? baseUrl + "/trogon/v1/update/download" : "",
                ["reefWinLauncherURL"] = hasFile ? baseUrl + "/trogon/v1/update/download" : null,
                ["reefWinLauncherHash"] = hasFile ? Md5Hex(File.ReadAllBytes(r["File"])) : null
            });
        }

        public static Reply ReleaseFile()
        {
            var file = Config["Release:File"];
            return File.Exists(file) ? new Reply(200, File.ReadAllBytes(file), "application/octet-stream") : NotFound("Release file");
        }

        public static Reply ReleaseNotes() =>
            new(200, Encoding.UTF8.GetBytes("<html><body><h3>" + Config["Release:Version"] + "</h3><p>" + System.Net.WebUtility.HtmlEncode(Config["Release:Notes"]) + "</p></body></html>"), "text/html");

        public static Reply ToolPage(Guid courseId) =>
            Courses.TryGetValue(courseId, out var c)
                ? new(200, Encoding.UTF8.GetBytes("<html><body><h3>" + System.Net.WebUtility.HtmlEncode(Str(c.Data, "name")) + "</h3><p>Base-station tool of the local test server: nothing to configure.</p></body></html>"), "text/html")
                : NotFound("Course");

        // ---------- LTI launch token ----------
        public static Reply LtiToken(Guid token) =>
            LaunchTokens.ContainsKey(token) ? Ok(new JsonObject { [LTI_TOKEN_KEY] = token }) : Fail(401, "Launch token is not valid");

        public static Reply LtiLogin(JsonNode b)
        {
            var token = Id(b, LTI_TOKEN_KEY);
            if (!LaunchTokens.Remove(token, out var userId) || !Accounts.TryGetValue(userId, out var a)) return Fail(401, "Launch token is not valid");
            return Ok(new JsonObject { ["userid"] = a.Id, ["seckey"] = a.SecKey });
        }

        // ---------- institution search, event log, clicker messages ----------
        public static Reply SearchInstitutions(string input, int limit)
        {
            var found = InstitutionList().Where(n => Str(n, "name").Contains(input ?? "", StringComparison.OrdinalIgnoreCase))
                .Take(limit > 0 ? limit : int.MaxValue).Select(n => n.DeepClone()).ToArray();
            return Ok(new JsonObject { ["institutions"] = new JsonArray(found) });
        }

        public static Reply LogEvents(JsonNode b)
        {
            if (b != null) EventLogs.Add(b);
            Console.WriteLine("Event log upload: " + (b as JsonArray)?.Count + " events");
            return Ok();
        }

        public static Reply ClickerMessage(Account a, JsonNode b)
        {
            Console.WriteLine("Clicker message from " + a.Email + ": " + b?.ToJsonString());
            return Ok();
        }
    }
}
