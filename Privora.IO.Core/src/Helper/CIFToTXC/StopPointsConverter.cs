/*
 * Builds the TransXChange stop point block from the NaPTAN stop dictionary, with one annotated
 * reference per entry keyed by stop code; the StopPoints list stays empty here.
 */
using Privora.IO.Contract;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.CIFToTXC
{
    public static class StopPointsConverter
    {
        public static Privora.IO.Contract.StopPoint FillStopPoints(Dictionary<string, NaPTANStop> stops)
        {
            var stopPoint = new Contract.StopPoint
            {
                StopPoints = new List<StopPointsStopPoint>(),
                AnnotatedStopPointRef = new List<StopPointsAnnotatedStopPointRef>()
            };

            // An empty dictionary leaves both lists empty.
            if (stops.Any())
            {
                stopPoint.AnnotatedStopPointRef.AddRange(
                    stops.Select(stop => new StopPointsAnnotatedStopPointRef
                    {
                        StopPointRef = stop.Key,
                        LocalityName = string.IsNullOrEmpty(stop.Value.NatGazLocality) ? null : stop.Value.NatGazLocality,
                        LocalityQualifier = string.IsNullOrEmpty(stop.Value.ParentLocality) ? string.IsNullOrEmpty(stop.Value.NatGazLocality) ? null : stop.Value.NatGazLocality : stop.Value.ParentLocality,
                        CommonName = stop.Value.CommonName

                    }).ToList());
            }
            return stopPoint;
        }
    }
}
