using System;
using System.Windows;

namespace Core.Contract
{
    /// <summary>
    /// Runs work on the WPF application's thread, or at once where there is no application.
    /// It stands beside its interface so that the runtime can load it where WPF is missing.
    /// </summary>
    public class DispatcherService : IDispatcherService
    {
        public void Invoke(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
                action();
            else
                dispatcher.Invoke(action);
        }

        public Window GetMainWindow() => Application.Current?.MainWindow;
    }
}
