using System;
using System.Windows.Threading;

namespace Reef.Utilities
{
    public static class TimingUtils
    {
        /// <summary>
        /// Runs the action on the current dispatcher once the work already queued there is done.
        /// </summary>
        public static void NextTick(Action action)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, action);
        }
    }
}
