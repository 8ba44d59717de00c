/*
 * Version record whose dotted version string is turned into a single number for ordering; with no
 * JsonProperty attributes, the property names serve as the serialized names.
 */
using System;

namespace Reef
{
    [Serializable]
    public class ReefVersionInfo
    {
        public String platform { get; set; }
        public String version { get; set; }
        public Int64 versionCompare { get; set; }
        public Boolean optional { get; set; }
        public String notesURL { get; set; }
        public String downloadURL { get; set; }
        public String reefWinLauncherURL { get; set; }
        public String reefWinLauncherHash { get; set; }

        public ReefVersionInfo(String version)
        {
            this.platform = "win";
            this.version = version;
            // Computed only here, so setting version later does not update versionCompare.
            this.versionCompare = computeVersionCompare(version);
            this.optional = true;
            this.notesURL = "";
            this.downloadURL = "";
            this.reefWinLauncherURL = "";
            this.reefWinLauncherHash = "";
        }

        /// <summary>
        /// Three dot-separated parts become major times 10^12, plus minor times 10^6, plus patch.
        /// For example, 2.3.15 gives 2000003000015. Any other part count gives 0, a non-numeric
        /// part throws from Convert.ToUInt32, and a null string throws. Ordering holds only while
        /// minor and patch stay below one million.
        /// </summary>
        public static Int64 computeVersionCompare(String versionStr)
        {
            Int64 number = 0;
            var d = versionStr.Split('.');
            if (d.Length == 3)
            {
                // The uint parts are widened to long when multiplied by the long literal and the
                // int literal, so a large major part does not wrap at 32 bits.
                number = (Convert.ToUInt32(d[0]) * 1000000000000) + (Convert.ToUInt32(d[1]) * 1000000) + Convert.ToUInt32(d[2]);
            }
            return number;
        }

        public override string ToString()
        {
            return this.version;
        }
    }
}
