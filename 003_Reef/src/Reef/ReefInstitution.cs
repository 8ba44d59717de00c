/*
 * JSON shape of an institution: its Guid identifier and display name.
 */
using System;
using Newtonsoft.Json;

namespace Reef
{
    [Serializable]
    public class ReefInstitution
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
