using System;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Serializable data object that represents a geographic location.
    /// </summary>
    [Serializable]
    public class GeoLocationDataV1
    {
        /// <summary>
        /// Latitude
        /// </summary>
        [JsonProperty("lat")]
        public float Lat { get; set; }

        /// <summary>
        /// Longitude
        /// </summary>
        [JsonProperty("lon")]
        public float Lon { get; set; }
    }
}
