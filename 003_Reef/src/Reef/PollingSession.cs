/*
 * Session record derived from ReefSession, holding start and end dates that pass through
 * DateMillisecondsJsonConverter, plus an alias, a user name and a question count. A new session
 * gets a fresh random identifier. One built from a PastSession copies that session's identifier,
 * name and dates instead.
 */
using Newtonsoft.Json;
using System;


namespace Reef {

    public class PollingSession : ReefSession
    {
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        [JsonProperty("dateAdded")]
        public DateTime StartDate { get; set; }

        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        [JsonProperty("endDate")]
        public DateTime? EndDate { get; set; }

        [JsonProperty("alias")]
        public string Alias { get; set; }

        [JsonProperty("name")]
        public string UserName { get; set; }


        [JsonProperty("questionCount")]
        public int QuestionCount { get; set; }
        
        

        /// <summary>
        /// Each value is set explicitly, so reordering the members keeps every number.
        /// </summary>
        public enum PollingSessionType
        {
            Instant = 1,
            Course = 2,
            Quiz = 3
        }

        public PollingSession()
        {
            this.Identifier = Guid.NewGuid();
        }

        public PollingSession(PastSession pastSession)
        {
            this.Identifier = pastSession.Identifier;
            this.Name = pastSession.Name;
            this.StartDate = pastSession.StartDate;
            // Alias, UserName and QuestionCount keep their defaults of null, null and 0.
            this.EndDate = pastSession.EndDate;
        }



    }
}
