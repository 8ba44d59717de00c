/*
 * Sends a participant's actions to the server through the base class's SessionRequest, using an
 * HTTP method, resource path segments, an optional body and a callback. Answers go out as PUT
 * answer/{questionId}. A quiz submission is a bodyless POST to submit/{sessionId}, with the id
 * read from the session socket. The question history is a GET whose raw string result is parsed
 * into a QuestionListResponseDataV5 before the caller's callback runs.
 */
namespace ReefClientAPI.ParticipantApi
{
    using System;
    using System.Collections.Generic;

    using Newtonsoft.Json;

    using Reef;

    using ReefClientAPI.Participant;
    using ReefClientAPI.Services.Implementations;
    using ReefClientAPI.Services.Interfaces;

    public class ParticipantSocketApi : AbstractSocketApi, IParticipantSocketApi
    {
        public ParticipantSocketApi(IRestRequestService restRequestService, ParticipantSessionSocket participantSessionSocket)
        {
            this.RestRequestService = restRequestService;
            this.SessionSocket = participantSessionSocket;
        }

        public void AnswerQuestion(Guid questionId, int questionType, string answer, NetworkRequestCallback<String> callback)
        {
            var data = new AnswerData();
            // A free-text or choice answer sends the raw answer string along with its question
            // type.
            data.rawAnswer = answer;
            data.questionType = questionType;
            this.SessionRequest("PUT", null, new string[] { "answer", questionId.ToString() }, data, callback);
        }

        public void SubmitQuiz(NetworkRequestCallback<string> callback)
        {
            // The session id comes from the socket this API was built with, not from a parameter.
            // The socket must be for the session being submitted.
            this.SessionRequest("POST", null, new string[] { "submit", this.SessionSocket.SessionId.ToString() }, null, callback);
        }

        public void TargetAnswerQuestion(Guid questionId, double x, double y, NetworkRequestCallback<String> callback)
        {
            var data = new AnswerData();
            data.questionType = QuestionV5.QUESTION_TYPE_TARGET;
            // A target answer sends no raw answer, only a single point. A tap at (0.25, 0.6) is
            // sent as a one-element list.
            data.targetAnswerLocations = new List<REEF_Point>() { new REEF_Point(x, y) };

            this.SessionRequest("PUT", null, new string[] { "answer", questionId.ToString() }, data, callback);
        }

        public void LoadQuestionHistory(Guid sessionId, NetworkRequestCallback<QuestionListResponseDataV5> callback)
        {
            this.SessionRequest("GET", null, new string[] { "questionHistory", sessionId.ToString() }, null,
                (result, error, eventPayload) =>
                    {
                        // A transport error is passed straight through with a null result, and no
                        // parsing is tried.
                        if (error != null)
                        {
                            callback(null, error, eventPayload);
                            return;
                        }

                        try
                        {
                            var questionListResponse = JsonConvert.DeserializeObject<QuestionListResponseDataV5>(result);
                            callback(questionListResponse, error, eventPayload);
                        }
                        catch (JsonReaderException e)
                        {
                            var exceptionEventPayload = new ReefEventLogExceptionPayload(e);
                            EventLogger.Logger.LogEventPayload(exceptionEventPayload);
                            callback(null, e, eventPayload);
                        }
                    });
        }
    }
}
