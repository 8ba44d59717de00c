/*
 * Shape of the v2 session info reply that LoadFullSessionState parses with Json.NET: the session
 * record, its questions and its participants.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    [Serializable]
    public class FullSessionState
    {
        [JsonProperty("session")]
        public SessionState SessionInfo { get; set; }

        [JsonProperty("questions")]
        public List<QuestionV5> Questions { get; set; }

        [JsonProperty("participants")]
        public List<SessionStateParticipant> Participants { get; set; }
    }
}
