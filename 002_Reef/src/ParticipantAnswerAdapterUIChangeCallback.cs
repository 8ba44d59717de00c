/*
 * Parameterless void callback type; any matching method can serve as handler.
 */
namespace Reef
{
    public delegate void ParticipantAnswerAdapterUIChangeCallback();
}
