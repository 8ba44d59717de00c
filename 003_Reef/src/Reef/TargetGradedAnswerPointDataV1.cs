/*
 * One answer point at X, Y, carrying its index and the correctness flag sent by the server.
 */
using Newtonsoft.Json;
using System;

namespace Reef
{
    [Serializable]
    public class TargetGradedAnswerPointDataV1
    {
        [JsonProperty("x")]
        public double X { get; set; }
        [JsonProperty("y")]
        public double Y { get; set; }
        [JsonProperty("answerCorrect")]
        public bool AnswerCorrect { get; set; }
        [JsonProperty("index")]
        public int Index { get; set; }
    }
}
