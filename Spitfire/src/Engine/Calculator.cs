/*
 * Runs an accessibility calculation from a parameter object and returns origin–destination results
 * sorted by origin and then destination. The parameterless Calculate runs it on a BackgroundWorker
 * and raises Completed, while the CancellationToken overload runs it on the calling thread and
 * returns the results. Both paths switch on AccessibilityType to a road, public-transport or
 * straight-line routine, each of which fills the shared _results field. With
 * ReturnAccessibleResultOnly, results whose journey time equals IgnoreValue are then dropped.
 * Progress goes through NotifyProgress, which skips repeated reports and either raises
 * ProgressChanged or hands the report to the worker.
 */
using Privora.IO.Core.Extensions;
using PointMap;
using PointMap.Delegates;
using PointMap.Geometry;
using PointMap.Memory;
using Spitfire.Contract;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;

namespace Spitfire.Engine
{
    public class Calculator : ICalculator, IDisposable
    {
        /// <summary>
        /// The last forwarded step, item and percent, which NotifyProgress compares against to skip
        /// repeats. The value -1 means nothing has been forwarded yet.
        /// </summary>
        private int _currentStepIndex = -1;
        private int _currentItemIndex = -1;
        private int _currentProgress = -1;
        private BaseCalculationParams _cp;
        /// <summary>
        /// Starts as an empty list, so a road run whose parameters are not RoadCalculationParams
        /// still leaves an empty, non-null sequence.
        /// </summary>
        private IEnumerable<Result> _results;
        private BackgroundWorker _worker;
        /// <summary>
        /// Chooses how NotifyProgress delivers reports. When true it raises ProgressChanged on
        /// whichever thread reported. When false it calls _worker.ReportProgress, which needs the
        /// worker created by the parameterless Calculate.
        /// </summary>
        private bool _isTokenBasedCalculation;

        public event EventHandler<CalculationCompletedArgs> Completed;
        public event EventHandler ProgressChanged;

        /// <summary>
        /// Latest progress snapshot. ProgressChanged carries no data, so subscribers read this
        /// property instead.
        /// </summary>
        public ProgressNotifierParams Progress { get; set; }

        public Calculator(BaseCalculationParams cp)
        {
            _cp = cp;
            _results = new List<Result>();
        }

        /// <summary>
        /// This calculation does not support any kind of cancellation.
        /// </summary>
        public void Calculate()
        {
            _isTokenBasedCalculation = false;
            // A new worker is created on each call and its handlers are attached. Results come
            // back only through Completed, which WorkerRunWorkerCompleted raises.
            this._worker = new BackgroundWorker();
            this._worker.DoWork += WorkerDoWork;
            this._worker.ProgressChanged += WorkerProgressChanged;
            this._worker.RunWorkerCompleted += WorkerRunWorkerCompleted;
            this._worker.WorkerSupportsCancellation = true;
            this._worker.WorkerReportsProgress = true;
            this._worker.RunWorkerAsync();
        }


        /// <summary>
        /// This calculation supports cancellation.
        /// </summary>
        public CalculationCompletedArgs Calculate(CancellationToken cancellationToken)
        {
            // The results are returned directly rather than through Completed, and progress
            // reaches subscribers as ProgressChanged raised from the working thread.
            _isTokenBasedCalculation = true;
            // The CSV target is checked before any work starts, so an unwritable path fails at
            // once with a plain exception.
            if (_cp.SaveAsCSVOnly && !new FileInfo(_cp.SaveAsCSVPath).CanWriteToFile())
                throw new Exception("Can not write to [" + _cp.SaveAsCSVPath + "]");
            try
            {
                switch (_cp.AccessibilityType)
                {
                    case AccessibilityType.Walk:
                    case AccessibilityType.Cycle:
                    case AccessibilityType.Car:
                        CalculateRoad(cancellationToken);
                        break;
                    case AccessibilityType.PublicTransport:
                    case AccessibilityType.PublicTransportV2:
                        CalculatePt(cancellationToken);
                        break;
                    case AccessibilityType.CrowFly:
                        CalculateCrowFly(cancellationToken);
                        break;
                }
                // Checked once more so that a cancellation requested during the last step is not
                // returned as a normal result.
                cancellationToken.ThrowIfCancellationRequested();
                // OrderBy and the filter below are deferred LINQ, so sorting and filtering run
                // when the caller enumerates the returned results, not here.
                _results = _results.OrderBy(r => r.OriginId).ThenBy(r => r.DestinationId);
                if (_results == null)
                    return null;
                Progress = new ProgressNotifierParams { PercentProgress = 100 };
                _results = _cp.ReturnAccessibleResultOnly
                               ? from r in _results
                                 where !r.TotalJourneyTime.IsApproximatelyEquals(_cp.IgnoreValue)
                                 select r
                               : _results;
                // NumberOfUsagesOfServices is read from a static member of
                // PTMultipleDestinationDijkstra whatever the accessibility type.
                return new CalculationCompletedArgs(_results)
                {
                    NumberOfUsagesOfServices = PTMultipleDestinationDijkstra.NumberOfUsagesOfServices,
                    CancellationToken = cancellationToken,
                };
            }
            catch
            {
                // If cancellation was requested, any failure surfaces as
                // OperationCanceledException. Otherwise the original exception is rethrown with
                // its stack trace.
                cancellationToken.ThrowIfCancellationRequested();
                throw;
            }
        }


