using System.Collections.Generic;
using System;
using ReefClientAPI.Participant;

using ReefClientAPI.Services.Implementations;

namespace ReefClientAPI.ParticipantApi.Interfaces
{
	public interface IParticipantCredentialedRestApi
	{
		void LoadAddedCourses(NetworkRequestCallback<StudentCourseAccessListResponseV1> callback);
		void AddCourses(List<Guid> courseIds, NetworkRequestCallback<object> callback);
		void CheckSessionStatus(Guid courseId, NetworkRequestCallback<CourseSessionStatusV3> callback);
		void LoadQuestionHistory(Guid sessionId, NetworkRequestCallback<QuestionListResponse> callback);
	}
}
