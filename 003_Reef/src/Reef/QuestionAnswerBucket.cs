using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Number of answers given for one answer label of a question.
    /// </summary>
    [Serializable]
    public class QuestionAnswerBucket
    {
        [JsonProperty("bucketLabel")]
        public string BucketLabel { get; set; }

        [JsonProperty("countValue")]
        public int CountValue { get; set; }
    }
}
