// Stand-in for the WPF notification library (Enterwell.Clients.Wpf.Notifications), which no
// registry serves here: messages are built and queued on the manager, and nothing draws them.
using System;
using System.Collections.Generic;

namespace Enterwell.Clients.Wpf.Notifications
{
    public interface INotificationMessageButton
    {
        string Content { get; }
    }

    public class NotificationMessage
    {
        public string Accent { get; set; }

        public string Header { get; set; }

        public string Message { get; set; }

        public TimeSpan? DismissDelay { get; set; }

        public List<INotificationMessageButton> Buttons { get; } = new List<INotificationMessageButton>();
    }

    public class NotificationMessageManager
    {
        public List<NotificationMessage> Queue { get; } = new List<NotificationMessage>();

        public NotificationMessageBuilder CreateMessage(string accent, string header, string message) =>
            new NotificationMessageBuilder(this, new NotificationMessage { Accent = accent, Header = header, Message = message });
    }

    public class NotificationMessageBuilder
    {
        private class Button : INotificationMessageButton
        {
            public string Content { get; set; }

            public Action<INotificationMessageButton> Click { get; set; }
        }

        private readonly NotificationMessageManager _manager;

        public NotificationMessage Message { get; }

        public NotificationMessageBuilder(NotificationMessageManager manager, NotificationMessage message)
        {
            _manager = manager;
            Message = message;
        }

        /// <summary>
        /// The message goes away by itself or by a click on one of its buttons.
        /// </summary>
        public NotificationMessageBuilder Dismiss() => this;

        /// <summary>
        /// The delay is only stored here and no timer removes the message, unlike the library,
        /// where a message dismissed with a delay goes away once that time passes.
        /// </summary>
        public NotificationMessageBuilder WithDelay(TimeSpan delay)
        {
            Message.DismissDelay = delay;
            return this;
        }

        /// <summary>
        /// The click action is kept but never called here.
        /// </summary>
        public NotificationMessageBuilder WithButton(string content, Action<INotificationMessageButton> click)
        {
            Message.Buttons.Add(new Button { Content = content, Click = click });
            return this;
        }

        public void Queue() => _manager.Queue.Add(Message);
    }
}
