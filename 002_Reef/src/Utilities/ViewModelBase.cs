using System;
using System.Threading;
using System.Windows.Threading;

namespace Reef.Utilities
{
    /// <summary>
    /// The most primitive possible ViewModel
    /// </summary>
    public abstract class ViewModelBase : IDisposable
    {
        protected Dispatcher dispatcher;

        public ViewModelBase()
        {
            // Store a reference to the Dispatcher of the main thread.
            // Objects that are Observable and Collection-Observable
            // will use this to delay events when their
            // data-changing methods are bound to non-main Threads.
            dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        }

        public virtual void Dispose()
        {

        }

        /// <summary>
        /// Called by ViewModels to run code after a certain number of milliseconds.
        /// See: http://stackoverflow.com/questions/725230/delayed-execution-wpf-style
        /// </summary>
        /// <param name="milliseconds"></param>
        /// <param name="action"></param>
        /// <param name="args"></param>
        public void InvokeAfterDelay(int milliseconds, Delegate action, params object[] args)
        {
            new Thread(() =>
            {
                Thread.Sleep(milliseconds);
                InvokeEvent(action, args);
            }).Start();
        }

        /// <summary>
        /// Delegate to help with the dispatched invokation processes.
        /// Call this to run a delegate on the View
        /// </summary>
        /// <param name="action"></param>
        /// <param name="args"></param>
        public void Invoke(Delegate action, params object[] args)
        {
            dispatcher.BeginInvoke(action, args);
        }

        public void InvokeEvent(Delegate action, params object[] args)
        {
            if (action != null)
                Invoke(action, args);
        }

        public bool DebugSettingsEnabled
        {
            get { return Properties.Settings.Default.Enable_Debug_Settings; }
        }

    }
}
