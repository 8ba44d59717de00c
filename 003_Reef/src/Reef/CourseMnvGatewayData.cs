using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// MNV gateway settings of a course.
    /// </summary>
    [Serializable]
    public class CourseMnvGatewayData
    {
        [JsonProperty("notifyStudentsWithInvalidGRT")]
        public bool NotifyStudentsWithInvalidGRT { get; set; }
    }
}
