/*
 * Event log payload for a failed HTTP call, carrying the status, URL and method along with
 * session, question, course and application context, all bound to JSON names. Both constructors
 * leave Status at -1 until a real status is set, so -1 means that no status was recorded.
 */
using Newtonsoft.Json;
using System;

namespace Reef {

    public class ReefEventLogHttpErrorPayload : IReefEventLogNetworkErrorPayload
    {
        [JsonProperty("status")]
        public  int Status
        {
            get;
            set;
        }

        [JsonProperty("sessionId")]
        public  string SessionId
        {
            get;
            set;
        }

        [JsonProperty("sessionType")]
        public  string SessionType
        {
            get;
            set;
        }

        [JsonProperty("courseId")]
        public  string CourseId
        {
            get;
            set;
        }

        [JsonProperty("questionId")]
        public  string QuestionId
        {
            get;
            set;
        }

        [JsonProperty("url")]
        public  string Url
        {
            get;
            set;
        }

        [JsonProperty("method")]
        public  String Method
        {
            get;
            set;
        }

        [JsonProperty("appContext")]
        public String ApplicationContext
        {
            get;
            set;
        }

        /// <summary>
        /// Runs the parameterless constructor first, so Status is already -1 here before Url is
        /// stored.
        /// </summary>
        public ReefEventLogHttpErrorPayload(String url)
            : this()
        {
            this.Url = url;
        }

        public ReefEventLogHttpErrorPayload()
        {
            this.Status = -1;
        }

        /// <summary>
        /// Constant label for this payload kind, returned without reading any field.
        /// </summary>
        public String PayloadType()
        {
            return "HTTP Error";
        }
    }

}
