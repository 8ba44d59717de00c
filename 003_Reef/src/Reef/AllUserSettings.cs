using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// All settings the server keeps for the signed-in user.
    /// </summary>
    [Serializable]
    public class AllUserSettings
    {
        [JsonProperty("settings")]
        public UserSettings Settings { get; set; }
    }
}
