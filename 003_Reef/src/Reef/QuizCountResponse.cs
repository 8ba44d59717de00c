/*
 * JSON response body holding a single integer count.
 */
using Newtonsoft.Json;
using System;
namespace Reef {

    [Serializable]
    public class QuizCountResponse
    {
        [JsonProperty("count")]
        public int Count { get; set; }
    }

}
