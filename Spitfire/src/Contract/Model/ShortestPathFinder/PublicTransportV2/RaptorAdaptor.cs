using Privora.IO.Core.Extensions;
using Spitfire.Contract;
using Spitfire.Contract.Model.Raptor;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2.ResultHandlers;
using Spitfire.Engine.PublicTransportV2;
using Spitfire.Engine.PublicTransportV2.ParrallelProcessing;
using Spitfire.Engine.PublicTransportV2.ResultHandlers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privora.IO.Contract.CIF.Lite;

namespace Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2
{
    /// <summary>
    /// This class defines the multimodal raptor adaptor.
    /// </summary>
    public class RaptorAdaptor : IRaptorAdaptor
    {
        /// <summary>
        /// Raptor progress handler.
        /// </summary>
        public event RaptorProgressEventHandler ProgressNotifier;

        /// <summary>
        ///     Find the shortest paths.
        ///     Find the shortest paths that origins with a time much more than <paramref name="departureTime" />
        ///     and destinations with a time close to <paramref name="departureTime" /> .
        /// </summary>
        /// <param name="cp">The multimodal raptor calculation params.</param>
        /// <param name="departureTime">The timeline start time to search for the shortest path. (HH:mm)</param>
        /// <param name="maxJourneyTime">The maximum total journey time from origin to a destination in minutes.</param>
        /// <param name="cancellationToken">CancellationToken.</param>
        /// <param name="savePath">
        ///     An option which indicates if the software saves the shortest path for each O/D pair as legs or
        ///     not.
        ///     It should be considered that by disabling this feature, it will be not possible to visualize the shortest path.
        /// </param>
        /// <param name="maxWaitingTime">max waiting time on transfer</param>
        /// <exception cref="OutOfMemoryException">OutOfMemoryException</exception>
        /// <exception cref="OutOfMemoryException">OutOfMemoryException</exception>
        public RaptorOutput DepartAt(PTCalculationParams cp, float departureTime, int? maxJourneyTime = null,
            CancellationToken cancellationToken = new CancellationToken(),
            bool savePath = true, int? maxWaitingTime = null)
        {
            // Declared outside the try so the instances built there stay usable after it; every
            // path that leaves the try without setting them rethrows.
            PreProcessor preProcessor;
            SharedContext context;
            AugmentedStops augmentedStops;

            try
            {
                // Forward direction means trip times stay in stop order and the search runs from
                // origins towards later times.
                preProcessor = new PreProcessor(cp, TimeDirection.Forward, ProgressNotifier);
                (context, augmentedStops) = preProcessor.GenerateRoutingContext(savePath, cancellationToken);
            }
            catch (OutOfMemoryException e)
            {
                // Rewraps memory failure during network loading with a message naming that stage;
                // the original exception is kept as the inner exception.
                throw new OutOfMemoryException("There is not enough available memory to load and process the network",
                    e);
            }

            var raptorCore = new ParrallelRaptor(context, ProgressNotifier);

            Dictionary<int, RaptorResult> result;
            Dictionary<int, HashSet<int>> odMatchedOriginsIndices = null;

            var numberOfInterchanges = NumberOfInterchanges(cp);

            try
            {
                // OD matching is optional; when absent the matched dictionary stays null and every
                // origin is paired with every destination.
                if (cp.ODMatching.IsNotNullOrEmpty())
                {
                    odMatchedOriginsIndices = preProcessor.GenerateODMatchedLists(augmentedStops, context._stopsHandler,
                        cp.ODMatching,
                        cancellationToken);
                }

                var (origins, destinations) = preProcessor.GenerateODLists(augmentedStops, context._stopsHandler,
                    cancellationToken);

                // Departure time uses the HHmm float format handled by TimeUtils, for example 830
                // for 08:30.
                result = raptorCore.Execute(origins, destinations, departureTime, numberOfInterchanges, maxJourneyTime,
                    cp.InVehicleInterchangePenalty, cancellationToken, savePath: savePath, maxWaitingTime: maxWaitingTime,
                    odMatched: odMatchedOriginsIndices);
            }
            catch (OutOfMemoryException e)
            {
                throw new OutOfMemoryException("There is not enough resources to compute the solution", e);
            }

            // The report maps stop-level results back to the caller's origins and destinations
            // through the translators built in preprocessing.
            var reportAdapter = new ReportAdapter(result, context._stopsHandler, augmentedStops.OriginToStopsTranslator,
                augmentedStops.DestinationsToStopsTranslator, context._tripsHandler, cp, ProgressNotifier);

            var raptorOutput = reportAdapter.GenerateDepartAtReport(savePath, augmentedStops.AugmentedWalkTimes, odMatchedOriginsIndices, cancellationToken);

            // Distance filtering runs before the per-origin limit, so pairs too far apart never
            // take a slot among the nearest destinations.
            FilterByMaxODDistance(raptorOutput.Results, cp, cancellationToken);

            // Reassigned because the limit builds a new output rather than trimming the existing
            // results.
            raptorOutput = LimitByMaxNumberOfDestination(raptorOutput, cp, cancellationToken);

            return raptorOutput;
        }
        
        /// <summary>
        /// -1, the default, is no limit, as in the Dijkstra calculation: rounds stop when no stop improves.
        /// </summary>
        private static int NumberOfInterchanges(PTCalculationParams cp) =>
            cp.MaxNumberOfInterchanges == -1 ? int.MaxValue - 1 : cp.MaxNumberOfInterchanges;

