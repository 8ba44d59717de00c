/*
 * Json.NET wrapper that maps a response's sessions array onto a list of PastSession.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    [Serializable]
    public class PastSessionList
    {
        [JsonProperty("sessions")]
        public List<PastSession> PastSessions { get; set; }
    }
}
