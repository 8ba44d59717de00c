/*
 * Reply to GradeTargetQuestion, parsed with Json.NET: the correct locations and the graded
 * answers. Both lists start empty, so a new instance never exposes null before deserialization
 * fills them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    [Serializable]
    public class TargetGradedResultsData
    {
        public TargetGradedResultsData() 
        {
            CorrectLocations = new List<TargetGradeLocationData>();
            GradedAnswers = new List<TargetGradedAnswerDataV1>();
        }

        [JsonProperty("correctLocations")]
        public List<TargetGradeLocationData> CorrectLocations { get; set; }

        [JsonProperty("gradedAnswers")]
        public List<TargetGradedAnswerDataV1> GradedAnswers { get; set; }
    }
}
