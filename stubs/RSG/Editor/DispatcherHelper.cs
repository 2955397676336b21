// Stand-in for the maker's RSG framework (RSG.Editor): runs work on the application's UI thread.
using System;
using System.Windows;
using System.Windows.Threading;

namespace RSG.Editor
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public static void InvokeOnUI(Action action)
        {
            Application.Current.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Runs the function on the UI thread, waits for it and returns its result.
        /// </summary>
        public static T InvokeOnUI<T>(Func<T> function)
        {
            return Application.Current.Dispatcher.Invoke(function);
        }

        /// <summary>
        /// Queues the action on the UI thread and returns at once.
        /// </summary>
        public static void BeginInvokeOnUI(Action action, DispatcherPriority priority)
        {
            Application.Current.Dispatcher.BeginInvoke(action, priority);
        }
    }
}
