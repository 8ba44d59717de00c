namespace Reef
{
    /// <summary>
    /// Current state of the connection to deli.  Some information needs to be sent only after these state have been reached.
    /// </summary>
    public enum ReefSessionSocketState
    {
        /// <summary>
        /// Reef has not been initialized yet.  Currently no attempt has been made to connect to deli.
        /// </summary>
        NotStarted,
        
        /// <summary>
        /// Reef is currently connecting to deli.
        /// </summary>
        Connecting,
        
        /// <summary>
        /// Reef is currently connected to deli.  This is the only state in which you can send full 
        /// </summary>
        Open,
        
        /// <summary>
        /// Reef has closed deli websocket in a expected manor.
        /// </summary>
        Closed,

        /// <summary>
        /// Reef has closed deli websocket unexpectedly and as reconnect is going to try to esteblished a new conneciton.
        /// </summary>
        Reconnecting,
        
        /// <summary>
        /// Reef is in an error state and will try to recover (normally by sending a TCP unlock command) this can
        /// also indicate a fatal error with Reef, or that Reef has been destroyed
        /// </summary>
        Error
    }
}
