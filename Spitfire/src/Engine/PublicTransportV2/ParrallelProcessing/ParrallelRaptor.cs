using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privora.IO.Contract.CIF.Lite;
using Spitfire.Contract;
using Spitfire.Contract.Model.ShortestPathFinder;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2.ResultHandlers;
using Spitfire.Engine.PublicTransportV2.Raptor;


namespace Spitfire.Engine.PublicTransportV2.ParrallelProcessing
{
	/// <summary>
	///     Contains run method for Raptor algorithm
	/// </summary>
	internal class ParrallelRaptor
	{
		/// <summary>
		///     Preprocessed classes and data for Public Transport for faster execution
		/// </summary>
		private readonly SharedContext _sharedContext;

		/// <summary>
		/// May be null; it is invoked inside the lock, so progress callbacks never run at the same
		/// time.
		/// </summary>
		private readonly RaptorProgressEventHandler _progressHandler;
		private readonly object _lock = new object();
		private readonly ParallelOptions _config;
		/// <summary>
		/// Not read by the methods shown.
		/// </summary>
		private readonly int _takeCount;

		/// <summary>
		///     It creates analyser for Public Transport using RAPTOR algorithm
		/// </summary>
		/// <param name="context">Shared context for threads containing all needed available data</param>
		/// <param name="progressHandler">Progress handler</param>
		internal ParrallelRaptor(SharedContext context, RaptorProgressEventHandler progressHandler)
		{
			_takeCount = Environment.ProcessorCount;
			_sharedContext = context;
			_progressHandler = progressHandler;
			_config = new ParallelOptions
			{
				MaxDegreeOfParallelism = Environment.ProcessorCount
			};
		}

		/// <summary>
		///     The RAPTOR algorithm computes all non-dominated journeys with respect to arrival time and number of journey legs in
		///     one scan
		///     of all routes. A scan returns all non-dominated journeys with exactly k legs
		/// </summary>
		/// <param name="sources">Sources to search from</param>
		/// <param name="targets">Targets to search to</param>
		/// <param name="departureTime">Departure time</param>
		/// <param name="maxInterchange">Maximum number of interchanges for search (k)</param>
		/// <param name="maxJourneyTime">Maximum number of total time for journey between source and target</param>
		/// <param name="interchangePenalty">Interchange penalty</param>
		/// <param name="cancellationToken">Cancel execution safely if asked</param>
		/// <param name="savePath">Should we save journey path</param>
		/// <param name="maxWaitingTime">Maximum waiting time in between the trips</param>
		/// <param name="odMatched">Forbidden directions between source and targets</param>
		internal Dictionary<int, RaptorResult> Execute(List<Stop> sources, List<Stop> targets, float departureTime,
			int maxInterchange, int? maxJourneyTime, int? interchangePenalty, CancellationToken cancellationToken,
			bool savePath, int? maxWaitingTime, IReadOnlyDictionary<int, HashSet<int>> odMatched)
		{
			var finalResult = new Dictionary<int, RaptorResult>();

			// Keep track of the number of tasks that have been completed so far
			var completed = 0;
			// Taken before the origin-destination filter, so when sources are filtered out
			// progress may end below 100 percent.
			var total = sources.Count;
			// Do the calculation using Forward Raptor on specific sources
			if (odMatched != null)
			{
				// Only sources that have an entry in odMatched are kept; the others get no result
				// entry.
				sources = sources.Where(x => odMatched.ContainsKey(x.StopId)).ToList();
			}

			var loopResult = Parallel.ForEach(sources,
				_config,
				(source, loopState) =>
				{
					var localTargets = targets;
					if (odMatched != null)
					{
						// Each source searches only the targets listed for it in odMatched.
						localTargets = localTargets.Where(x => odMatched[source.StopId].Contains(x.StopId)).ToList();
					}

					if (cancellationToken.IsCancellationRequested)
					{
						// Stop only prevents new iterations from starting; the current iteration
						// still runs its query to the end.
						loopState.Stop();
					}

					var raptor = new Raptor.Raptor(_sharedContext);

					// Do the calculation using Forward Raptor
					var result =
						raptor.Query(source, localTargets, departureTime, maxInterchange, maxJourneyTime, interchangePenalty, savePath, maxWaitingTime, default(CancellationToken));

					// Save results
					lock (_lock)
					{
						// The lock guards the shared dictionary, the completed counter and the
						// progress callback, none of which tolerate concurrent access.
						finalResult[source.StopId] = result;
						
						// Calculate the running total
						completed++;

						// Set the new progress value
						_progressHandler?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.ExecutingQueries, completed * 100f / total));
					}
				});
			// Check if completion was called, if not task was cancelled and compelete is false
			if (!loopResult.IsCompleted)
			{
				// Throws only if the loop was stopped by cancellation; otherwise the results
				// gathered so far are returned.
				cancellationToken.ThrowIfCancellationRequested();
			}

