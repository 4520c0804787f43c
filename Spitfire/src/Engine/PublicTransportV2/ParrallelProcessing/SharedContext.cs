/*
 * Packs stop, trip and walking-time data plus a routes handler built from the trips into one
 * read-only struct, which each parallel query gets as its shared source.
 */
using System.Collections.Generic;
using Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2;

namespace Spitfire.Engine.PublicTransportV2.ParrallelProcessing
{
	/// <summary>
	/// Contains prepared collections from Public Transport database
	/// </summary>
	internal readonly struct SharedContext
	{
		internal SharedContext(StopsHandler stopsHandler, TripsHandler tripsHandler, Dictionary<int, Dictionary<int, float>> walkingTimes)
		{
			_stopsHandler = stopsHandler;
			_tripsHandler = tripsHandler;
			_walkingTimes = walkingTimes;
			// The routes handler is built once here from the same trips, so every query uses one
			// shared instance.
			_routesHandler = new RoutesHandler(tripsHandler);
		}
		internal readonly StopsHandler _stopsHandler;
		internal readonly TripsHandler _tripsHandler;
		/// <summary>
		/// Keyed by stop id, then by reachable stop id, with the walking time in minutes.
		/// </summary>
		internal readonly Dictionary<int, Dictionary<int, float>> _walkingTimes;
		internal readonly RoutesHandler _routesHandler;
	}
}
