using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Per-user preferences of the instructor client.
    /// </summary>
    [Serializable]
    public class UserSettings
    {
        [JsonProperty("resultsWarningMessageHidden")]
        public bool ResultsWarningMessageHidden { get; set; }
    }
}
