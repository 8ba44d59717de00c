using System;

namespace Reef
{

    /// <summary>
    /// Holds a request pushed over the socket while it waits in the push queue.
    /// </summary>
    public class ReefEventArgs : EventArgs
    {
        public ReefRequest Request { get; set; }

        public Guid Guid { get; set; }

        public ReefEventArgs(ReefRequest req)
        {
            this.Request = req;
        }

        public ReefEventArgs(Guid guid)
        {
            this.Guid = guid;
        }
    }

}
