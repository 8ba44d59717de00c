/*
 * Minimal contract for event log payloads: each one reports a PayloadType string.
 */
using Newtonsoft.Json;

namespace Reef
{
    public interface IReefEventLogPayload
    {
        string PayloadType();
    }
}
