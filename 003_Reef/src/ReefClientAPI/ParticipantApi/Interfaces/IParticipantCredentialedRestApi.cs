/*
 * Declares participant calls for listing and adding courses, checking a course's session status
 * and loading a session's question history. Adding courses yields only object, so its callback
 * reports success or error.
 */
using System.Collections.Generic;
using System;
using Reef;
using ReefClientAPI.Participant;

using ReefClientAPI.Services.Implementations;

namespace ReefClientAPI.ParticipantApi.Interfaces
{
	public interface IParticipantCredentialedRestApi
	{
		void LoadAddedCourses(NetworkRequestCallback<CourseListV7> callback);
		void AddCourses(List<Guid> courseIds, NetworkRequestCallback<object> callback);
		void CheckSessionStatus(Guid courseId, NetworkRequestCallback<CourseSessionStatusV3> callback);
		void LoadQuestionHistory(Guid sessionId, NetworkRequestCallback<QuestionListResponseDataV5> callback);
	}
}
