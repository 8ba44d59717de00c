using System;

namespace Reef
{
    /// <summary>
    /// Credentials granted by an LTI auto login; field names are the wire names.
    /// </summary>
    [Serializable]
    public class LtiAutoLoginResponse
    {
        public Guid userid;
        public Guid seckey;
    }
}
