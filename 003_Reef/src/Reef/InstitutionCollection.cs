using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// Institutions matching an auto-complete search.
    /// </summary>
    [Serializable]
    public class InstitutionCollection
    {
        [JsonProperty("institutions")]
        public List<ReefInstitution> Institutions { get; set; }
    }
}
