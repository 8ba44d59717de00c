/*
 * JSON wrapper whose sessions array deserializes into a sequence of PollingSession records.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System;

namespace Reef {

    [Serializable]
    public class PollingSessionHistoryCollection
    {
        [JsonProperty("sessions")]
        public IEnumerable<PollingSession> SessionHistory { get; set; }
    }
}