        /// <summary>
        /// Does nothing unless _cp is RoadCalculationParams. The default token lets the worker path
        /// call it without cancellation.
        /// </summary>
        private void CalculateRoad(CancellationToken cancellationToken = default)
        {
            if (_cp is RoadCalculationParams roadCalculationParams)
            {
                // Features are pruned first, and the graph is then built from the remaining
                // features, origins and destinations.
                MultipleDestinationDijkstra.RemoveExtraFeatures(roadCalculationParams, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                var graph = MultipleDestinationDijkstra.MakeGraph(roadCalculationParams, roadCalculationParams.Features,
                    roadCalculationParams.Origins, roadCalculationParams.Destinations, NotifyProgress, false, 0, 50, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                var isTimeBase = roadCalculationParams.CalculationType == CalculationType.TimeBase;
                // Progress is set to 50 between building the graph and running the multi-threaded
                // search.
                NotifyProgress(new ProgressNotifierParams { PercentProgress = 50 });
                IEnumerable<MDResult> results = MultipleDestinationDijkstra.MultiThreadCalc(graph, roadCalculationParams.Origins, roadCalculationParams.Destinations,
                    NotifyProgress, roadCalculationParams.JustFindBestDestination, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                // MaxNumberOfDestinationPerOrigin is applied here, and isTimeBase is true only for
                // CalculationType.TimeBase. The Cast below expects the limited results to still be
                // MDResult instances.
                _results = ((IEnumerable<Result>)results).LimitByMaxNumberOfDestination(isTimeBase, _cp.MaxNumberOfDestinationPerOrigin, _cp.Destinations.Count, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                _results.Cast<MDResult>().ForeachWithCancellation(r =>
                {
                    r.FormatResult(_cp.IgnoreValue);
                    // Only results with a non-empty route get their route formatted and SavePath
                    // set; the others keep their SavePath value.
                    if (r.Route != null && (r.Route.Any()))
                    {
                        r.Route = r.Route.FormatRoute(isTimeBase, cancellationToken);
                        r.SavePath = true;
                    }
                }, cancellationToken);
            }
        }

        private void CalculatePt(CancellationToken cancellationToken = default)
        {
            var ptcp = _cp as PTCalculationParams;
            // BusItemsPerBus is the number of interchanges plus one: 2 gives 3 and 0 gives 1. The
            // value -1 also gives 1.
            ptcp.BusItemsPerBus = ptcp.MaxNumberOfInterchanges == -1 ? 1 : ptcp.MaxNumberOfInterchanges + 1;
            var graph = PTMultipleDestinationDijkstra.MakeGraph(ptcp, NotifyProgress, false, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            var res = PTMultipleDestinationDijkstra.MultiThreadCalc(graph, _cp.Origins, _cp.Destinations,
                NotifyProgress, ptcp.IncludeWalkOnlyInPathReport, cancellationToken);
            cancellationToken.ThrowIfCancellationRequested();
            // Public transport always passes true as the time-based flag, whereas the road path
            // derives it from CalculationType.
            _results = ((IEnumerable<Result>)res).LimitByMaxNumberOfDestination(true, _cp.MaxNumberOfDestinationPerOrigin, _cp.Destinations.Count, cancellationToken);
        }

        private void CalculateCrowFly(CancellationToken cancellationToken = default)
        {
            var result = new List<Result>();
            var cnt = 0L;
            var notifier = new ProgressNotifierParams();
            _cp.Destinations.ForeachWithCancellation(destination =>
            {
                // The percent is computed before the current destination is counted, so the fourth
                // of 16 destinations reports 3*100/16 = 18. Because cnt is a long, cnt*100 is
                // computed in long arithmetic.
                notifier.PercentProgress = (int)((cnt++ * 100) / _cp.Destinations.Count);
                NotifyProgress(notifier);
                // An origin becomes a result only when its distance to the destination is within
                // MaxODCrowFliesDistance. Time is distance divided by WalkSpeed*60, rounded to two
                // decimals: 1500 with WalkSpeed 1.25 gives 1500/75 = 20. Distance is computed
                // twice for each kept origin, once to filter and once to store.
                result.AddRange((from o in _cp.Origins
                                 where o.Distance(destination) <= _cp.MaxODCrowFliesDistance
                                 select new { origin = o, distance = o.Distance(destination) })
                                .Select(c => new Result
                                {
                                    DestinationId = destination.Id,
                                    JourneyBreakDown = JourneyBreakDown.CrowFly,
                                    OriginId = c.origin.Id,
                                    SavePath = false,
                                    TotalJourneyDistance = (float)c.distance,
                                    TotalJourneyTime = (float)Math.Round(c.distance / (_cp.WalkSpeed * 60), 2),
                                }));
                PointMap.Memory.Memory.ReEvaluateWorkingSet();
            }, cancellationToken);
            // Results are grouped by origin, and only the MaxNumberOfDestinationPerOrigin quickest
            // per origin are kept. This query is deferred over the filled list.
            _results = from g in result.GroupBy(row => row.OriginId)
                       from row in g.OrderBy(row => row.TotalJourneyTime).Take(_cp.MaxNumberOfDestinationPerOrigin)
                       select row;
        }

        /// <summary>
        /// Runs on the worker thread without a token. Any exception thrown here, including the CSV
        /// check, reaches WorkerRunWorkerCompleted as e.Error.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            if (_cp.SaveAsCSVOnly && !new FileInfo(_cp.SaveAsCSVPath).CanWriteToFile())
                throw new Exception("Can not write to [" + _cp.SaveAsCSVPath + "]");
            switch (_cp.AccessibilityType)
            {
                case AccessibilityType.Walk:
                case AccessibilityType.Cycle:
                case AccessibilityType.Car:
                    CalculateRoad();
                    break;
                case AccessibilityType.PublicTransport:
                case AccessibilityType.PublicTransportV2:
                    CalculatePt();
                    break;
                case AccessibilityType.CrowFly:
                    CalculateCrowFly();
                    break;
            }
            // Unlike the token path, this only sorts. ReturnAccessibleResultOnly is applied later,
            // in WorkerRunWorkerCompleted.
            _results = _results.OrderBy(r => r.OriginId).ThenBy(r => r.DestinationId);
            e.Result = _results;
        }

        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // An error from DoWork is rethrown from this handler, and Completed is not raised.
            if (e.Error != null)
            {
                throw e.Error;
            }
            else if (null == e.Result || Completed == null)
            {
                // With no Completed subscriber the results are dropped and Progress is not set to
                // 100.
                return;
            }
            Progress = new ProgressNotifierParams { PercentProgress = 100 };
            var results = (IEnumerable<Result>)e.Result;
            results = _cp.ReturnAccessibleResultOnly
                          ? from r in results
                            where !r.TotalJourneyTime.IsApproximatelyEquals(_cp.IgnoreValue)
                            select r
                          : results;
            var args = new CalculationCompletedArgs(results)
            {
                NumberOfUsagesOfServices = PTMultipleDestinationDijkstra.NumberOfUsagesOfServices,
            };
            Completed(this, args);
        }

        private void WorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Forwards worker progress without arguments. The data is already in Progress, set by
            // NotifyProgress before ReportProgress.
            ProgressChanged?.Invoke(this, EventArgs.Empty);
        }

        private void NotifyProgress(ProgressNotifierParams progress)
        {
            Progress = Progress ?? new ProgressNotifierParams();
            // A report is skipped only when step, item and percent all equal the last forwarded
            // values and the millisecond components of the stored time and now are within 50 of
            // each other. Any changed value always passes.
            if (Math.Abs(Progress.UpdateTime.Millisecond - DateTime.Now.Millisecond) <= 50
                   &&
                    progress.CurrentStepIndex == _currentStepIndex
                    && progress.CurrentItemIndex == _currentItemIndex
                    && progress.PercentProgress == _currentProgress)
                return;
            Progress.UpdateTime = DateTime.Now;
            // Progress now refers to the caller's object, so a caller that keeps mutating it, as
            // CalculateCrowFly does with its notifier, changes Progress too.
            Progress = progress;
            _currentStepIndex = progress.CurrentStepIndex;
            _currentItemIndex = progress.CurrentItemIndex;
            _currentProgress = progress.PercentProgress;
            if (_isTokenBasedCalculation)
            {
                ProgressChanged?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                _worker.ReportProgress(progress.PercentProgress, progress);
            }
        }

        /// <summary>
        /// Detaches the worker handlers and drops the references. A worker that is already running
        /// is not cancelled.
        /// </summary>
        public void Dispose()
        {
            if (_worker != null)
            {
                _worker.DoWork -= WorkerDoWork;
                _worker.ProgressChanged -= WorkerProgressChanged;
                _worker.RunWorkerCompleted -= WorkerRunWorkerCompleted;
                _worker = null;
            }
            _cp = null;
            _results = null;
        }
    }
}
