/*
 * Runs the concurrent-license session for this client: it checks that the license server is
 * reachable over TCP, logs in, activates the machine, loads the license information, and then
 * keeps the seat alive with a one-minute timer. Each successful keep-alive re-enables the main
 * window and rearms the timer for another minute. When a keep-alive fails, the main window is
 * disabled, an error notification with a Retry button is queued and a five-minute timer starts; if
 * the check still fails when it elapses, the process exits. Expiry date and extra information come
 * from the cached license info, with defaults until activation succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Core.Common;
using Core.Contract;
using Core.Contract.LicenseCenter;
using Core.Contract.LicenseCenter.ConcurrentLicense;
using Core.Contract.LicenseCenter.ConcurrentLicense.Authorization;
using Core.Contract.LicenseCenter.ConcurrentLicense.Response;
using Core.Themes.Controls.Notification;
using Enterwell.Clients.Wpf.Notifications;
using Timer = System.Threading.Timer;

namespace Core.Service.LicenseCenter.ConcurrentLicense
{
    public class ConcurrentLicenseService : IConcurrentLicenseService
    {
        /// <summary>
        /// Keep-alive interval in milliseconds, one minute, used as the timer's due time.
        /// </summary>
        private const int AliveSignalTimer = 60000;
        /// <summary>
        /// Grace period in minutes before a failed keep-alive closes the application; the warning
        /// text shows the same value.
        /// </summary>
        private const int ApplicationCloseTime = 5;
        private readonly IAuthenticationManager _authenticationManager;
        private readonly IDispatcherService _dispatcherService;
        private readonly IClientUserManager _clientUserManager;
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Filled only after a successful activation; until then the getters below return their
        /// fallbacks.
        /// </summary>
        private ClientLicenseInfoResponse _licenseInfo;
        /// <summary>
        /// Created by Activate; RestartAliveSignalTimer needs it, and it is only reached from
        /// keep-alive runs that the timer itself started.
        /// </summary>
        private Timer _timer;
        private object _timerState = new();

        public ConcurrentLicenseService(
            IDispatcherService dispatcherService,
            IClientUserManager clientUserManager,
            ILicenseManager licenseManager,
            IAuthenticationManager authenticationManager
            )
        {
            _dispatcherService = dispatcherService;
            _clientUserManager = clientUserManager;
            _licenseManager = licenseManager;
            _authenticationManager = authenticationManager;
        }

        private async Task<IResultBase> Activate()
        {
            var result = await _clientUserManager.ActivateAsync();
            ShowError(result);
            if (result.Succeeded)
            {
                // Due time of one minute and a period of int.MaxValue ms (about 24.8 days), so in
                // practice the timer fires once and each successful keep-alive rearms it.
                _timer = new Timer(KeepAlive, _timerState, AliveSignalTimer, int.MaxValue);
            }

            return result;
        }

        private async Task<bool> Authenticate()
        {
            // A failed login is shown in a message box and reported to the caller as false.
            var result = await _authenticationManager.Login("client@licensing.example", "<license-server-password>");
            ShowError(result);
            return result.Succeeded;
        }

        private async Task<bool> CheckConnection(Uri serverUri)
        {
            // Opening a TcpClient to the host and port is the reachability probe; it runs on the
            // thread pool because the constructor connects synchronously, and any exception, such
            // as an unknown host or a refused connection, counts as unreachable.
            return await Task.Run(() =>
            {
                try
                {
                    var unused = new TcpClient(serverUri.Host, serverUri.Port);
                    return true;
                }
                catch
                {
                    return false;
                }
            });
        }

        /// <summary>
        /// Runs from the timer and from the Retry button; on success there is nothing more to do,
        /// because CheckAliveSignal has already re-enabled the window and rearmed the timer.
        /// </summary>
        private async void KeepAlive(object state = null)
        {
            var checkAlive = await CheckAliveSignal();
            if (checkAlive.Succeeded)
            {
                return;
            }

            // Five minutes gives 300000 ms for a close timer that fires once, since AutoReset is
            // false.
            var timeToClose = TimeSpan.FromMinutes(ApplicationCloseTime).TotalMilliseconds;
            var timerToClose = new System.Timers.Timer(timeToClose)
            {
                Enabled = true,
                AutoReset = false
            };
            timerToClose.Elapsed += OnTimerToCloseElapsed;
            // This runs on a thread-pool timer thread, so the window and notification work is
            // wrapped in NotificationHelper.Invoke.
            NotificationHelper.Invoke(() =>
            {
                DisableMainWindow();
                ShowMessages(checkAlive);
                NotificationHelper.GetErrorBuilder("", $"Application will close in {ApplicationCloseTime} minutes...")
                    .Dismiss()
                    .WithButton("Retry", (s) =>
                    {
                        // Retry cancels the pending close and checks again; another failure starts
                        // a fresh five-minute timer and notification.
                        timerToClose.Stop();
                        timerToClose.Dispose();
                        KeepAlive();
                    })
                    .Queue();
            });
        }

        /// <summary>
        /// Succeeded is true only for Normal, so callers can test Succeeded and read the status
        /// from Data; e.g. LicenseServerConnectionLost gives a failed result carrying that status.
        /// </summary>
        private Result<LicenseStatusEnum> LicenseResult(LicenseStatusEnum licenseStatusEnum, string message)
        {
            return new Result<LicenseStatusEnum>()
            {
                Succeeded = (licenseStatusEnum is LicenseStatusEnum.Normal),
                Messages = new() { message },
                Data = licenseStatusEnum
            };
        }

        /// <summary>
        /// Fires once after the grace period; only a check that still fails ends the process, with
        /// exit code 0.
        /// </summary>
        private async void OnTimerToCloseElapsed(object sender, ElapsedEventArgs args)
        {
            var checkAlive = await CheckAliveSignal();
            if (checkAlive.Succeeded is false)
            {
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Reachability is checked first, so an unreachable server returns the connection result
        /// without calling the keep-alive endpoint.
        /// </summary>
        private async Task<IResultBase> CheckAliveSignal()
        {
            var checkConnection = await CheckConnection();
            if (checkConnection.Succeeded is false)
            {
                return checkConnection;
            }

            var result = await _clientUserManager.KeepAliveAsync();
            if (result.Succeeded)
            {
                // Success re-enables a window that an earlier failure disabled and pushes the next
                // keep-alive one minute out.
                EnableMainWindow();
                RestartAliveSignalTimer();
            }

            return result;
        }

        private void ShowError(IResultBase resultBase)
        {
            // Only failures pop up a modal box, showing the first message.
            if (resultBase.Succeeded is false)
            {
                MessageBox.Show(resultBase.Messages.FirstOrDefault(), "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ShowMessages(IResultBase resultBase)
        {
            if (resultBase.Succeeded)
            {
                NotificationHelper.NotifyOperationCompleted("", resultBase.Messages.FirstOrDefault());
            }
            else
            {
                NotificationHelper.NotifyError("", resultBase.Messages.FirstOrDefault(), 10);
            }
        }

        /// <summary>
        /// Steps run in order and stop at the first failure: reachability, login, activation, then
        /// the information fetch; the failing status is returned in Data, e.g.
        /// InvalidLicenseServerUser when login fails.
        /// </summary>
        public async Task<IResult<LicenseStatusEnum>> ActivateCurrentMachine()
        {
            var connection = await CheckConnection();
            if (connection.Succeeded is false)
            {
                return connection;
            }

            var authenticateResult = await Authenticate();
            if (authenticateResult is false)
            {
                return LicenseResult(LicenseStatusEnum.InvalidLicenseServerUser, "Cannot login into license server.");
            }

            var result = await Activate();
            if (result.Succeeded is false)
            {
                return LicenseResult(LicenseStatusEnum.ErrorInClientActivation, result.Messages.FirstOrDefault());
            }

            // A failed fetch leaves an empty response here instead of failing the activation.
            _licenseInfo = await _clientUserManager.GetLicenseInformationAsync();
            return LicenseResult(LicenseStatusEnum.Normal, result.Messages.FirstOrDefault());
        }

        public void Deactivate()
        {
            _clientUserManager.DeactivateAsync();
        }

        public DateTime GetExpireDateTime()
        {
            return _licenseInfo?.ExpireDate ?? DateTime.MinValue;
        }

        public IDictionary<string, string> GetExtraLicenseInformation()
        {
            return _licenseInfo?.ServerLicenseInformation ?? new Dictionary<string, string>();
        }

        private void RestartAliveSignalTimer()
        {
            _timer.Change(AliveSignalTimer, int.MaxValue);
        }

        /// <summary>
        /// Builds the URI from the license's server URL: an empty or malformed URL makes the Uri
        /// constructor throw and is reported as InvalidConcurrentLicense, while an unreachable host
        /// gives LicenseServerConnectionLost.
        /// </summary>
        private async Task<IResult<LicenseStatusEnum>> CheckConnection()
        {
            try
            {
                var uri = new Uri(_licenseManager.GetLicenseServerUrl());
                var checkConnection = await CheckConnection(uri);
                if (checkConnection is false)
                {
                    return LicenseResult(LicenseStatusEnum.LicenseServerConnectionLost, "Cannot connect to license server.");
                }
            }
            catch
            {
                return LicenseResult(LicenseStatusEnum.InvalidConcurrentLicense, "Cannot connect to license server.");
            }

            // Normal with an empty message, so callers only need to check Succeeded.
            return LicenseResult(LicenseStatusEnum.Normal, string.Empty);
        }

        public void EnableMainWindow()
        {
            // WPF elements may only be touched from their owning thread, so the change goes
            // through the dispatcher service; turning off IsEnabled on the window content blocks
            // input while the window stays visible.
            _dispatcherService.Invoke(() =>
            {
                var mainWindow = _dispatcherService.GetMainWindow();
                if (mainWindow != null)
                {
                    ((UIElement)mainWindow.Content).IsEnabled = true;
                }
            });
        }

        public void DisableMainWindow()
        {
            _dispatcherService.Invoke(() =>
            {
                var mainWindow = _dispatcherService.GetMainWindow();
                if (mainWindow != null)
                {
                    ((UIElement)mainWindow.Content).IsEnabled = false;
                }
            });
        }
    }
}
