/*
 * Maps the server's error object, reading the numeric status from "code" and the text from "desc".
 * When a ReefException is built from a ReefError, it takes these two values as its StatusCode and
 * Message.
 */
using Newtonsoft.Json;
using ReefClientAPI;

namespace Reef
{

    //
    // Summary:
    //     Simple local wrapper around the ReefErrorResponse stored in the client.  Contains
    //     an error code (matching the HTTP response code series 400-500) and a textual description
    //     of the error as given by the reef API.
    public class ReefError
    {
        //
        // Summary:
        //     The error code
        [JsonProperty("code")]
        public int StatusCode { get; set; }
        //
        // Summary:
        //     The error descriptive text
        [JsonProperty("desc")]
        public string Description { get; set; }

        public ReefError()
        {
        }
    }

}
