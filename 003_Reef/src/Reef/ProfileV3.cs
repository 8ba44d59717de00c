/*
 * Holds a user profile and a per-field error response, both mapped to the same lower-camel JSON
 * keys, so an error message lines up with the field it is about. ProfileV3 also checks that an
 * instructor remote string is empty, or eight hex digits whose last byte is the XOR of the first
 * three.
 */
namespace Reef
{
    using System;

    using Newtonsoft.Json;

    [Serializable]
    public class ProfileV3
    {
        [JsonProperty("userid")]
        public Guid UserId { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("instructorRemote")]
        public string InstructorRemote { get; set; }

        [JsonProperty("secKey")]
        public Guid SecKey { get; set; }

        [JsonProperty("institutionId")]
        public Guid InstitutionId { get; set; }

        [JsonProperty("institutionName")]
        public string InstitutionName { get; set; }

        public ProfileV3() { }

        /// <summary>
        /// Worked example: for "A1B2C3D0", 0xA1 ^ 0xB2 = 0x13, and 0x13 ^ 0xC3 = 0xD0. That equals
        /// the last pair, so it returns true. "A1B2C3D1" returns false.
        /// </summary>
        public static bool IsValidInstructorRemote(string instructorRemote)
        {
            //Instructor remote can be null or empty
            if (string.IsNullOrEmpty(instructorRemote))
            {
                return true;
            }
            // The hex check runs before any parsing, so Convert.ToByte never sees a pair of
            // non-hex characters and cannot throw a FormatException.
            if (!IsHexString(instructorRemote))
            {
                return false;
            }
            //It must be 8 character hex string where 7th and 8th characters are the parity bits.
            //Parity byte must be XOR of the first three bytes encoded in the hex string
            if (instructorRemote.Length != 8)
            {
                return false;
            }
            byte parityByte = Convert.ToByte(instructorRemote.Substring(0,2), 16);
            // The loop folds the second and third bytes (characters 2–3 and 4–5) into the first.
            // The fourth byte (characters 6–7) is the check byte.
            for (int bIndex = 1; bIndex < 3; bIndex++)
            {
                parityByte = (byte)(parityByte ^ Convert.ToByte(instructorRemote.Substring(bIndex * 2, 2), 16));
            }
            return parityByte == Convert.ToByte(instructorRemote.Substring(6, 2), 16);
        }

        /// <summary>
        /// Accepts upper and lower case. An empty string passes, but the caller has already handled
        /// empty input.
        /// </summary>
        private static bool IsHexString(string hexString)
        {
            foreach (char c in hexString)
            {
                if (!((c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f')))
                {
                    return false;
                }
            }
            return true;
        }
    }

    [Serializable]
    public class ProfileErrorResponse
    {
        [JsonProperty("institutionId")]
        public string InstitutionIdError { get; set; }

        [JsonProperty("firstName")]
        public string FirstNameError { get; set; }

        [JsonProperty("lastName")]
        public string LastNameError { get; set; }

        [JsonProperty("email")]
        public string EmailError { get; set; }

        [JsonProperty("instructorRemote")]
        public string InstructorRemoteError { get; set; }

        public ProfileErrorResponse() { }
    }
}
