using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// MNV gateway settings sent when a course is created or updated.
    /// </summary>
    [Serializable]
    public class MnvGatewayInfoRequest
    {
        [JsonProperty("notifyStudentsWithInvalidGRT")]
        public bool NotifyStudentsWithInvalidGRT { get; set; }
    }
}
