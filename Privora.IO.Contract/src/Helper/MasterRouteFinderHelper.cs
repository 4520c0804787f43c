/*
 * Assigns master routes to the journeys of a network. It groups journeys by route number,
 * direction and operator, and passes each group's stop location lists to ListPatternFinder. It
 * then creates one MasterRoute for each pattern found. It stamps that route's id onto the journeys
 * whose lists map to the pattern, and at the end it replaces ptNetwork.MasterRoutes with the new
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PointMap.PatternFinder;
using PointMap.Service.PatternFinder;

namespace Privora.IO.Contract.Helper
{
    public class MasterRouteFinderHelper
    {
        public static void SetMasterRoutesForPtNetworkJourneys(PTNetwork ptNetwork)
        {
            var masterRoutes = new List<MasterRoute>();
            // The ids run across all groups, starting at 1. For example, 2 patterns in the first
            // group and 3 in the second give ids 1 to 5.
            var masterrouteId = 1;

            var listsForPatternFinder = ptNetwork.Journeys
                .GroupBy(j => new
                {
                    j.Header.RouteNumberId,
                    j.Header.RouteDirection,
                    j.Header.Operator
                })
                .Select(grp => new
                {
                    grp.Key.RouteNumberId,
                    grp.Key.RouteDirection,
                    grp.Key.Operator,
                    count = grp.Count(),
                    JList = grp.ToList()
                })
                .ToList();

            ListPatternFinder listPatternFinder = new ListPatternFinder();
            foreach (var perList in listsForPatternFinder)
            {
                // Keys are journey Ids, so two journeys with the same Id in one group make
                // ToDictionary throw ArgumentException.
                var jli = perList.JList.ToDictionary(j => j.Id,
                         j => j.Stops.Select(s => s.Location).ToList());

                PatternFinderResult patternFinderResult = listPatternFinder.Find(jli, TypeOfPatternFinder.UseMembersAsPattern);

                foreach (var patt in patternFinderResult.Patterns)
                {
                    var masterRoute = new MasterRoute
                    {
                        Id = masterrouteId,
                        Stops = patt.Value
                    };

                    // ListToPatternMapper maps each journey Id to a pattern key. Here that mapping
                    // is filtered back to the journey Ids that belong to this pattern.
                    var listsInThisPattern =
                        patternFinderResult.ListToPatternMapper.Where(p => p.Value == patt.Key).Select(p => p.Key);

                    // Only journeys in the current group are updated, so a journey gets the id of
                    // a pattern found from its own route, direction and operator.
                    perList.JList.Where(j => listsInThisPattern.Contains(j.Id))
                        .ToList()
                        .ForEach(j => j.MasterRouteIdRef = masterrouteId);

                    masterRoutes.Add(masterRoute);
                    masterrouteId++;
                }
            }

            // Any master routes already on the network are discarded and replaced by the new list.
            ptNetwork.MasterRoutes = masterRoutes;
        }
    }
}
