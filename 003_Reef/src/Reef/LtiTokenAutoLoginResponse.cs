using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Reef
{
    /// <summary>
    /// Answer to an LTI launch-token lookup; it is posted back unchanged to log in, so every field is kept.
    /// </summary>
    [Serializable]
    public class LtiTokenAutoLoginResponse
    {
        [JsonExtensionData]
        public IDictionary<string, JToken> Data { get; set; }
    }
}
