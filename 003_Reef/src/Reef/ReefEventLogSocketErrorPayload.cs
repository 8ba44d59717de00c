/*
 * Describes a failed socket request for the event log: the resource path segments, method,
 * session, course and question identifiers and app context, which the caller sets after
 * construction, labelled "Socket Error" by PayloadType.
 */
using Newtonsoft.Json;
using System;

namespace Reef {

    public class ReefEventLogSocketErrorPayload : IReefEventLogNetworkErrorPayload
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

        [JsonProperty("resource")]
        public  string[] Resource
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

        public ReefEventLogSocketErrorPayload(string[] resource)
        {
            // Status starts at -1 rather than 0, and every field but Resource stays null until
            // assigned; the caller's array is kept itself, not copied, so later changes to it show
            // in the payload.
            this.Status = -1;
            this.Resource = resource;
        }

        public String PayloadType()
        {
            return "Socket Error";
        }
    }

}
