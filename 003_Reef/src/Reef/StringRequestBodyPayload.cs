using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Request body holding a single text value.
    /// </summary>
    [Serializable]
    public class StringRequestBodyPayload<T>
    {
        [JsonProperty("value")]
        public T Value { get; set; }

        public StringRequestBodyPayload(T value)
        {
            Value = value;
        }
    }
}
