/*
 * Finds origin-destination pairs that lie too far apart by checking every origin against every
 * destination.
 */
using System.Collections.Generic;
using Privora.IO.Core.Extensions;
using PointMap.Geometry;
using System.Threading;

namespace Spitfire.Engine.PublicTransportV2.ResultHandlers
{
    internal class Filters
    {
        /// <summary>
        /// Lists id pairs strictly farther apart than maxDistance, so pairs at exactly that
        /// distance are left out. The work grows with origins times destinations.
        /// </summary>
        internal static List<(int, int)> MaxODDistance(List<PrivoraPoint> origins, List<PrivoraPoint> destinations, double maxDistance, CancellationToken cancellationToken = default)
        {
            List<(int, int)> res = new List<(int, int)>();
            foreach (var origin in origins.WithCancellation(cancellationToken))
            {
                foreach (var destination in destinations.WithCancellation(cancellationToken))
                {
                    if (origin.Distance(destination) > maxDistance) { res.Add((origin.Id, destination.Id)); }
                }
            }
            return res;
        }
    }
}
