using System;
using Enterwell.Clients.Wpf.Notifications;

namespace Core.Themes.Controls.Notification
{
    /// <summary>
    /// Notifications shown to the user, queued on one message manager.
    /// </summary>
    public static class NotificationHelper
    {
        public static NotificationMessageManager Manager { get; } = new NotificationMessageManager();

        /// <summary>
        /// Runs the action on the calling thread, without dispatching to the UI thread.
        /// </summary>
        public static void Invoke(Action action) => action();

        public static NotificationMessageBuilder GetErrorBuilder(string header, string message) =>
            Manager.CreateMessage("Error", header, message);

        /// <summary>
        /// Information messages close themselves after five seconds.
        /// </summary>
        public static void NotifyOperationCompleted(string header, string message) =>
            Manager.CreateMessage("Information", header, message).Dismiss().WithDelay(TimeSpan.FromSeconds(5)).Queue();

        /// <summary>
        /// The error is dismissed after the given number of seconds.
        /// </summary>
        public static void NotifyError(string header, string message, int seconds) =>
            GetErrorBuilder(header, message).Dismiss().WithDelay(TimeSpan.FromSeconds(seconds)).Queue();
    }
}
