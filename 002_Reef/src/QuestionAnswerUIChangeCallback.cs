/*
 * Parameterless void callback type, same shape as the participant-answer callback.
 */
namespace Reef
{
    public delegate void QuestionAnswerUIChangeCallback();
}
