/*
 * Json.NET wrapper for the questions array that GetQuestionHistory parses from the v4 listing.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Reef
{
    [Serializable]
    public class QuestionListResponseDataV5
    {
        [JsonProperty("questions")]
        public List<QuestionV5> Questions { get; set; }
    }
}
