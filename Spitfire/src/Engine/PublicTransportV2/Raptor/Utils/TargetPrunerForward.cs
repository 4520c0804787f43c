using System;
using System.Collections.Generic;
using System.Linq;
using Spitfire.Contract.Model.Raptor;

namespace Spitfire.Engine.PublicTransportV2.Raptor.Utils
{
	/// <summary>
	/// Contains logic of target pruner of Forward Raptor
	/// </summary>
	internal class TargetPrunerForward : ITargetPruner
	{
		private readonly float _maxArrivalTime;
		private readonly HashSet<int> _targetIDs;
		/// <summary>
		/// Starts at -infinity and only increases, holding the latest arrival over the targets
		/// reached so far.
		/// </summary>
		private float _latestArrival;

		/// <summary>
		/// Creates target pruner for Forward Raptor
		/// </summary>
		/// <param name="targetStopIds">Target stops of Raptor algorithm</param>
		/// <param name="maxArrivalTime">Max arrival time in Raptor algorithm from source (start time)</param>
		internal TargetPrunerForward(IEnumerable<int> targetStopIds, float maxArrivalTime)
		{
			_maxArrivalTime = maxArrivalTime;

			// Empty target set indicates multi target Raptor
			_targetIDs = new HashSet<int>(targetStopIds);
			_latestArrival = float.NegativeInfinity;
		}
		// --------------------------------------------------------------------

		/// <summary>
		/// Update target final result in Forward Raptor, we update the one with the latest arrival time
		/// </summary>
		/// <inheritdoc cref="ITargetPruner.UpdateTargetArrival"/>
		public void UpdateTargetArrival(int stopId, float arrivalTime)
		{
			// Remove targets that we arrive at as multi target Raptor
			if (_targetIDs.Contains(stopId))
			{
				_targetIDs.Remove(stopId);	// Remove that the target was reached from targets to be reached
				if (_latestArrival < arrivalTime)
				{
					_latestArrival = arrivalTime;
				}
			}
		}

		// --------------------------------------------------------------------
		
		/// <summary>
		/// Can branch be pruned in McRaptor
		/// </summary>
		/// <inheritdoc cref="ITargetPruner.CanBePruned"/>
		public bool CanBePruned(float newArrivalTime, float bestArrivalStop)
		{
			// If the arrival is after max possible time to search we have to end here (prune)
			if (newArrivalTime > _maxArrivalTime)
			{
				// Arrivals after the limit are never accepted, so branches beyond the maximum time
				// stop here.
				return false;
			}

			// Determinate if target was targeted or target point (that is the difference between canBePruned BC and FC)
			// At least one of the targets should have been left as unreached to be able to target it
			var target = _targetIDs.Count == 0 ? _latestArrival : float.PositiveInfinity;

			// Is the arrival better than the previous one
			if (newArrivalTime < Math.Min(target, bestArrivalStop))
			{
				return true;
			}

			return false;
		}
	}
}
