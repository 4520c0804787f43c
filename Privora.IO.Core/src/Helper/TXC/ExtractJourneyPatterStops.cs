/*
 * Groups the distinct stop locations of every journey pattern by pattern Id and direction, then
 * keeps a reduced set of these stop lists for each direction. Within a direction the longest list
 * is always kept. Each other list is passed to ListPatternFinder together with the lists kept so
 * far, and is added only when the finder returns more patterns than there are kept lists.
 */
using Privora.IO.Contract;
using Privora.IO.Core.Helper.TXCToCIF;
using System;
using System.Collections.Generic;
using System.Linq;
using PointMap.PatternFinder;
using PointMap.Service.PatternFinder;

namespace Privora.IO.Core.Helper.TXC
{
    public class ExtractJourneyPatterStops
    {
        public static Dictionary<KeyValuePair<string, string>, List<string>> FindStopsByJourneyPattern(TransXChange txc)
        {
            // Keyed by the pair (journey pattern Id, Direction), so Add throws if two patterns
            // share both values.
            var qsStopsByJourneyPattern = new Dictionary<KeyValuePair<string, string>, List<string>>();
            foreach (var service in txc.Services)
            {
                foreach (var standardServic in service.StandardServices)
                {
                    foreach (var jp in standardServic.JourneyPatterns)
                    {
                        // A fixed start time of 1900-01-01 and no dead runs are passed, because
                        // only the locations of the returned stops are used, with repeats removed.
                        var qsStops = QSConverter.SetStops(startingTime: new DateTime(1900, 01, 01), jp: jp, startDeadRun: null, endDeadRun: null,
                            jps: txc.JourneyPatternSections);
                        qsStopsByJourneyPattern.Add(new KeyValuePair<string, string>(jp.Id, jp.Direction), qsStops.Select(s => s.Location).Distinct().ToList());
                    }
                }
            }

            var result = new Dictionary<KeyValuePair<string, string>, List<string>>();

            foreach (var direction in qsStopsByJourneyPattern.Select(e => e.Key.Value).Distinct())
            {
                    // The index is shared by every candidate of the direction and is never reset,
                    // so keys are unique within one Find call but do not start at zero after the
                    // first candidate.
                    var index = 0;
                // The longest stop list comes first and becomes the first kept entry; lists of
                // equal length keep their earlier order.
                var jps = qsStopsByJourneyPattern.Where(r => r.Key.Value == direction).OrderByDescending(r => r.Value.Count).ToArray();
                result.Add(jps.First().Key, jps.First().Value);
                    foreach (var jp in jps.Skip(1))
                    {
                    var patternFinder = new ListPatternFinder();
                    // Each kept entry of this direction is mapped to its own stops.
                    var kept = result.Where(e => e.Key.Value == direction).ToList();
                    var keyValues = kept.ToDictionary(e => index++, e => e.Value);
                    keyValues.Add(index++, jp.Value);
                    var patterns = patternFinder.Find(
                        lists: keyValues, type: TypeOfPatternFinder.UseMembersAsPattern);
                    // A result of more patterns than are kept is taken to mean the candidate
                    // differs from what is kept, so it is added.
                    if (patterns.Patterns.Count > kept.Count)
                    {
                        result.Add(jp.Key, jp.Value);
                    }
                }
            }
            // Each direction present in the input contributes at least its longest stop list.
            return result;
        }
    }
}