        private void FilterByMaxODDistance(IDictionary<(int, int), ExtendedODPathItem> report,
            PTCalculationParams cp,
            CancellationToken cancellationToken = new CancellationToken())
        {
            // double.MaxValue means no distance limit, so the pair enumeration is skipped
            // entirely.
            if (cp.MaxODCrowFliesDistance == double.MaxValue)
            {
                return;
            }

            foreach (var item in Filters.MaxODDistance(cp.Origins,
                cp.Destinations,
                cp.MaxODCrowFliesDistance, cancellationToken).WithCancellation(cancellationToken))
            {
                // Removing a key that is not in the report is a no-op, so pairs that were never
                // reached need no check.
                report.Remove(item);
            }
        }

        /// <summary>
        ///     Find the shortest paths.
        ///     Find the shortest paths that destinations with a time much more than <paramref name="arrivalTime" />
        ///     and origins with a time close to <paramref name="arrivalTime" /> .
        /// </summary>
        /// <param name="cp">The multimodal raptor calculation params.</param>
        /// <param name="arrivalTime">The timeline end time to search for the shortest path. (HH:mm)</param>
        /// <param name="maxJourneyTime">The maximum total journey time from origin to a destination in minutes.</param>
        /// <param name="cancellationToken">CancellationToken.</param>
        /// <param name="savePath">
        ///     An option which indicates if the software saves the shortest path for each O/D pair as legs or
        ///     not.
        ///     It should be considered that by disabling this feature, it will be not possible to visualize the shortest path.
        /// </param>
        /// <param name="maxWaitingTime">max waiting time on transfer</param>
        /// <exception cref="OutOfMemoryException">OutOfMemoryException</exception>
        /// <exception cref="OutOfMemoryException">OutOfMemoryException</exception>
        public RaptorOutput ArriveBy(PTCalculationParams cp, float arrivalTime, int? maxJourneyTime = null,
            CancellationToken cancellationToken = new CancellationToken(),
            bool savePath = true, int? maxWaitingTime = null)
        {
            PreProcessor preProcessor;
            SharedContext context;
            AugmentedStops augmentedStops;
            try
            {
                // Backward direction reverses trip and route order during preprocessing so the
                // same search code walks back from the arrival time.
                preProcessor = new PreProcessor(cp, TimeDirection.Backward, ProgressNotifier);
                (context, augmentedStops) = preProcessor.GenerateRoutingContext(savePath, cancellationToken);
            }
            catch (OutOfMemoryException e)
            {
                throw new OutOfMemoryException("There is not enough available memory to load and process the network",
                    e);
            }

            var raptorCore = new ParrallelRaptor(context, ProgressNotifier);

            Dictionary<int, RaptorResult> result;
            Dictionary<int, HashSet<int>> odMatchedOriginsIndices = null;

            var numberOfInterchanges = NumberOfInterchanges(cp);

            try
            {
                if (cp.ODMatching.IsNotNullOrEmpty())
                {
                    // Arrive-by needs its own matched lists because origins and destinations swap
                    // roles in the backward search.
                    odMatchedOriginsIndices = preProcessor.GenerateODMatchedBackwardLists(augmentedStops,
                        context._stopsHandler, cp.ODMatching, cancellationToken);
                }

                var (origins, destinations) = preProcessor.GenerateODLists(augmentedStops, context._stopsHandler,
                    cancellationToken);

                // Here the time is the latest allowed arrival, also in HHmm form.
                result = raptorCore.ExecuteBackward(origins, destinations, arrivalTime, numberOfInterchanges,
                    maxJourneyTime, cp.InVehicleInterchangePenalty, cancellationToken, savePath: savePath, maxWaitingTime: maxWaitingTime,
                    odMatched: odMatchedOriginsIndices);
            }
            catch (OutOfMemoryException e)
            {
                throw new OutOfMemoryException("There is not enough resources to compute the solution", e);
            }

            var reportAdapter = new ReportAdapter(result, context._stopsHandler, augmentedStops.OriginToStopsTranslator,
                augmentedStops.DestinationsToStopsTranslator, context._tripsHandler, cp, ProgressNotifier);

            var raptorOutput = reportAdapter.GenerateArriveByReport(savePath, augmentedStops.AugmentedWalkTimes,
                odMatchedOriginsIndices, cancellationToken);

            // Same order as DepartAt: distance filter first, then the per-origin limit.
            FilterByMaxODDistance(raptorOutput.Results, cp, cancellationToken);

            raptorOutput = LimitByMaxNumberOfDestination(raptorOutput, cp, cancellationToken);

            return raptorOutput;
        }

        private RaptorOutput LimitByMaxNumberOfDestination(RaptorOutput raptorOutput, BaseCalculationParams cp, CancellationToken cancellationToken = new CancellationToken())
        {
            // Int32.MaxValue means unlimited, so the output is returned unchanged.
            if (cp.MaxNumberOfDestinationPerOrigin == Int32.MaxValue)
            {
                return raptorOutput;
            }

            // Keeps the N quickest destinations per origin; ties in journey time are kept in their
            // existing order because OrderBy is stable. With a limit of 2 and times 15, 10, 30 the
            // pairs at 10 and 15 remain.
            var results = raptorOutput.Results.Values
                .GroupBy(x=> x.OriginId)
                .SelectMany(x=> x.OrderBy(c=> c.TotalJourneyTime).Take(cp.MaxNumberOfDestinationPerOrigin)).WithCancellation(cancellationToken)
                .ToDictionary(extendedOdPathItem => (extendedOdPathItem.OriginId, extendedOdPathItem.DestinationId));

            return new RaptorOutput(results, raptorOutput.NumberOfServiceUsages);

        }
    }
}
