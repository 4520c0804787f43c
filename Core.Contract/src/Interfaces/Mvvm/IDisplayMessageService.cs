using System.Windows;

namespace Core.Contract.Interfaces.Mvvm
{
    /// <summary>
    /// Messages and questions shown to the user (WPF message boxes).
    /// </summary>
    public interface IDisplayMessageService
    {
        /// <summary>
        /// The one-argument form takes only the text.
        /// </summary>
        void ShowMessage(string message);

        void ShowMessage(string message, string caption, MessageBoxButton messageBoxButton, MessageBoxImage messageBoxImage);

        MessageBoxResult ShowQuestion(string messageBoxText, string caption, MessageBoxButton messageBoxButton,
                                      MessageBoxImage messageBoxImage);

        /// <summary>
        /// The extra argument sets the button chosen by default.
        /// </summary>
        MessageBoxResult ShowQuestion(string messageBoxText, string caption, MessageBoxButton messageBoxButton,
                                      MessageBoxImage messageBoxImage, MessageBoxResult defaultMessageBoxResult);
    }
}
