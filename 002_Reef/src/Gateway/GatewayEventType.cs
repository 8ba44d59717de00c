/*
 * Gateway vocabulary: EventType classifies receiver events, VirtualKeys holds Windows virtual-key
 * codes for answers and navigation, and handlers receive GatewayEventArgs through
 * GatewayEventHandler.
 */


namespace Reef.Gateway
{
    public enum EventType
    {
        UNKNOWN,
        CONNECT,
        DISCONNECT,
        TOGGLE_POLLING,
        TOGGLE_RESULTS,
        SELECT_ANSWER,
        NEXT,
        PREVIOUS,
        NEXT_QUESTION_TYPE,
        PREV_QUESTION_TYPE             
    }

    public enum VirtualKeys
    {
        A = 0x41,
        B = 0x42,
        C = 0x43,
        D = 0x44,
        E = 0x45,
        /// <summary>
        /// Navigation uses the arrow keys; PREV and NEXT are the left and right arrows.
        /// </summary>
        UP = 0x26,
        DOWN = 0x28,
        PREV = 0x25,
        NEXT = 0x27
    }

    public enum talriVioErrorFreqCheck
    {
        /// <summary>
        /// No-error is 1000, not zero, so test against this value.
        /// </summary>
        TALRIVIO_FREQ_CHECK_ERR_NONE				= 1000,	// No Error
        TALRIVIO_FREQ_CHECK_ERR_COLLISION			= 1001,	// Collision
        TALRIVIO_FREQ_CHECK_ERR_STATION_DISCONNECT	= 1002,	// Station disconnected
        TALRIVIO_FREQ_CHECK_ERR_STATION_NOT_IDLE	= 1003,	// Station status not idle
        TALRIVIO_FREQ_CHECK_ERR_SDK_CALL_FAILED	    = 1004,	// talriVio SDK API call failed
    }

    public delegate void GatewayEventHandler(object source, GatewayEventArgs e);
}
