/*
 * Converts the network's stops into a StopPoint holding one annotated reference per stop, keyed by
 * stop code. The StopPoints list is created but left empty.
 */
using Privora.IO.Contract;
using Privora.IO.Contract.CIF.Lite;
using PTNetwork = Privora.IO.Contract.CIF.Lite.PTNetwork;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.PTNetworkToTXC
{
    public static class StopPointsConverter
    {
        public static StopPoint FillStopPoints(PTNetwork network)
        {
            var stopPoints = new StopPoint
            {
                StopPoints = new List<StopPointsStopPoint>(),
                AnnotatedStopPointRef = new List<StopPointsAnnotatedStopPointRef>()
            };

            // With no stops, both lists are still returned empty rather than null.
            if (network.Stops.Any())
            {
                // A null name becomes a single space, and an empty or null town leaves both
                // locality fields null.
                stopPoints.AnnotatedStopPointRef.AddRange(network.Stops.Select(stop => new StopPointsAnnotatedStopPointRef
                {
                    StopPointRef = stop.Code,
                    CommonName = stop.Name ?? " ",
                    LocalityName = string.IsNullOrEmpty(stop.Town) ? null : stop.Town,
                    LocalityQualifier = string.IsNullOrEmpty(stop.Town) ? null : stop.Town
                }).ToList());
            }

            return stopPoints;
        }
    }
}
