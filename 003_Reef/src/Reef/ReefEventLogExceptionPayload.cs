/*
 * Turns an exception into an event-log payload of its full type name, message and stack trace,
 * which PayloadType labels "Exception".
 */
using Newtonsoft.Json;
using System;

namespace Reef
{
    public class ReefEventLogExceptionPayload : IReefEventLogPayload
    {
        [JsonProperty("exception")]
        public String ExceptionType
        {
            get;
            set;
        }

        [JsonProperty("message")]
        public String Message
        {
            get;
            set;
        }

        [JsonProperty("stackTrace")]
        public String StackTrace
        {
            get;
            set;
        }

        public ReefEventLogExceptionPayload(Exception exception)
        {
            this.ExceptionType = exception.GetType().FullName;
            this.Message = exception.Message;
            // This is null when the exception was never thrown, so the stackTrace field can be
            // null.
            this.StackTrace = exception.StackTrace;
        }

        public String PayloadType()
        {
            return "Exception";
        }
    }

}