			// Return results of all calculations for each source
			return finalResult;
		}

		/// <summary>
		///     The RAPTOR algorithm computes all non-dominated journeys with respect to arrival time and number of journey legs in
		///     one scan
		///     of all routes. A scan returns all non-dominated journeys with exactly k legs
		/// </summary>
		/// <param name="sources">Sources to search from</param>
		/// <param name="targets">Targets to search to</param>
		/// <param name="arrivalTime">Departure time</param>
		/// <param name="maxInterchange">Maximum number of interchanges for search (k)</param>
		/// <param name="maxJourneyTime">Maximum number of total time for journey between source and target</param>
		/// <param name="interchangePenalty">Interchange penalty</param>
		/// <param name="cancellationToken">Cancel execution safely if asked</param>
		/// <param name="savePath">Should we save journey path</param>
		/// <param name="maxWaitingTime">Maximum waiting time in between the trips</param>
		/// <param name="odMatched">Forbidden directions between source and targets</param>
		internal Dictionary<int, RaptorResult> ExecuteBackward(List<Stop> sources, List<Stop> targets, float arrivalTime,
			int maxInterchange, int? maxJourneyTime, int? interchangePenalty, CancellationToken cancellationToken,
			bool savePath, int? maxWaitingTime, IReadOnlyDictionary<int, HashSet<int>> odMatched)
		{
			// Final result that contains results for each source
			var finalResult = new Dictionary<int, RaptorResult>();

			// Keep track of the number of tasks that have been completed so far
			var completed = 0;
			// Taken before the origin-destination filter, so progress may end below 100 percent
			// when targets are filtered out.
			var total = targets.Count;
			
			// Do the calculation using backward Raptor on specific targets
			if (odMatched != null)
			{
				targets = targets.Where(x => odMatched.ContainsKey(x.StopId)).ToList();
			}

			// Compute calculations in parallel
			var loopResult = Parallel.ForEach(targets,
				_config,
				(target, loopState) =>
				{
					// Stop execution if cancellation token arrived
					if (cancellationToken.IsCancellationRequested)
					{
						// The current iteration continues; the token given to the query makes it
						// stop itself by throwing.
						loopState.Stop();
					}
					var localSources = sources;

					if (odMatched != null)
					{
						localSources = localSources.Where(x => odMatched[target.StopId].Contains(x.StopId)).ToList();
					}
					
					// A cancelled query ends the loop quietly here, and the check after the loop
					// then throws on the caller's thread.
					try
					{
						var backwardRaptor = new BackwardRaptor(_sharedContext);
						// Do the calculation using backward Raptor
						var result = backwardRaptor.BackwardQuery(
							localSources, 
							target, 
							arrivalTime, 
							maxInterchange, 
							maxJourneyTime, 
							interchangePenalty, 
							cancellationToken, 
							savePath,
							maxWaitingTime);

						// Save results
						lock (_lock)
						{
							finalResult[target.StopId] = result;

							// Calculate the running total
							completed++;

							// Set the new progress value
							_progressHandler?.Invoke(new RaptorProgressEventArgs(RaptorStagesEnum.ExecutingQueries, completed * 100f / total));
						}
					}
					catch (OperationCanceledException)
					{
						// Stop loop if any of the tasks threw exception - cancelation exception is the reason thrown

						loopState.Stop();
					}
				});

			// Check if completion was called, if not task was cancelled and compelete is false
			if (!loopResult.IsCompleted)
			{
				cancellationToken.ThrowIfCancellationRequested();
			}

			// Return results of all calculations for each target
			return finalResult;
		}
	}
}
