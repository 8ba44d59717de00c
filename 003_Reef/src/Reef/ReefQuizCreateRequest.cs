/*
 * Request body that pairs quiz settings with a flag saying whether questions are created too.
 */
using Newtonsoft.Json;
using System;

namespace Reef
{

    [Serializable]
    public class ReefQuizCreateRequest
    {

        [JsonProperty("quiz")]
        public ReefQuiz Quiz { get; set; }

        [JsonProperty("createQuestions")]
        public bool CreateQuestions { get; set; }

    }

}
