/*
 * Event log payload that describes a clicker gateway failure by method, error code and message.
 */
using Newtonsoft.Json;
using System;

namespace Reef
{
    public class ReefEventLogClickerGatewayErrorPayload : IReefEventLogPayload
    {

        [JsonProperty("method")]
        public String Method
        {
            get;
            set;
        }

        [JsonProperty("errorCode")]
        public int ErrorCode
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

        public ReefEventLogClickerGatewayErrorPayload(String method)
        {
            // -1 stays until a real error code is assigned.
            this.ErrorCode = -1;
            this.Method = method;
        }

        /// <summary>
        /// Fixed label for this payload kind, the same for every instance.
        /// </summary>
        public String PayloadType()
        {
            return "Clicker Gateway Error";
        }

    }

}
