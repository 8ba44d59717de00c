// Replacement of the real classroom-session server: the REST endpoints that the client library calls.
// Start: dotnet run --project stubs/ReefServer [--urls http://127.0.0.1:8080]
using System.Text.Json.Nodes;
using ReefServer;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
var app = builder.Build();
Store.Config = app.Configuration;
app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(4) });

static string BaseUrl(HttpContext c) => c.Request.Scheme + "://" + c.Request.Host;

static async Task<byte[]> ReadBody(HttpContext c)
{
    if (c.Items["body"] is byte[] b) return b;
    var ms = new MemoryStream();
    await c.Request.Body.CopyToAsync(ms);
    return (byte[])(c.Items["body"] = ms.ToArray());
}

// unsigned calls
IResult U(HttpContext c, Func<JsonNode, Reply> op)
{
    Reply r;
    var body = ReadBody(c).Result;
    lock (Store.Lock) r = op(Store.Parse(body));
    return new ReplyResult(r);
}

// signed calls: the filter below has checked the TRGN signature and left the account in Items
IResult S(HttpContext c, Func<Account, JsonNode, Reply> op)
{
    Reply r;
    lock (Store.Lock) r = op((Account)c.Items["acct"], Store.Parse((byte[])c.Items["body"]));
    return new ReplyResult(r);
}

var signed = app.MapGroup("").AddEndpointFilter(async (ctx, next) =>
{
    var c = ctx.HttpContext;
    var req = c.Request;
    var body = await ReadBody(c);
    Account acct;
    string error;
    lock (Store.Lock) acct = Store.Verify(req.Headers.Authorization, req.Method, req.Headers["Content-MD5"].ToString(), req.ContentType ?? "", body.Length, req.Headers.Date.ToString(), out error);
    if (acct == null) return new ReplyResult(Store.Fail(401, error));
    c.Items["acct"] = acct;
    return await next(ctx);
});

var lti = app.MapGroup("/reef/lti/v1").AddEndpointFilter(async (ctx, next) =>
    ctx.HttpContext.Request.Headers.Authorization.ToString() == "ApiKey " + app.Configuration["LtiApiKey"]
        ? await next(ctx) : new ReplyResult(Store.Fail(401, "Invalid API key")));

// accounts, update check, downloads
app.MapPost("/trogon/v2/update/check", (HttpContext c) => U(c, b => Store.UpdateInfo(BaseUrl(c))));
app.MapGet("/trogon/v1/update/download", (HttpContext c) => U(c, b => Store.ReleaseFile()));
app.MapGet("/trogon/v1/update/notes", (HttpContext c) => U(c, b => Store.ReleaseNotes()));
app.MapPut("/trogon/v1/account/login", (HttpContext c) => U(c, Store.Login));
app.MapPut("/trogon/v2/account/create/facilitator", (HttpContext c) => U(c, Store.CreateAccount));
app.MapPut("/trogon/v1/account/password/reset", (HttpContext c) => U(c, Store.ResetPassword));
app.MapGet("/trogon/v1/attachment/{id:guid}", (HttpContext c, Guid id) => U(c, b => Store.Attachment(id)));
app.MapGet("/trogon/v1/mnvgatewaytool/{courseId:guid}", (HttpContext c, Guid courseId) => U(c, b => Store.ToolPage(courseId)));
app.MapGet("/trogon/v1/institution/autocomplete", (HttpContext c, string input, int? limit) => U(c, b => Store.SearchInstitutions(input, limit ?? 0)));
app.MapPost("/{env}/events", (HttpContext c) => U(c, Store.LogEvents));
lti.MapGet("/account/autologintoken/{token:guid}", (HttpContext c, Guid token) => U(c, b => Store.LtiToken(token)));
lti.MapPost("/account/autologin", (HttpContext c) => U(c, Store.LtiLogin));

// account data
signed.MapGet("/trogon/v3/profile", (HttpContext c) => S(c, (a, b) => Store.Profile(a)));
signed.MapPut("/trogon/v2/profile", (HttpContext c) => S(c, Store.UpdateProfile));
signed.MapPut("/trogon/v1/password", (HttpContext c) => S(c, Store.UpdatePassword));
signed.MapGet("/trogon/v1/settings/user/allUserSettings", (HttpContext c) => S(c, (a, b) => Store.LoadSettings(a)));
signed.MapPost("/trogon/v1/settings/user/allUserSettings", (HttpContext c) => S(c, Store.SaveSettings));
signed.MapPost("/trogon/v1/account/autologintoken", (HttpContext c) => S(c, (a, b) => Store.LaunchToken(a)));

