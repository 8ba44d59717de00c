/*
 * Json.NET wrapper for a list of graded target answers; the constructor starts the list empty, so
 * a new instance holds an empty list, not null.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Reef
{
    [Serializable]
    public class TargetAnswerResponse
    {
        public TargetAnswerResponse()
        {
            GradedAnswers = new List<TargetGradedAnswerDataV1>();
        }
        [JsonProperty("gradedAnswers")]
        public List<TargetGradedAnswerDataV1> GradedAnswers { get; set; }
    }
}
