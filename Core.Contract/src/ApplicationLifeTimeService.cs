using System;
using System.Windows;

namespace Core.Contract
{
    /// <summary>
    /// The state of the running application. Partial: other parts of the program add their state
    /// in their own files.
    /// </summary>
    public static partial class ApplicationLifeTimeService
    {
        /// <summary>
        /// Runs the action on the WPF application's thread, or at once where there is no application.
        /// </summary>
        public static void RunOnAppCurrentDispatcher(Action action) =>
            RunOnAppCurrentDispatcher(() =>
            {
                action();
                return true;
            });

        public static T RunOnAppCurrentDispatcher<T>(Func<T> function)
        {
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher == null || dispatcher.CheckAccess() ? function() : dispatcher.Invoke(function);
        }
    }
}
