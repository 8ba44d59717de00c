using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Reef
{
    /// <summary>
    /// An export format offered by the server, and the progress of one download in that format.
    /// </summary>
    [Serializable]
    public class ProgressDownload
    {
        [JsonProperty("format")]
        public string Format { get; set; }

        [JsonProperty("extension")]
        public string Extension { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        /// <summary>Local file the download is saved to.</summary>
        [JsonIgnore]
        public string FileName { get; set; }

        [JsonIgnore]
        public long Bytes { get; set; }

        [JsonIgnore]
        public long BytesProcessed { get; set; }

        public ProgressDownload Clone()
        {
            return (ProgressDownload)MemberwiseClone();
        }

        /// <summary>
        /// Returns the exports whose category is one of the given categories, in the order of the categories.
        /// </summary>
        public static List<ProgressDownload> FilterExportList(List<ProgressDownload> exports, string[] categories)
        {
            var result = new List<ProgressDownload>();
            if (exports == null || categories == null)
                return result;

            foreach (string category in categories)
            {
                foreach (ProgressDownload export in exports)
                {
                    if (category.Equals(export.Category, StringComparison.OrdinalIgnoreCase))
                        result.Add(export);
                }
            }
            return result;
        }
    }
}
