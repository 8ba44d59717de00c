/*
 * Carries answer updates for one question: users with their answer counts, answer buckets keyed by
 * string, and graded-answer targets, all bound to JSON names. MergeList folds a list of these
 * bodies into one body per question id. When a question id repeats, the later body's collections
 * replace the earlier ones rather than adding to them. The constructor and MergeList leave every
 * collection non-null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace Reef
{

    [Serializable]
    public class AnswerUpdateUser
    {

        [JsonProperty("userId")]
        public Guid UserId { get; set; }


        [JsonProperty("userAnswerCount")]
        public int UserAnswerCount { get; set; }


        [JsonProperty("isClicker")]
        public bool IsClicker { get; set; }

    }


    [Serializable]
    public class AnswerUpdateBody
    {
        /// <summary>
        /// This is a public field, not a property, but JsonProperty still binds it to userAnswers.
        /// </summary>
        [JsonProperty("userAnswers")]
        public List <AnswerUpdateUser> userAnswers;

		[JsonProperty("questionId")]
        public Guid QuestionId { get; set; }

        /// <summary>
        /// The NEW student answer data for this question.
        /// </summary>
        [JsonProperty("questionAnswerBuckets")]
        public Dictionary<string, QuestionAnswerBucket> QuestionAnswerBucket { get; set; }


        [JsonProperty("targetGradedAnswers")]
        public List<TargetGradedAnswerDataV1> TargetGradedAnswers { get; set; }


        public AnswerUpdateBody()
        {
            this.QuestionAnswerBucket = new Dictionary<string, QuestionAnswerBucket>();
			this.userAnswers = new List<AnswerUpdateUser> ();
			this.TargetGradedAnswers = new List<TargetGradedAnswerDataV1>();
        }


		/// <summary>
		/// Returns an empty dictionary for a null or empty list. Each output body holds fresh list
		/// and dictionary copies, so editing them leaves the input collections alone, though the
		/// elements are shared. Example: bodies A and B both for question q1, with two users and
		/// one user, give one q1 entry holding only B's single user, because the last body for an
		/// id wins.
		/// </summary>
		public static Dictionary<Guid, AnswerUpdateBody> MergeList(List<AnswerUpdateBody> answerUpdateList)
		{
			var result = new Dictionary<Guid, AnswerUpdateBody> ();

			if (answerUpdateList != null && answerUpdateList.Count > 0)
			{
				AnswerUpdateBody questionUpdateResult;
				foreach (var answerUpdate in answerUpdateList)
				{
					questionUpdateResult = null;
					// The first time an id appears, a new body is made for it. A repeat reuses
					// that body, but the assignments below overwrite all of its collections.
					if (result.ContainsKey(answerUpdate.QuestionId))
					{
						questionUpdateResult = result[answerUpdate.QuestionId];
					}
					else
					{
						questionUpdateResult = new AnswerUpdateBody();
					}

					questionUpdateResult.QuestionId = answerUpdate.QuestionId;
					// Null input collections become empty ones here, so readers of the result need
					// no null checks.
					questionUpdateResult.userAnswers = new List<AnswerUpdateUser>(answerUpdate.userAnswers ?? new List<AnswerUpdateUser>());
					questionUpdateResult.QuestionAnswerBucket =  new Dictionary<string, QuestionAnswerBucket>(answerUpdate.QuestionAnswerBucket ?? new Dictionary<string, QuestionAnswerBucket>());
					questionUpdateResult.TargetGradedAnswers = new List<TargetGradedAnswerDataV1>(answerUpdate.TargetGradedAnswers ?? new List<TargetGradedAnswerDataV1>());

					result[answerUpdate.QuestionId] = questionUpdateResult;
				}
			}

			return result;
		}
    }
}
