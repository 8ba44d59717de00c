using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// A participant as pushed by the session socket when joining, leaving or submitting a quiz.
    /// </summary>
    [Serializable]
    public class Participant
    {
        [JsonProperty("userId")]
        public Guid Identifier { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
