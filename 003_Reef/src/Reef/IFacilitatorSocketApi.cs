/*
 * Lists the session, quiz, question and attendance operations a facilitator can issue. Every call
 * returns void and hands its outcome to a NetworkRequestCallback typed by the expected result,
 * such as a QuestionV5 after PutQuestion or raw bytes after DownloadImage. SendClickerMessage is
 * the only operation without a callback. Sessions and questions are addressed by Guid.
 * UpdateQuestion takes the correct answers, per-answer scores keyed by string, and a nullable flag
 * for the other answer.
 */
using ReefClientAPI.Services.Implementations;
using System;
using System.Collections.Generic;

namespace Reef
{
    public interface IFacilitatorSocketApi
    {
        void CloseSession(Guid sessionId, NetworkRequestCallback<string> callback);
        void DownloadImage(string url, NetworkRequestCallback<byte[]> callback);
        void EndQuestion(Guid questionId, NetworkRequestCallback<string> callback);
        void EndQuiz(Guid sessionId, NetworkRequestCallback<string> callback);
        void GetQuestionHistory(Guid sessionId, NetworkRequestCallback<QuestionListResponseDataV5> callback);
        void GradeTargetQuestion(Guid questionId, TargetGradedRequest targetGradedRequest, NetworkRequestCallback<TargetGradedResultsData> callback);
        void LoadFullSessionState(Guid sessionId, NetworkRequestCallback<FullSessionState> callback);
        void PutQuestion(Guid sessionId, QuestionV5 question, NetworkRequestCallback<QuestionV5> callback);
        void SendClickerMessage(string message);
        void SetInstructorFeedback(string feedback, QuestionV5 question, NetworkRequestCallback<QuestionV5> callback);
        void SetStudentFeedbackEnabled(Guid sessionId, bool feedbackEnabled, NetworkRequestCallback<string> callback);
        void StartQuiz(Guid sessionId, NetworkRequestCallback<string> callback);
        void UpdateQuestion(Guid QuestionId, List<string> CorrectAnswers, Dictionary<string, float> QuestionScore, bool? OtherSelected, NetworkRequestCallback<QuestionV5> callback);
        void UploadAttachment(Attachment att, QuestionV5 question, NetworkRequestCallback<byte[]> callback);
        void GetAttendanceInfo(Guid attendanceId, NetworkRequestCallback<CourseAttendanceInfoResponseDataV1> callback);
    }
    
}
