/*
 * Request body listing the ids of questions to delete.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Reef
{

    [Serializable]
    public class ReefQuizDeleteQuestionRequest
    {

        [JsonProperty("deletedQuestionIds")]
        public List<Guid> DeletedQuestionIds { get; set; }

        public ReefQuizDeleteQuestionRequest()
        {
            // Starts empty so that ids can be added at once.
            this.DeletedQuestionIds = new List<Guid>();
        }

    }
}
