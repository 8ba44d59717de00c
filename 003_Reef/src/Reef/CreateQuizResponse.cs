/*
 * JSON response body that maps its id field onto Identifier.
 */
using Newtonsoft.Json;
using System;

namespace Reef {

    [Serializable]
    public class CreateQuizResponse
    {
        [JsonProperty("id")]
        public Guid Identifier { get; set; }
    }

}
