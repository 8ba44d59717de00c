/*
 * Issues the instructor-side REST calls that need a signed-in account: settings, sessions,
 * quizzes, questions, scoring, roster, profile, courses, exports and attendance. Each method
 * builds an HttpWebRequest from ServerPath.GET_HTTP_BASE, with or without an API version segment,
 * plus a route. It sets the HTTP verb and passes the request and an optional body to the injected
 * IRestRequestService, which reports the outcome through the caller's callback rather than a
 * return value. Most calls are a single round trip. Archiving and unarchiving chain into
 * LoadCourse, and Export chains a second download, so their final result arrives only after the
 * second request. The class keeps no state besides the injected service.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReefClientAPI.FacilitatorApi.Interfaces;
using ReefClientAPI.Services.Interfaces;
using ReefClientAPI.Services.Implementations;
using Reef;
using System.Threading;


namespace ReefClientAPI.FacilitatorApi.Implementations
{
    public class FacilitatorCredentialedRestApi : IFacilitatorCredentialedRestApi
    {
        /// <summary>
        /// Every use multiplies this by 1000 because HttpWebRequest.Timeout is in milliseconds, so
        /// 600 becomes 600000 ms, which is ten minutes.
        /// </summary>
        public const int DEFAULT_EXPORT_TIMEOUT_SEC = 600;

        /// <summary>
        /// Every request in this class goes through this service. It is set once in the constructor
        /// and never replaced.
        /// </summary>
        private IRestRequestService RestRequestService { get; set; }


        public FacilitatorCredentialedRestApi(IRestRequestService restRequestService)
        {
            this.RestRequestService = restRequestService;
        }


        public void LoadSettings(NetworkRequestCallback<AllUserSettings> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v1") + "/settings/user/allUserSettings");
            request.Method = "GET";
            RestRequestService.HttpRequest<AllUserSettings>(request, null, callback);
        }

        /// <summary>
        /// Posts to the same route LoadSettings reads, wrapping the single UserSettings in an
        /// AllUserSettings so the body has the same type the read returns.
        /// </summary>
        public void UpdateSettings(UserSettings settings, NetworkRequestCallback<object> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v1") + "/settings/user/allUserSettings");
            
            request.Method = "POST";

            AllUserSettings allSettings = new AllUserSettings();
            allSettings.Settings = settings;

            RestRequestService.HttpRequest<object>(request, allSettings, callback);
        }

        public void EndSession(Guid sessionId, NetworkRequestCallback<object> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v1") + "/session/end/" + sessionId);
            request.Method = "PUT";
            RestRequestService.HttpRequest<object>(request, null, callback);
        }

        public void DeleteSession(Guid sessionID, NetworkRequestCallback<object> callback)
        {
            // Unlike EndSession, this route uses the base path without a version argument.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create( ServerPath.GET_HTTP_BASE() + "/session/delete/" + sessionID);
            request.Method = "DELETE";
            RestRequestService.HttpRequest<object>(request, null, callback);
        }

        public void LoadSessionHistory(Guid courseId, NetworkRequestCallback<PastSessionList> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v3") + "/course/session/history?id=" + courseId);
            request.Method = "GET";
            RestRequestService.HttpRequest<PastSessionList>(request, null, callback);
        }

        public void UpdateSessionResultsViewable(Guid sessionId, Boolean sessionResultsViewable, NetworkRequestCallback<object> callback)
        {
            // A Boolean concatenated into the URL renders as True or False, for example
            // ?viewable=True. No body is sent, so the whole change travels in the query string.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/session/setCombinedResultsVisibility/" + sessionId + "?viewable=" + sessionResultsViewable);
            request.Method = "POST";
            
            RestRequestService.HttpRequest<object>(request, null, callback);
        }

        public void UpdateQuestionScreenshotsViewable(Guid sessionId, Boolean sessionQuestionScreenshotsViewable, NetworkRequestCallback<object> callback)
        {
            // Same query-string pattern as UpdateSessionResultsViewable, but on the screenshot
            // route.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/session/setQuestionScreenshotVisibility/" + sessionId + "?viewable=" + sessionQuestionScreenshotsViewable);
            request.Method = "POST";

            RestRequestService.HttpRequest<object>(request, null, callback);
        }

        public void GetSessionScoreSettings(Guid sessionId, NetworkRequestCallback<ScoreSettingsDataV1> callback)
        {
            // The v1 route is used for reading here, while UpdateSessionScoreSettings writes
            // through v2.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v1") + "/scoring/settings/session?id=" + sessionId);
            request.Method = "GET";

            RestRequestService.HttpRequest<ScoreSettingsDataV1>(request, null, callback);
        }

        public void UpdateSessionScoreSettings(Guid sessionId, ScoreSettingsDataV1 settings, Boolean updateExistingScores, NetworkRequestCallback<object> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v2") + "/scoring/settings/session?id=" + sessionId);
            request.Method = "POST";

            // The settings are wrapped in a request object that adds the UpdateExistingScores
            // flag. The generic type of HttpRequest is inferred from the callback as object.
            ScoreSettingsRequestDataV1 requestData = new ScoreSettingsRequestDataV1(settings);
            requestData.UpdateExistingScores = updateExistingScores;

            RestRequestService.HttpRequest(request, requestData, callback);
        }

        public void AddQuestions(QuestionV5 referenceQuestion, Guid SessionId, NetworkRequestCallback<FullSessionState> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v1") + "/session/quiz/question/add/" + SessionId);
            request.Method = "POST";

            ReefQuizAddQuestionRequest addQuestionRequest = new ReefQuizAddQuestionRequest();

            // The reference question is named by its Identifier, and exactly one question is
            // requested per call. The callback receives the whole FullSessionState rather than
            // just the new question.
            addQuestionRequest.InsertReferenceQuestionId = referenceQuestion.Identifier;
            addQuestionRequest.NumberQuestionsToAdd = 1;

            RestRequestService.HttpRequest<FullSessionState>(request, addQuestionRequest, callback);
        }

        public void DeleteQuizQuestion(QuestionV5 deletedQuestion, Guid SessionId, NetworkRequestCallback<FullSessionState> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v1") + "/session/quiz/question/delete/" + SessionId);
            request.Method = "POST";

            ReefQuizDeleteQuestionRequest quizDeleteRequest = new ReefQuizDeleteQuestionRequest();

            // Only one id is placed in the delete list, even though the request carries a list.
            quizDeleteRequest.DeletedQuestionIds.Add(deletedQuestion.Identifier);

            RestRequestService.HttpRequest<FullSessionState>(request, quizDeleteRequest, callback);
        }

        public void QuizCountForCourse(Guid courseId, NetworkRequestCallback<QuizCountResponse> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v1") + "/course/quiz/count/" + courseId);
            request.Method = "GET";

            RestRequestService.HttpRequest<QuizCountResponse>(request, null, callback);
        }

        public void LoadFullSessionState(Guid sessionId, NetworkRequestCallback<FullSessionState> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v2") + "/session/info/" + sessionId.ToString());
            request.Method = "GET";
            RestRequestService.HttpRequest<FullSessionState>(request, null, callback);
        }

        public void CreateQuiz(ReefQuiz quiz, NetworkRequestCallback<CreateQuizResponse> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v1") + "/session/quiz/create");
            request.Method = "PUT";

            ReefQuizCreateRequest quizCreateRequest = new ReefQuizCreateRequest();

            // The caller's quiz object is modified before sending. A non-null name is trimmed in
            // place, so "  Quiz 1 " becomes "Quiz 1", and a null name is sent as null.
            if (quiz.Name != null)
            {
                quiz.Name = quiz.Name.Trim();
            }
            // Ungraded-question scoring is forced on, whatever the caller set.
            quiz.ScoringUngradedQuestionsEnabled = true;

            quizCreateRequest.Quiz = quiz;
            // we always ask the web app to create our questions upon quiz creation.
            quizCreateRequest.CreateQuestions = true;

            RestRequestService.HttpRequest<CreateQuizResponse>(request, quizCreateRequest, callback);
        }

        public void EditQuizSettings(ReefQuiz quiz, Guid SessionId, NetworkRequestCallback<FullSessionState> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v1") + "/session/quiz/update/" + SessionId);
            request.Method = "POST";

            // Only the name, default question type, question count and points per question are
            // copied, so other quiz fields are not sent. Unlike CreateQuiz, the caller's quiz is
            // left unmodified, and a null name leaves SessionName unset.
            ReefQuizUpdateRequest quizUpdateRequest = new ReefQuizUpdateRequest();

            if (quiz.Name != null)
            {
                quizUpdateRequest.SessionName = quiz.Name.Trim();
            }
            quizUpdateRequest.DefaultQuestionType = quiz.DefaultQuestionType;
            quizUpdateRequest.NumberOfQuestions = quiz.NumberOfQuestions;
            quizUpdateRequest.PointsPerQuestion = quiz.PointsPerQuestions;

            RestRequestService.HttpRequest<FullSessionState>(request, quizUpdateRequest, callback);
        }

        public void LoadQuestionHistory(Guid sessionId, NetworkRequestCallback<QuestionListResponseDataV5> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v4") + "/question?sessionId=" + sessionId.ToString());
            request.Method = "GET";

            RestRequestService.HttpRequest<QuestionListResponseDataV5>(request, null, callback);
        }

        public void DeleteQuestion(Guid questionID, NetworkRequestCallback<object> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/question/delete/" + questionID);
            request.Method = "DELETE";
            RestRequestService.HttpRequest<object>(request, null, callback);
        }

        public void GetRoster(Guid courseID, NetworkRequestCallback<CourseRosterV4> callback)
        {
            // A Guid's string form holds only hex digits and hyphens, so escaping it returns the
            // same text.
            string courseIDAsString = Uri.EscapeDataString(courseID.ToString());
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v4") + "/roster/course/" + courseIDAsString);
            request.Method = "GET";
            RestRequestService.HttpRequest<CourseRosterV4>(request, null, callback);
        }

        public void BlockStudents(Guid courseId, List<Guid> idList, NetworkRequestCallback<object> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/course/participant/block/" + courseId);
            request.ContentType = "application/json; charset=UTF-8";
            request.Method = "POST";

            // The id list is wrapped in an IdList to form the body. The JSON content type is set
            // explicitly here, as it is in UnblockStudents.
            IdList id_list_obj = new IdList(idList);
            
            RestRequestService.HttpRequest<object>(request, id_list_obj, callback);
        }

        public void UnblockStudents(Guid courseId, List<Guid> idList, NetworkRequestCallback<object> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/course/participant/unblock/" + courseId);
            request.ContentType = "application/json; charset=UTF-8";
            request.Method = "POST";

            IdList id_list_obj = new IdList(idList);
            
            RestRequestService.HttpRequest<object>(request, id_list_obj, callback);
        }

        public void ProfileUpdate(string firstName, string lastName, string email, string instructorRemote, Guid institutionId, NetworkRequestCallback<ProfileErrorResponse> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v2") + "/profile");
            request.Method = "PUT";

            // Fields go into a hand-built JObject, and the Guid institutionId is serialized as a
            // JSON string.
            JObject jsonData = new JObject();
            jsonData["firstName"] = firstName;
            jsonData["lastName"] = lastName;
            jsonData["email"] = email;
            jsonData["instructorRemote"] = instructorRemote;
            jsonData["institutionId"] = institutionId;

            RestRequestService.HttpRequest<ProfileErrorResponse>(request, jsonData, callback);
        }

        public void LoadProfile(NetworkRequestCallback<ProfileV3> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v3") + "/profile");
            request.Method = "GET";
            RestRequestService.HttpRequest<ProfileV3>(request, null, callback);
        }

        public void PasswordUpdate(string oldPassword, string newPassword, string confirmPassword, NetworkRequestCallback<object> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/password");
            request.Method = "PUT";

            // The old, new and confirmation values are sent as given, and nothing here compares
            // new with confirm.
            JObject jsonData = new JObject();
            jsonData["old"] = oldPassword;
            jsonData["new"] = newPassword;
            jsonData["confirm"] = confirmPassword;

            RestRequestService.HttpRequest<object>(request, jsonData, callback);
        }

        public void RequestMNVGatewayCourseToolLink(Guid courseId, Guid userId, NetworkRequestCallback<MNVGatewayToolLaunchLink> callback)
        {
            // Both ids are placed in the query string, with the instructor id first even though
            // the course id is the first parameter.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v1") + "/mnvgatewaytoolurl/polling?instructorId=" + userId + "&courseId=" + courseId);
            request.Method = "GET";
            RestRequestService.HttpRequest<MNVGatewayToolLaunchLink>(request, null, callback);
        }

        public void DeleteCourse(Guid courseId, NetworkRequestCallback<object> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/account/course/delete/" + courseId);
            request.Method = "DELETE";
            RestRequestService.HttpRequest<object>(request, null, callback);
        }

        public void LoadCreatedCourses(NetworkRequestCallback<CourseListV7> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v7") + "/account/course/");
            request.Method = "GET";
            RestRequestService.HttpRequest<CourseListV7>(request, null, callback);
        }

        public void LoadCourse(Guid courseId, NetworkRequestCallback<CourseV7> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v4") + "/course/info?id=" + courseId);
            request.Method = "GET";
            RestRequestService.HttpRequest<CourseV7>(request, null, callback);
        }

        public void ArchiveCourse(Guid courseId, NetworkRequestCallback<CourseV7> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v7") + "/account/course/archive/" + courseId);
            request.Method = "PUT";
            
            // This is a two-step call whose PUT response body is ignored. On failure the callback
            // gets null with the error and payload, and no reload is made. On success the course
            // is fetched again through LoadCourse, which passes the updated CourseV7 to the same
            // callback.
            RestRequestService.HttpRequest<object>(request, null, (object obj, Exception error, IReefEventLogNetworkErrorPayload payload) =>
            {
                if (error != null)
                    callback.Invoke(null, error, payload);
                else
                    LoadCourse(courseId, callback);
            });
        }

        public void UnarchiveCourse(Guid courseId, NetworkRequestCallback<CourseV7> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v7") + "/account/course/unarchive/" + courseId);
            request.Method = "PUT";
            
            
            // Same two-step pattern as ArchiveCourse, against the unarchive route.
            RestRequestService.HttpRequest<object>(request, null, (object obj, Exception error, IReefEventLogNetworkErrorPayload payload) =>
            {
                if (error != null)
                    callback.Invoke(null, error, payload);
                else
                    LoadCourse(courseId, callback);
            });
        }

        public void CreateCourse(CourseV7 course, bool applyToSessions, NetworkRequestCallback<CourseV7> callback)
        {
            // applyToSessions renders as True or False in the query, for example
            // ?applyScreenshotVisibilityChangeToSessions=False.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE("v8") + "/account/course/create?applyScreenshotVisibilityChangeToSessions=" + applyToSessions);
            request.Method = "PUT";
            // The course is converted into a CourseRequestDataV6 body, while the response is read
            // back as CourseV7.
            CourseRequestDataV6 courseRequestData = new CourseRequestDataV6(course);
            RestRequestService.HttpRequest<CourseV7>(request, courseRequestData, callback);
        }

		public void GetInstructorWebLaunchToken(NetworkRequestCallback<UuidToken> callback)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/account/autologintoken");
			request.ContentType = "application/json; charset=UTF-8";
			request.Method = "POST";
			// A POST with no body, though the content type is still declared as JSON.
			RestRequestService.HttpRequest<UuidToken>(request, null, callback);
		}

        public void GetExportFormats( NetworkRequestCallback<List<ProgressDownload>> completionCallback )
        {
            HttpWebRequest formatsRequest = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/export/formats");
            formatsRequest.Method = "GET";
            // 60 * 1000 ms is 60 seconds. The raw-bytes progress request is used with no body and
            // no progress callback, so this method parses the JSON itself.
            formatsRequest.Timeout = 60 * 1000;
            RestRequestService.HttpProgressRequest(formatsRequest, null, null, (byte[] result, Exception error, IReefEventLogNetworkErrorPayload eventPayload)  =>
            {
                if (error != null)
                {
                    completionCallback(null, error, eventPayload);
                    return;
                }

                // This is a template for DeserializeAnonymousType, shaped so that a body such as
                // {"formats":[...]} fills the list.
                var anon = new { formats = new List<ProgressDownload>() };

                try
                {
                    String jsonResult = Encoding.UTF8.GetString(result);

                    var exports = JsonConvert.DeserializeAnonymousType(jsonResult, anon);
                    // If the body deserializes to null, as a literal null would, the callback gets
                    // a null list with no error.
                    completionCallback(exports != null ? exports.formats : null, null, eventPayload);
                }
                catch (Exception exception)
                {
                    // Decoding or parsing failures are logged as events first, then handed to the
                    // callback as the error along with the network payload.
                    ReefEventLogExceptionPayload reefEventLogExceptionPayload = new ReefEventLogExceptionPayload(exception);
                    EventLogger.Logger.LogEventPayload(reefEventLogExceptionPayload);
                    completionCallback(null, exception, eventPayload);
                }
            });
        }


        public void ExportGradebook(Guid sessionId, DateTime sessionStartDate, String format,
                                    Action<long, long> progressCallback, NetworkRequestCallback<byte[]> callback )
        {
            // Uses the local zone's offset at the session's start date, so daylight saving for
            // that date applies rather than today's.
            TimeSpan utcOffset = TimeZone.CurrentTimeZone.GetUtcOffset(sessionStartDate);
            // The custom TimeSpan format prints no sign, so "-" is added for negative offsets and
            // nothing for positive ones. For example, minus five hours becomes -5:00 and plus five
            // hours thirty becomes 5:30.
            string utcOffsetString = (utcOffset < TimeSpan.Zero ? "-" : "")
                                        + utcOffset.ToString("h\\:mm");

            // The format and the offset are appended to the query as they are.
            HttpWebRequest gradebookRequest = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/session/gradebook/"
                                                                                + sessionId.ToString() + "?format="
                                                                                + format + "&utcOffset=" + utcOffsetString);
            gradebookRequest.Method = "GET";
            gradebookRequest.Timeout = DEFAULT_EXPORT_TIMEOUT_SEC*1000;
            // A single download whose progress reports go straight to the caller.
            RestRequestService.HttpProgressRequest(gradebookRequest, null, progressCallback, callback);
        }

        public void Export(ProgressDownload export, 
                           Guid courseId, List<Guid> sessionIds, 
                           Action<long,long> progressCallback, NetworkRequestCallback<byte[]> callback )
        {
            // The body holds the chosen export's format and file extension, the course id, and the
            // session ids as a JSON array.
            JObject objBody = new JObject();
            objBody.Add("format", export.Format);
            objBody.Add("fileType", export.Extension);
            objBody.Add("course", courseId);
            objBody.Add("sessions", new JArray(sessionIds));

            // The JSON is encoded to UTF-8 bytes here because this request sends its body as a
            // byte array.
            byte[] buffer = Encoding.UTF8.GetBytes(objBody.ToString());

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/gradebook/export/sessions");
            request.Method = "POST";
            request.Timeout = DEFAULT_EXPORT_TIMEOUT_SEC * 1000;
            // The first step posts the export job without progress reporting. Its response is read
            // for a fileUrl, which the second step downloads.
            RestRequestService.HttpProgressRequest(request, buffer, null, (byte[] result, Exception error, IReefEventLogNetworkErrorPayload eventPayload) =>
            {
                if( error != null )
                {
                    callback(null, error, eventPayload);
                    return;
                }

                String downloadUrl = null;

                try
                {
                    String jsonResult = Encoding.UTF8.GetString(result);

                    JObject json = JObject.Parse(jsonResult);
                    // A missing fileUrl property yields null here rather than throwing.
                    downloadUrl = (string)json["fileUrl"];
                }
                catch (Exception exception)
                {
                    // A parse failure is logged and reported to the callback, and the return stops
                    // the download step from running.
                    ReefEventLogExceptionPayload reefEventLogExceptionPayload = new ReefEventLogExceptionPayload(exception);
                    EventLogger.Logger.LogEventPayload(reefEventLogExceptionPayload);
                    callback(null, exception, eventPayload);
                    return;
                }


                // The second request fetches the file from the returned URL with the same
                // ten-minute timeout. Only this step reports progress, and its bytes go directly
                // to the caller's callback.
                HttpWebRequest downloadRequest = (HttpWebRequest)WebRequest.Create(downloadUrl);
                downloadRequest.Method = "GET";
                downloadRequest.Timeout = DEFAULT_EXPORT_TIMEOUT_SEC * 1000;
                RestRequestService.HttpProgressRequest(downloadRequest, null, progressCallback, callback);
            });
        }

        public void GetAttendanceStatusForCourse(Guid courseId, NetworkRequestCallback<CourseAttendanceSessionStatusV1> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/course/attendance/status/" + courseId);
            // The JSON content type is set even though this GET sends no body, as in
            // GetAttendanceInfo.
            request.ContentType = "application/json; charset=UTF-8";
            request.Method = "GET";
            RestRequestService.HttpRequest<CourseAttendanceSessionStatusV1>(request, null, callback);
        }

        public void GetAttendanceInfo(Guid attendanceId, NetworkRequestCallback<CourseAttendanceInfoResponseDataV1> callback)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ServerPath.GET_HTTP_BASE() + "/course/attendance/info/" + attendanceId);
            request.ContentType = "application/json; charset=UTF-8";
            request.Method = "GET";
            RestRequestService.HttpRequest<CourseAttendanceInfoResponseDataV1>(request, null, callback);
        }
    }
}
