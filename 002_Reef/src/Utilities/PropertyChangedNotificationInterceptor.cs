/*
 * Runs a property-change callback on the WPF application dispatcher: synchronously through Invoke
 * when called from another thread's dispatcher, or directly when already on it.
 */
using System;
using System.Windows.Threading;
using System.Windows;

namespace Reef.Utilities
{
    public static class PropertyChangedNotificationInterceptor
    {
        public static void Intercept(object target, Action onPropertyChangedAction, string propertyName)
        {
            if (Dispatcher.CurrentDispatcher != Application.Current.Dispatcher)
            {
                Application.Current.Dispatcher.Invoke(onPropertyChangedAction);
            }
            else
            {
                onPropertyChangedAction.Invoke();
            }
        }
    }
}
