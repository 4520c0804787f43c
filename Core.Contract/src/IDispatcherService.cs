using System;
using System.Windows;

namespace Core.Contract
{
    /// <summary>
    /// Work on the WPF dispatcher and access to the main window.
    /// </summary>
    public interface IDispatcherService
    {
        void Invoke(Action action);

        Window GetMainWindow();
    }
}
