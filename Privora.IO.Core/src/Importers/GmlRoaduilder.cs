/*
 * Base for road-network builders that run ReadNetwork either on a BackgroundWorker or
 * synchronously with a cancellation token, reporting progress and completion through events. Every
 * build registers on a shared static counter that guards TempFolder. The folder is deleted only
 * when the last active build, across all instances, ends. In background mode progress goes through
 * Worker.ReportProgress, and in token mode ProgressChanged is raised directly; the flag each Build
 * sets picks between them.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using PointMap.Delegates;
using PointMap.Memory;
using Spitfire.Contract.Road;

namespace Privora.IO.Core.Importers
{
    public abstract partial class GmlRoaduilder
    {
        /// <summary>
        /// Set by each Build overload and read by NotifiyProgress to choose how progress is raised.
        /// </summary>
        private bool _isTokenCalculation;
        /// <summary>
        /// The temp folder is static, so all builders share it, and the last one running deletes it
        /// when it finishes.
        /// </summary>
        protected static string TempFolder;
        private static readonly object TempFolderLock = new object();
        /// <summary>
        /// Number of builds in progress, changed only while holding TempFolderLock.
        /// </summary>
        private static int _activeBuilds;

        private static void BeginTempFolderUse()
        {
            lock (TempFolderLock)
            {
                _activeBuilds++;
            }
        }

        private static void EndTempFolderUse()
        {
            lock (TempFolderLock)
            {
                // When the count reaches zero the folder is deleted with its contents. A folder
                // that was never created is skipped.
                if (--_activeBuilds == 0 && Directory.Exists(TempFolder))
                {
                    Directory.Delete(TempFolder, true);
                }
            }
        }

        public event EventHandler<RoadImporterCompletedArgs> Completed;
        public event EventHandler ProgressChanged;

        public ProgressNotifierParams Progress { get; set; }
        protected readonly BackgroundWorker Worker = new BackgroundWorker();

        protected GmlRoaduilder()
        {
            Worker.DoWork += WorkerDoWork;
            // Relays worker progress as ProgressChanged, raised on the context that called
            // RunWorkerAsync.
            Worker.ProgressChanged += delegate { ProgressChanged?.Invoke(this, new EventArgs()); };
            Worker.WorkerSupportsCancellation = false;
            Worker.WorkerReportsProgress = true;
            Worker.RunWorkerCompleted += WorkerRunWorkerCompleted;
        }

        public void Build()
        {
            _isTokenCalculation = false;
            BeginTempFolderUse();
            // Returns at once, and the count is decremented later in WorkerRunWorkerCompleted.
            Worker.RunWorkerAsync();
        }

        public RoadImporterCompletedArgs Build(CancellationToken cancellationToken)
        {
            _isTokenCalculation = true;
            BeginTempFolderUse();
            RoadImporterCompletedArgs result;
            try
            {
                // Runs on the caller's thread. The finally releases the temp folder even if
                // reading throws or is cancelled.
                result = ReadNetwork(cancellationToken);
            }
            finally
            {
                EndTempFolderUse();
            }

            if (result != null && Completed != null)
            {
                Progress = new ProgressNotifierParams { PercentProgress = 100 };
                Memory.ReEvaluateWorkingSet();
            }
            return result;
        }


        protected void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = ReadNetwork();
        }

        protected void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // The folder is released before any error is rethrown, so a failed build still
                // lets it be cleaned up. A failure while deleting is swallowed.
                EndTempFolderUse();
            }
            catch (Exception)
            {
            }

            if (e.Error != null)
            {
                // Errors from ReadNetwork surface here, on the thread that raises
                // RunWorkerCompleted.
                throw e.Error;
            }

            if (e.Result != null && Completed != null)
            {
                Progress = new ProgressNotifierParams { PercentProgress = 100 };
                Completed(this, (RoadImporterCompletedArgs)e.Result);
                Memory.ReEvaluateWorkingSet();
            }

        }

        protected void NotifiyProgress(ProgressNotifierParams progress)
        {
            // Repeated reports of the same percentage are dropped, so handlers see only changes.
            if (Progress != null && Progress.PercentProgress == progress.PercentProgress)
            {
                return;
            }

            Progress = progress;

            if (this._isTokenCalculation)
            {
                this.ProgressChanged?.Invoke(this, EventArgs.Empty);
                return;
            }
            Worker.ReportProgress(progress.PercentProgress, progress);
        }
    }
}
