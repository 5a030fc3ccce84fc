using System;
using System.Windows;
using System.Windows.Threading;

namespace GarlaRel.Helper
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs action on the UI thread and returns only when it is done, so values the action
        /// sets can be read afterwards. On the UI thread, or without an Application, the action
        /// runs directly.
        /// </summary>
        public static void CheckInvokeOnUI(Action action)
        {
            if (action == null)
            {
                return;
            }

            Application application = Application.Current;
            Dispatcher dispatcher = application != null ? application.Dispatcher : null;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }
            dispatcher.Invoke(action);
        }
    }
}
