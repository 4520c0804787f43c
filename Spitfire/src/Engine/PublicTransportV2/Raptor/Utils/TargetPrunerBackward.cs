using System;
using System.Collections.Generic;
using System.Linq;
using Spitfire.Contract.Model.Raptor;

namespace Spitfire.Engine.PublicTransportV2.Raptor.Utils
{
	/// <summary>
	/// Contains logic of pruning for Backward Raptor
	/// </summary>
	internal class TargetPrunerBackward : ITargetPruner
	{
		private readonly float _maxDepartureTime;
		private readonly HashSet<int> _targetIDs;
		/// <summary>
		/// Starts at +infinity and only decreases, since in the backward search the earliest
		/// departure over the reached targets is the bound.
		/// </summary>
		private float _latestArrival;

		/// <summary>
		/// Creates Target pruner for Backward Raptor
		/// </summary>
		/// <param name="targetStopIds">Target stops of the Raptor algorithm</param>
		/// <param name="maxDepartureTime">Max departure time in raptor algorithm from source</param>
		internal TargetPrunerBackward(IEnumerable<int> targetStopIds, float maxDepartureTime)
		{
			_maxDepartureTime = maxDepartureTime;

			// Empty target set indicates multi target Raptor
			_targetIDs = new HashSet<int>(targetStopIds);
			_latestArrival = float.PositiveInfinity;
		}
		// --------------------------------------------------------------------
		/// <inheritdoc cref="ITargetPruner.UpdateTargetArrival"/>
		public void UpdateTargetArrival(int stopId, float arrivalTime)
		{
			if (_targetIDs.Contains(stopId))
			{
				// Each target counts only once, when it is first reached; later improvements at
				// the same stop do not change the bound.
				_targetIDs.Remove(stopId);

				if (_latestArrival > arrivalTime)
				{
					_latestArrival = arrivalTime;
				}
			}
		}

		// --------------------------------------------------------------------
		/// <inheritdoc cref="ITargetPruner.CanBePruned"/>
		public bool CanBePruned(float newArrivalTime, float bestArrivalStop)
		{
			// If arrival is before min departure time, this branch can't be pruned because there is max limit on departure
			if (newArrivalTime < _maxDepartureTime)
			{
				// Times before the departure limit are always rejected, so such branches are never
				// expanded.
				return false;
			}

			// A bound is used only after all targets have been reached; until then only the stop's
			// own best time limits expansion.
			var target = _targetIDs.Count == 0 ? _latestArrival : float.NegativeInfinity;

			// Is new arrival time better than current one, if so, it is worth to stop propagading, since it can't improve the result
			if (newArrivalTime > Math.Max(target, bestArrivalStop))
			{
				return true;
			}

			// If one of the targets can still be reached, we can't prune it
			return false;
		}
	}
}
