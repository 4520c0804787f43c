using System;
using System.ComponentModel;

namespace Core.Contract.Interfaces.Mvvm
{
    /// <summary>
    /// Runs one piece of background work at a time, with progress and cancellation.
    /// </summary>
    public interface IBackgroundWorkerService : IDisposable
    {
        /// <summary>
        /// Only meaningful when the work was started with cancellation support.
        /// </summary>
        bool CancellationPending { get; }

        bool IsBusy { get; }

        bool Disposed { get; }

        /// <summary>
        /// Cancellation support is off unless asked for, in every overload.
        /// </summary>
        void RunWorkerAsync(object args, DoWorkEventHandler doWork, ProgressChangedEventHandler progressChanged,
                            RunWorkerCompletedEventHandler onCompleted, bool workerSupportsCancellation = false);

        void RunWorkerAsync(DoWorkEventHandler doWork, ProgressChangedEventHandler progressChanged,
                            RunWorkerCompletedEventHandler onCompleted, bool workerSupportsCancellation = false);

        /// <summary>
        /// This overload takes no progress handler.
        /// </summary>
        void RunWorkerAsync(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler onCompleted,
                            bool workerSupportsCancellation = false);

        /// <summary>
        /// Percent complete, 0 to 100 by BackgroundWorker convention.
        /// </summary>
        void ReportProgress(int percentProgress);

        void CancelAsync();
    }
}
