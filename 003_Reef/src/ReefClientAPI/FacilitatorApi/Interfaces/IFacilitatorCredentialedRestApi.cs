/*
 * Declares the facilitator-side server operations for user settings, sessions, quizzes and
 * questions, course rosters, profile, courses, exports and attendance. None of the methods returns
 * a value: each one hands its result, or an Exception, to a NetworkRequestCallback of the matching
 * result type. Calls that only change state use object as the result type.
 */
using System;
using System.Collections.Generic;
using Reef;

using ReefClientAPI.Services.Implementations;

namespace ReefClientAPI.FacilitatorApi.Interfaces
{
	public interface IFacilitatorCredentialedRestApi
	{
		void LoadSettings(NetworkRequestCallback<AllUserSettings> callback);
		void UpdateSettings(UserSettings settings, NetworkRequestCallback<object> callback);
		void EndSession(Guid sessionId, NetworkRequestCallback<object> callback);
		void DeleteSession(Guid sessionID, NetworkRequestCallback<object> callback);
		void LoadSessionHistory(Guid courseId, NetworkRequestCallback<PastSessionList> callback);
		void UpdateSessionResultsViewable(Guid sessionId, bool sessionResultsViewable, NetworkRequestCallback<object> callback);
		void UpdateQuestionScreenshotsViewable(Guid sessionId, bool sessionQuestionScreenshotsViewable, NetworkRequestCallback<object> callback);
		void GetSessionScoreSettings(Guid sessionId, NetworkRequestCallback<ScoreSettingsDataV1> callback);
		/// <summary>
		/// This takes the same ScoreSettingsDataV1 type that GetSessionScoreSettings delivers, so a
		/// caller can read one object, change it and send it back.
		/// </summary>
		void UpdateSessionScoreSettings(Guid sessionId, ScoreSettingsDataV1 settings, Boolean updateExistingScores, NetworkRequestCallback<object> callback);

		/// <summary>
		/// AddQuestions, DeleteQuizQuestion and EditQuizSettings answer with FullSessionState, the
		/// same type LoadFullSessionState delivers, so one handler can take the session view from
		/// any of these calls.
		/// </summary>
		void AddQuestions(QuestionV5 referenceQuestion, Guid SessionId, NetworkRequestCallback<FullSessionState> callback);
		void DeleteQuizQuestion(QuestionV5 deletedQuestion, Guid SessionId, NetworkRequestCallback<FullSessionState> callback);
		void QuizCountForCourse(Guid courseId, NetworkRequestCallback<QuizCountResponse> callback);
		void LoadFullSessionState(Guid sessionId, NetworkRequestCallback<FullSessionState> callback);
		void CreateQuiz(ReefQuiz quiz, NetworkRequestCallback<CreateQuizResponse> callback);
		void EditQuizSettings(ReefQuiz quiz, Guid SessionId, NetworkRequestCallback<FullSessionState> callback);
		void LoadQuestionHistory(Guid sessionId, NetworkRequestCallback<QuestionListResponseDataV5> callback);
		void DeleteQuestion(Guid questionID, NetworkRequestCallback<object> callback);
		void GetRoster(Guid courseID, NetworkRequestCallback<CourseRosterV4> callback);
		void BlockStudents(Guid courseId, List<Guid> idList, NetworkRequestCallback<object> callback);
		void UnblockStudents(Guid courseId, List<Guid> idList, NetworkRequestCallback<object> callback);
		/// <summary>
		/// Unlike PasswordUpdate, which uses object, this callback carries a ProfileErrorResponse,
		/// so the outcome comes back as that type.
		/// </summary>
		void ProfileUpdate(String firstName, String lastName, String email, String instructorRemote, Guid institutionId, NetworkRequestCallback<ProfileErrorResponse> callback);
		void LoadProfile(NetworkRequestCallback<ProfileV3> callback);
		void PasswordUpdate(String oldPassword, String newPassword, String confirmPassword, NetworkRequestCallback<object> callback);
		void RequestMNVGatewayCourseToolLink(Guid courseId, Guid userId, NetworkRequestCallback<MNVGatewayToolLaunchLink> callback);
		void DeleteCourse(Guid courseId, NetworkRequestCallback<object> callback);
		void LoadCreatedCourses(NetworkRequestCallback<CourseListV7> callback);
		void LoadCourse(Guid courseId, NetworkRequestCallback<CourseV7> callback);
		/// <summary>
		/// Archive, unarchive and create answer with a CourseV7, the type LoadCourse delivers.
		/// </summary>
		void ArchiveCourse(Guid courseId, NetworkRequestCallback<CourseV7> callback);
		void UnarchiveCourse(Guid courseId, NetworkRequestCallback<CourseV7> callback);
		void CreateCourse(CourseV7 course, Boolean applyToSessions, NetworkRequestCallback<CourseV7> callback);
		void GetInstructorWebLaunchToken(NetworkRequestCallback<UuidToken> callback);

		/// <summary>
		/// GetExportFormats delivers ProgressDownload entries, and Export takes a ProgressDownload
		/// as its export argument, so a format obtained here can be passed to it.
		/// </summary>
		void GetExportFormats(NetworkRequestCallback<List<ProgressDownload>> completionCallback);
		/// <summary>
		/// Besides the final Byte[] callback, both export calls take an Action of two Int64 values
		/// for progress reports during the transfer.
		/// </summary>
		void ExportGradebook(Guid sessionId, DateTime sessionStartDate, String format, Action<Int64, Int64> progressCallback, NetworkRequestCallback<Byte[]> callback);
		void Export(ProgressDownload export, Guid courseId, List<Guid> sessionIds, Action<Int64, Int64> progressCallback, NetworkRequestCallback<Byte[]> callback);
		void GetAttendanceStatusForCourse(Guid courseId, NetworkRequestCallback<CourseAttendanceSessionStatusV1> callback);
		void GetAttendanceInfo(Guid attendanceId, NetworkRequestCallback<CourseAttendanceInfoResponseDataV1> callback);
	}
}
