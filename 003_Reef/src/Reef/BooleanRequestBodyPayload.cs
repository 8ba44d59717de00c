using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Request body holding a single flag.
    /// </summary>
    [Serializable]
    public class BooleanRequestBodyPayload<T>
    {
        [JsonProperty("value")]
        public T Value { get; set; }

        public BooleanRequestBodyPayload(T value)
        {
            Value = value;
        }
    }
}
