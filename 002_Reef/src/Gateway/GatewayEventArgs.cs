/*
 * Carries one EventType value as event data: the constructor stores it in a private field and
 * GetInfo returns it unchanged.
 */
#region using

using System;
using System.Windows;
using System.Net.Sockets;
using System.Collections.Concurrent;

#endregion using

namespace Reef.Gateway
{
    public class GatewayEventArgs : EventArgs
    {
        #region Field

        private EventType EventInfo;

        #endregion Field

        #region Public Methods

        public GatewayEventArgs(EventType EvInfo)
        {
            EventInfo = EvInfo;
        }

        public EventType GetInfo()
        {
            return EventInfo;
        }

        #endregion Public Methods
    }
}
