using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Link an LMS uses to launch the MNV gateway tool for a course.
    /// </summary>
    [Serializable]
    public class MNVGatewayToolLaunchLink
    {
        [JsonProperty("toolLink")]
        public string ToolLink { get; set; }
    }
}