// courses and rosters
signed.MapGet("/trogon/v7/account/course", (HttpContext c) => S(c, (a, b) => Store.ListCourses(a)));
signed.MapGet("/trogon/v4/course/info", (HttpContext c, Guid id) => S(c, (a, b) => Store.LoadCourse(a, id)));
signed.MapPut("/trogon/v8/account/course/create", (HttpContext c, bool applyScreenshotVisibilityChangeToSessions) => S(c, (a, b) => Store.CreateCourse(a, b, applyScreenshotVisibilityChangeToSessions)));
signed.MapPut("/trogon/v7/account/course/archive/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.ArchiveCourse(a, id, true)));
signed.MapPut("/trogon/v7/account/course/unarchive/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.ArchiveCourse(a, id, false)));
signed.MapDelete("/trogon/v1/account/course/delete/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.DeleteCourse(a, id)));
signed.MapGet("/trogon/v1/mnvgatewaytoolurl/polling", (HttpContext c, Guid courseId) => S(c, (a, b) => Store.ToolLink(a, courseId, BaseUrl(c))));
signed.MapGet("/trogon/v4/roster/course/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.Roster(a, id)));
signed.MapPost("/trogon/v1/course/participant/block/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.Block(a, id, b, true)));
signed.MapPost("/trogon/v1/course/participant/unblock/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.Block(a, id, b, false)));
signed.MapGet("/trogon/v1/course/quiz/count/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.QuizCount(a, id)));
signed.MapGet("/trogon/v1/course/attendance/status/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.AttendanceStatus(a, id)));
signed.MapGet("/trogon/v1/course/attendance/info/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.AttendanceInfo(a, id)));

// sessions
signed.MapGet("/trogon/v3/course/session/history", (HttpContext c, Guid id) => S(c, (a, b) => Store.History(a, id)));
signed.MapGet("/trogon/v2/session/info/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.SessionInfo(a, id)));
signed.MapPut("/trogon/v1/session/end/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.EndSession(a, id)));
signed.MapDelete("/trogon/v1/session/delete/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.DeleteSession(a, id)));
signed.MapPost("/trogon/v1/session/setCombinedResultsVisibility/{id:guid}", (HttpContext c, Guid id, bool viewable) => S(c, (a, b) => Store.SetVisibility(a, id, viewable, false)));
signed.MapPost("/trogon/v1/session/setQuestionScreenshotVisibility/{id:guid}", (HttpContext c, Guid id, bool viewable) => S(c, (a, b) => Store.SetVisibility(a, id, viewable, true)));
signed.MapGet("/trogon/v1/scoring/settings/session", (HttpContext c, Guid id) => S(c, (a, b) => Store.ScoreSettings(a, id)));
signed.MapPost("/trogon/v2/scoring/settings/session", (HttpContext c, Guid id) => S(c, (a, b) => Store.SaveScoreSettings(a, id, b)));

// quizzes
signed.MapPut("/trogon/v1/session/quiz/create", (HttpContext c) => S(c, Store.CreateQuiz));
signed.MapPost("/trogon/v1/session/quiz/update/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.UpdateQuiz(a, id, b)));
signed.MapPost("/trogon/v1/session/quiz/question/add/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.AddQuizQuestions(a, id, b)));
signed.MapPost("/trogon/v1/session/quiz/question/delete/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.DeleteQuizQuestions(a, id, b)));
signed.MapPost("/trogon/v1/session/quiz/start/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.StartQuiz(a, id)));
signed.MapPost("/trogon/v1/session/quiz/end/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.EndSession(a, id)));
signed.MapPost("/trogon/v1/session/quiz/results/options/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.QuizResultsOptions(a, id, b)));

// questions
signed.MapGet("/trogon/v4/question", (HttpContext c, Guid sessionId) => S(c, (a, b) => Store.QuestionHistory(a, sessionId)));
signed.MapPut("/trogon/v1/question/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.PutQuestion(a, id, b, Guid.Empty)));
signed.MapPut("/trogon/v1/endQuestion/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.EndQuestion(a, id)));
signed.MapDelete("/trogon/v1/question/delete/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.DeleteQuestion(a, id)));
signed.MapPost("/trogon/v1/question/grade/update/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.GradeQuestion(a, id, b)));
signed.MapPost("/trogon/v1/question/feedback/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.Feedback(a, id, b)));
signed.MapPost("/trogon/v1/question/target/grade/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.GradeTarget(a, id, b)));
signed.MapPut("/trogon/v1/attachment/{id:guid}", (HttpContext c, Guid id, Guid questionId) =>
    S(c, (a, b) => Store.Attach(a, id, questionId, (byte[])c.Items["body"], c.Request.ContentType, BaseUrl(c))));
signed.MapPut("/trogon/v1/clicker/session/process", (HttpContext c) => S(c, Store.ClickerMessage));

// exports
signed.MapGet("/trogon/v1/export/formats", (HttpContext c) => S(c, (a, b) => Store.Formats()));
signed.MapGet("/trogon/v1/session/gradebook/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.Gradebook(a, id)));
signed.MapPost("/trogon/v1/gradebook/export/sessions", (HttpContext c) => S(c, (a, b) => Store.Export(a, b, BaseUrl(c))));
signed.MapGet("/trogon/v1/gradebook/export/file/{id:guid}", (HttpContext c, Guid id) => S(c, (a, b) => Store.ExportFile(a, id)));

Sockets.Map(app);
app.MapFallback((HttpContext c) => new ReplyResult(Store.Fail(404, "No such resource: " + c.Request.Method + " " + c.Request.Path)));
app.Run();

class ReplyResult(Reply r) : IResult
{
    public Task ExecuteAsync(HttpContext c)
    {
        c.Response.StatusCode = r.Status;
        c.Response.ContentType = r.ContentType;
        c.Response.Headers["Content-MD5"] = Store.Md5Hex(r.Body);
        c.Response.ContentLength = r.Body.Length;
        return c.Response.Body.WriteAsync(r.Body, 0, r.Body.Length);
    }
}
