using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Base of polling and quizzing sessions.
    /// </summary>
    public abstract class ReefSession
    {
        /// <summary>Debug param to cause the first socket request to every resource to fail.</summary>
        public static bool debugFailSocketOnce = false;
        public static List<string> debugFailedResources = new List<string>();

        [JsonProperty("id")]
        public Guid Identifier { get; set; }

        [JsonProperty("sessionName")]
        public string Name { get; set; }
    }
}
