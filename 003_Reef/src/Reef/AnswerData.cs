using System;
using System.Collections.Generic;

namespace Reef
{
    /// <summary>
    /// A participant's answer to a question; field names are the wire names.
    /// </summary>
    [Serializable]
    public class AnswerData
    {
        public string rawAnswer;
        public int questionType;
        public List<REEF_Point> targetAnswerLocations;
    }
}
