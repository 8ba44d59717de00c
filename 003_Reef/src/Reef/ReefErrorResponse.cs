/*
 * Deserialization target for an error body of the form {"error":{"code":...,"desc":...}}. The
 * inner object becomes a ReefError, and ReefException accepts this wrapper directly.
 */
using Newtonsoft.Json;

namespace Reef
{

    //
    // Summary:
    //     Contains an error code (matching the HTTP response code series 400-500) and a
    //     textual description of the error
    public class ReefErrorResponse
    {
        //
        // Summary:
        //     The error code
        [JsonProperty(PropertyName = "error")]
        public ReefError Error { get; set; }

        public ReefErrorResponse()
        {
        }
    }

}
