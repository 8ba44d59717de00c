/*
 * One graded target answer: whether it was graded, and its answer points with their correctness.
 * AnswerLocations starts as an empty list, so a new instance can be added to directly.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Reef
{
    [Serializable]
    public class TargetGradedAnswerDataV1
    {
        public TargetGradedAnswerDataV1() 
        {
            AnswerLocations = new List<TargetGradedAnswerPointDataV1>();
        }
        [JsonProperty("answerGraded")]
        public bool AnswerGraded { get; set; }
        [JsonProperty("answerLocations")]
        public List<TargetGradedAnswerPointDataV1> AnswerLocations { get; set; }
    }
}
