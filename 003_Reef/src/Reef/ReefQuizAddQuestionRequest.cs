/*
 * Request body that asks for a number of questions to be added relative to a reference question
 * id.
 */
using Newtonsoft.Json;
using System;

namespace Reef {

    [Serializable]
    public class ReefQuizAddQuestionRequest
    {

        [JsonProperty("insertReferenceQuestionId")]
        public Guid InsertReferenceQuestionId { get; set; }

        [JsonProperty("numberQuestionsToAdd")]
        public int NumberQuestionsToAdd { get; set; }

    }

}
