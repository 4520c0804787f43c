/*
 * Builds one display line per distinct route, operator and direction from vehicle journeys, naming
 * it after the first and last stops of that route's longest journey. Stop codes are resolved to
 * names through the supplied dictionary. Routes with an unresolved endpoint are dropped, and lines
 * whose text repeats an earlier one are skipped, so the output keeps first-seen order.
 */
using Privora.IO.Contract;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper
{
    public class QDGenerator
    {
        public List<QDLine> Create(List<QsVehicleJourney> journeys, Dictionary<string, string> stops)
        {
            List<QDLine> result = new List<QDLine>();

            // Taking the first journey of each group only identifies the route; the stop data
            // comes from the longest journey found below.
            foreach (QsVehicleJourney j in journeys.GroupBy(qs => new { qs.Header.RouteNumberId, qs.Header.Operator, qs.Header.RouteDirection })
                .Select(qs => qs.First()))
            {
                 int maxStopCount = journeys.Where(ms => ms.Header.RouteNumberId == j.Header.RouteNumberId && ms.Header.Operator == j.Header.Operator && ms.Header.RouteDirection == j.Header.RouteDirection).Max(ms => ms.Stops.Count);
                // When several journeys tie on the maximum, the earliest in the list wins; a
                // journey with no stops makes First() and Last() below throw.
                var maxStopJourney = journeys.FirstOrDefault(ms => ms.Header.RouteNumberId == j.Header.RouteNumberId && ms.Header.Operator == j.Header.Operator && ms.Header.RouteDirection == j.Header.RouteDirection && ms.Stops.Count == maxStopCount);

                string startLocation = maxStopJourney.Stops.First().Location;
                // Dictionary keys are unique, so this yields at most one entry.
                var startStops = stops.Where(ql => ql.Key == startLocation).ToArray();

                string endLocation = maxStopJourney.Stops.Last().Location;
                var endStops = stops.Where(ql => ql.Key == endLocation).ToArray();

                string sourceName = startStops.Any() ? startStops.First().Value : string.Empty;
                string destName = endStops.Any() ? endStops.First().Value : string.Empty;

                if (!string.IsNullOrEmpty(sourceName) && !string.IsNullOrEmpty(destName))
                {
                    // Builds a format such as "{0} - {1,-57}" for a 10-character source name,
                    // left-aligning the destination in a field so the whole line is 70 characters;
                    // names longer than 67 characters make the alignment positive, right-aligning
                    // instead.
                    string line = string.Format("{0}{1}{2}", "{0} - {1,", (67 - sourceName.Length) * -1, "}");                    
                    QDLine qd = new QDLine(maxStopJourney.Header.Operator, maxStopJourney.Header.RouteNumberId, maxStopJourney.Header.RouteDirection, string.Format(line, sourceName, destName));
                    if (result.All(d => d.Line != qd.Line))
                    {
                        result.Add(qd);
                    }
                }               
            }

            return result;
        }
    }
}
