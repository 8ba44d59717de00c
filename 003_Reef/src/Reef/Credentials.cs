/*
 * Serializable pair of a user id and a security key, both Guids, bound to userId and secKey in
 * JSON.
 */
using System;
using Newtonsoft.Json;

namespace Reef
{
    [Serializable]
    public class Credentials
    {
        [JsonProperty("userId")]
        public Guid UserId { get; set; }

        [JsonProperty("secKey")]
        public Guid SecKey { get; set; }

        /// <summary>
        /// Leaves both ids as Guid.Empty until they are set or deserialized.
        /// </summary>
        public Credentials()
        {
        }

        public Credentials(Guid userId, Guid secKey)
        {
            this.UserId = userId;
            this.SecKey = secKey;
        }
    }
}
