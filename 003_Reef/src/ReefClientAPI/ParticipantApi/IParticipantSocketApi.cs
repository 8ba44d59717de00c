/*
 * Declares the participant socket calls for submitting a quiz, answering questions and loading
 * question history. Submit and answer replies arrive as String.
 */
using System;
using Reef;

using ReefClientAPI.Services.Implementations;
using ReefClientAPI.Participant;

namespace ReefClientAPI.ParticipantApi
{
	public interface IParticipantSocketApi
	{
		void SubmitQuiz(NetworkRequestCallback<String> callback);
		void AnswerQuestion(Guid questionId, Int32 questionType, String answer, NetworkRequestCallback<String> callback);
		/// <summary>
		/// Target questions are answered with an x and y pair of Doubles instead of a type code and
		/// answer string.
		/// </summary>
		void TargetAnswerQuestion(Guid questionId, Double x, Double y, NetworkRequestCallback<String> callback);
		void LoadQuestionHistory(Guid sessionId, NetworkRequestCallback<QuestionListResponseDataV5> callback);
	}
}
