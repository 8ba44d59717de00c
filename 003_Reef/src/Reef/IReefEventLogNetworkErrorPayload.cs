/*
 * Extends the event log payload with the fields of a failed network call: numeric status, request
 * method and application context, plus session, course and question ids held as strings. Each
 * field has a camelCase JSON name.
 */
using Newtonsoft.Json;

namespace Reef
{
    public interface IReefEventLogNetworkErrorPayload : IReefEventLogPayload
    {
        [JsonProperty("status")]
        int Status { get; set; }

        [JsonProperty("sessionId")]
        string SessionId { get; set; }

        [JsonProperty("sessionType")]
        string SessionType { get; set; }

        [JsonProperty("courseId")]
        string CourseId { get; set; }

        [JsonProperty("questionId")]
        string QuestionId { get; set; }

        [JsonProperty("method")]
        string Method { get; set; }

        [JsonProperty("appContext")]
        string ApplicationContext { get; set; }
        
    }
}
