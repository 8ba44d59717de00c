/*
 * Wraps a single Guid serialized under the JSON key "token".
 */
using System;
using Newtonsoft.Json;

namespace Reef
{
	[Serializable]
	public class UuidToken
	{
		public UuidToken ()
		{
		}

        [JsonProperty("token")]
        public Guid Token { get; set; }
	}
}
