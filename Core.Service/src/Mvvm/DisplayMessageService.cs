/*
 * Shows WPF message boxes on the application's dispatcher and logs each message just before its
 * box appears. Every method uses the window from GetMainWindow as the box's owner when there is
 * one, and falls back to a box with no owner otherwise. The log level follows the icon: Error and
 * Warning have their own levels, and any other icon, None included, logs as info. The ShowQuestion
 * methods return the button the user chose, passed back as the result of
 * RunOnAppCurrentDispatcher.
 */
using Core.Common.Logger;
using System.Windows;
using Core.Contract;
using Core.Contract.Interfaces.Mvvm;

namespace Core.Service.Mvvm
{
    public class DisplayMessageService : IDisplayMessageService
    {
        /// <summary>
        /// Virtual so a subclass can choose another owner window; returning null gives boxes with
        /// no owner. It is called inside the dispatcher callback, not on the caller's thread.
        /// </summary>
        protected virtual Window GetMainWindow()
        {
            return Application.Current.MainWindow;
        }

        public void ShowMessage(string message)
        {
            ApplicationLifeTimeService.RunOnAppCurrentDispatcher(() =>
                                                                     {
                                                                         // This overload logs the bare message at info level,
                                                                         // without the quoted caption format the other
                                                                         // methods use.
                                                                         AppLogger.LogDbInfo(message);

                                                                         var mainWindow = GetMainWindow();
                                                                         if (mainWindow != null)
                                                                         {
                                                                             // Passing the owner makes the box modal to that
                                                                             // window and keeps it in front of it; the return
                                                                             // stops a second box from showing.
                                                                             MessageBox.Show(mainWindow, message);
                                                                             return;
                                                                         }

                                                                         // Reached when no main window exists yet, for
                                                                         // example before one has been assigned.
                                                                         MessageBox.Show(message);
                                                                     });
        }

        public void ShowMessage(string message, string caption, MessageBoxButton messageBoxButton, 
                                MessageBoxImage messageBoxImage)
        {
            ApplicationLifeTimeService.RunOnAppCurrentDispatcher(() =>
                                        {
                                            // MessageBoxImage.Hand and Stop have the same value as
                                            // Error, and Exclamation the same as Warning, so those
                                            // icons fall into these cases too.
                                            switch (messageBoxImage)
                                            {
                                                case MessageBoxImage.Error:
                                                    // Caption "Save" with message "Disk full" is logged
                                                    // as 'Save' 'Disk full'.
                                                    AppLogger.LogDbError("\'" + caption + "\' \'" + message + "\'");
                                                    break;
                                                case MessageBoxImage.Warning:
                                                    AppLogger.LogDbWarning("\'" + caption + "\' \'" + message + "\'");
                                                    break;
                                                default:
                                                    // Information, Question, Asterisk and None all log
                                                    // at info level.
                                                    AppLogger.LogDbInfo("\'" + caption + "\' \'" + message + "\'");
                                                    break;
                                            }

                                            var mainWindow = GetMainWindow();
                                            if (mainWindow != null)
                                            {
                                                // The owned and unowned calls pass the same button
                                                // and icon, so the only difference is ownership.
                                                MessageBox.Show(mainWindow, message, caption, messageBoxButton, messageBoxImage);
                                                return;
                                            }

                                            MessageBox.Show(message, caption, messageBoxButton, messageBoxImage);
                                        });
        }

        public MessageBoxResult ShowQuestion(string messageBoxText, string caption, 
                                             MessageBoxButton messageBoxButton, MessageBoxImage messageBoxImage)
        {
            // The lambda returns the MessageBoxResult, and RunOnAppCurrentDispatcher hands it back
            // as this method's result.
            return
                ApplicationLifeTimeService.RunOnAppCurrentDispatcher(
                    () =>
                        {
                            switch (messageBoxImage)
                            {
                                case MessageBoxImage.Error:
                                    AppLogger.LogDbError("\'" + caption + "\' \'" + messageBoxText + "\'");
                                    break;
                                case MessageBoxImage.Warning:
                                    AppLogger.LogDbWarning("\'" + caption + "\' \'" + messageBoxText + "\'");
                                    break;
                                default:
                                    AppLogger.LogDbInfo("\'" + caption + "\' \'" + messageBoxText + "\'");
                                    break;
                            }

                            // The window is looked up on each call, so a main window set after
                            // startup is picked up.
                            var mainWindow = GetMainWindow();
                            if (mainWindow != null)
                            {
                                return MessageBox.Show(mainWindow, messageBoxText, caption, messageBoxButton,
                                                       messageBoxImage);
                            }

                            return MessageBox.Show(messageBoxText, caption, messageBoxButton, messageBoxImage);
                        });
        }

        /// <summary>
        /// Same as the overload above, but it also passes defaultMessageBoxResult to
        /// MessageBox.Show in both branches.
        /// </summary>
        public MessageBoxResult ShowQuestion(string messageBoxText, string caption, 
                                             MessageBoxButton messageBoxButton, MessageBoxImage messageBoxImage, 
                                             MessageBoxResult defaultMessageBoxResult)
        {
            return
                ApplicationLifeTimeService.RunOnAppCurrentDispatcher(
                    () =>
                        {
                            switch (messageBoxImage)
                            {
                                case MessageBoxImage.Error:
                                    AppLogger.LogDbError("\'" + caption + "\' \'" + messageBoxText + "\'");
                                    break;
                                case MessageBoxImage.Warning:
                                    AppLogger.LogDbWarning("\'" + caption + "\' \'" + messageBoxText + "\'");
                                    break;
                                default:
                                    AppLogger.LogDbInfo("\'" + caption + "\' \'" + messageBoxText + "\'");
                                    break;
                            }

                            var mainWindow = GetMainWindow();
                            if (mainWindow != null)
                            {
                                return MessageBox.Show(mainWindow, messageBoxText, caption, messageBoxButton,
                                                       messageBoxImage, defaultMessageBoxResult);
                            }

                            // The unowned branch passes the default result too, so the overload
                            // behaves the same with or without a main window.
                            return MessageBox.Show(messageBoxText, caption, messageBoxButton, messageBoxImage,
                                                   defaultMessageBoxResult);
                        });
        }
    }
}
