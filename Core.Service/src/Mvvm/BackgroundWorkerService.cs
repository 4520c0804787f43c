/*
 * Wraps one BackgroundWorker at a time, built fresh by each RunWorkerAsync call and wired to the
 * caller's handlers. Starting a new run first calls Dispose, which passes the previous worker to
 * EventHelper.RemoveAllEventHandlers and drops it. The query properties return false when no
 * worker exists. ReportProgress and CancelAsync need a worker, so a run must have been started.
 */
using Core.Common.Base;
using Core.Common.Events;
using Core.Contract.Interfaces.Mvvm;
using System;
using System.ComponentModel;

namespace Core.Service.Mvvm
{
    public class BackgroundWorkerService : IBackgroundWorkerService
    {
        private BackgroundWorker _backgroundWorker;

        public bool CancellationPending
        {
            get
            {
                return _backgroundWorker?.CancellationPending ?? false;
            }
        }
      
        public bool IsBusy
        {
            get
            {
                return _backgroundWorker?.IsBusy ?? false;
            }
        }

        /// <summary>
        /// Set by every Dispose call, including the one RunWorkerAsync makes, and never cleared, so
        /// it stays true while a later run is going.
        /// </summary>
        public bool Disposed { get; private set; }

        public void RunWorkerAsync(object args, DoWorkEventHandler doWork, ProgressChangedEventHandler progressChanged, 
                                   RunWorkerCompletedEventHandler onCompleted, bool workerSupportsCancellation = false)
        {
            if (doWork == null)
            {
                throw new ArgumentNullException("doWork");
            }
            if (onCompleted == null)
            {
                throw new ArgumentNullException("onCompleted");
            }

            if (_backgroundWorker != null)
            {
                Dispose();
            }

            _backgroundWorker = new BackgroundWorker
                                    {
                                        WorkerSupportsCancellation = workerSupportsCancellation
                                    };
            _backgroundWorker.DoWork += doWork;

            if (progressChanged != null)
            {
                // BackgroundWorker.ReportProgress throws InvalidOperationException unless this
                // flag is set, so ReportProgress below only works for runs given a progress
                // handler.
                _backgroundWorker.WorkerReportsProgress = true;
                _backgroundWorker.ProgressChanged += progressChanged;
            }

            _backgroundWorker.RunWorkerCompleted += onCompleted;

            // args reaches the DoWork handler as DoWorkEventArgs.Argument.
            _backgroundWorker.RunWorkerAsync(args);
        }

        public void RunWorkerAsync(DoWorkEventHandler doWork, ProgressChangedEventHandler progressChanged, RunWorkerCompletedEventHandler onCompleted, 
                                   bool workerSupportsCancellation = false)
        {
            // Same as the main overload with a null argument.
            RunWorkerAsync(null, doWork, progressChanged, onCompleted, workerSupportsCancellation);
        }

        public void RunWorkerAsync(DoWorkEventHandler doWork, RunWorkerCompletedEventHandler onCompleted, 
                                   bool workerSupportsCancellation = false)
        {
            // Same as the main overload with no argument and no progress handler.
            RunWorkerAsync(null, doWork, null, onCompleted, workerSupportsCancellation);
        }


        public void ReportProgress(int percentProgress)
        {
            // Throws NullReferenceException before the first run or after Dispose, because
            // _backgroundWorker is then null.
            _backgroundWorker.ReportProgress(percentProgress);
        }

        public void CancelAsync()
        {
            // BackgroundWorker.CancelAsync throws InvalidOperationException unless the run was
            // started with workerSupportsCancellation set to true.
            _backgroundWorker.CancelAsync();
        }

        public void Dispose()
        {
            EventHelper.RemoveAllEventHandlers(_backgroundWorker);
            // Dropping the reference makes CancellationPending and IsBusy report false from here
            // on.
            _backgroundWorker = null;
            Disposed = true;
        }
    }
}
