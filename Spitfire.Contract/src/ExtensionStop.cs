/*
 * Picks nearby stops or points around a location, optionally keeping only the nearest candidate in
 * each of eight arcs tested by IsInArc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PointMap;
using PointMap.Geometry;
using Privora.IO.Contract.CIF.Lite;

namespace Spitfire.Contract
{
    [Serializable()]
    public static class ExtensionStop
    {
        public static List<Stop> NeighbourPoints(this PrivoraPoint point, List<Stop> stops, double neighbourRadios, int maxNumberOfNeighbours, bool withArcFilter=true)
        {
            // Candidates must lie strictly inside the radius and are ordered nearest first.
            var neighbours = stops.Where(s => s.Distance(point) < neighbourRadios).OrderBy(s => s.Distance(point)).ToList();
            if (!withArcFilter)
                return neighbours.Take(maxNumberOfNeighbours).ToList();
            // ArcFilter returns results in arc order 1 to 8, not by distance, so Take keeps the
            // first arcs that have a stop rather than the nearest stops.
            return point.ArcFilter(neighbours).Take(maxNumberOfNeighbours).ToList();
        }

        public static List<Stop> ArcFilter(this PrivoraPoint point, List<Stop> neighbours)
        {
            var result = new List<Stop>();
            // A candidate that IsInArc accepts for more than one index is added once per such arc.
            // Empty arcs add nothing, so at most eight items are returned.
            for (var i = 1; i <= 8; i++)
            {
                var arcNeighBours = neighbours.Where(s => point.IsInArc(s, i)).ToList();
                if(arcNeighBours.Any())
                {
                    result.Add(arcNeighBours.MinBy(s => s.Distance(point)));
                }
            }
            return result;
        }
        public static List<PrivoraPoint> ArcFilter(this PrivoraPoint point, List<PrivoraPoint> neighbours)
        {
            var result = new List<PrivoraPoint>();
            for (var i = 1; i <= 8; i++)
            {
                var arcNeighBours = neighbours.Where(s => point.IsInArc(s, i)).ToList();
                if (arcNeighBours.Any())
                {
                    result.Add(arcNeighBours.MinBy(s => s.Distance(point)));
                }
            }
            return result;
        }
    }
}
