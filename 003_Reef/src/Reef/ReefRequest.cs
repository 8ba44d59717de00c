/*
 * Describes the request envelope sent over the socket as JSON, with the raw Body kept out of the
 * JSON. Also holds the wrapper for socket events and the pairing of a request with its callback.
 */
using Newtonsoft.Json;
using ReefClientAPI;
using System;

namespace Reef
{
    public delegate void Callback(ReefRequest req, Exception error);

    public class ReefRequest
    {
        [JsonIgnore]
        public byte[] Body;
        /// <summary>
        /// IgnoreAndPopulate omits a zero status when writing and leaves the default 0 when the key
        /// is missing on reading.
        /// </summary>
        [JsonProperty("status", DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public int Status { get; set; }
        [JsonProperty("method")]
        public string Method { get; set; }
        [JsonProperty("request-id")]
        public Guid RequestId { get; set; }
        /// <summary>
        /// A null Content-Type or Content-MD5 is left out of the JSON rather than written as null.
        /// </summary>
        [JsonProperty("Content-Type", NullValueHandling = NullValueHandling.Ignore)]
        public string ContentType { get; set; }
        [JsonProperty("Content-MD5", NullValueHandling = NullValueHandling.Ignore)]
        public string ContentMD5 { get; set; }
        [JsonProperty("datems")]
        [JsonConverter(typeof(DateMillisecondsJsonConverter))]
        public DateTime Date { get; set; }
        [JsonProperty("resource")]
        public string[] Resource { get; set; }

        /// <summary>
        /// Each new request gets a fresh RequestId; Json.NET overwrites it when the JSON carries a
        /// request-id.
        /// </summary>
        public ReefRequest()
        {
            RequestId = Guid.NewGuid();
        }
    }

    public class ReefWebsocketEvent
    {

        public enum EventType
        {
            OPEN,
            CLOSE,
            ERROR,
            MESSAGE
        }

        public ReefWebsocketEvent.EventType Type { get; set; }
        /// <summary>
        /// Event is untyped, so readers must cast it according to Type.
        /// </summary>
        public object Event { get; set; }

        public ReefWebsocketEvent(ReefWebsocketEvent.EventType type, object evnt)
        {
            this.Type = type;
            this.Event = evnt;
        }
    }

    /// <summary>
    /// Keeps a request together with the callback to invoke for it.
    /// </summary>
    public class QueuedRequest
    {
        public ReefRequest ReefRequest { get; set; }
        public Callback Callback { get; set; }

        public QueuedRequest(ReefRequest reefRequest, Callback callback)
        {
            this.ReefRequest = reefRequest;
            this.Callback = callback;
        }
    }
}
