/*
 * Turns GTFS fare attributes and fare rules into fare tickets on route headers, each ticket
 * holding priced origin-to-destination stop pairs. ReadFares picks the rules that apply to each
 * route, AddFaresToRoute builds the stop pairs for each fare id and filters them by zone through
 * GetListOfAcceptableStops, and AddOrUpdateTickets files the pairs under tickets. The ticket and
 * pair lookups and both id counters are instance state, so they persist across all routes and
 * calls on one reader, which is what lets fares with the same ticket name on one route merge.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Contract.Model.Fare;
using GTFS.Entities;
using PointMap;

#endregion

namespace Privora.IO.Core.Helper.GTFSToPTNetwork
{
    public class GTFSFareReader : GTFSReaderBase, IGTFSFareReader
    {
        private readonly Dictionary<string, FareAttribute> _fareAttributesDictionary;
        /// <summary>
        /// Keyed by route header id, ticket name, origin stop id and destination stop id, so each
        /// stop pair appears at most once per ticket.
        /// </summary>
        private readonly Dictionary<(int, string, int, int), DestinationCombination> _destinationCombinationsDictionary = new Dictionary<(int, string, int, int), DestinationCombination>();
        /// <summary>
        /// Keyed by route header id and ticket name; the name is the grouping part of the fare id
        /// when it has one.
        /// </summary>
        private readonly Dictionary<(int RouteHeaderId, string fareName), FareTicket> _routeTicketNameDictionary = new Dictionary<(int, string), FareTicket>();
        private readonly Dictionary<string, List<FareRule>> _fareRulesDictionary;
        /// <summary>
        /// Shared by every route, so the first ticket gets id 1 and later ones keep counting
        /// upward.
        /// </summary>
        private int _fareTicketId;
        private int _combinationId;

        public GTFSFareReader(GTFSReaderData gtfsReaderData) : base(gtfsReaderData)
        {
            _fareAttributesDictionary = GtfsFeed.FareAttributes.ToDictionary(f => f.FareId, f => f);
            // Rules are grouped by route id; an empty route id becomes its own group, which
            // ReadFares applies to every route.
            _fareRulesDictionary = GtfsFeed.FareRules.GroupBy(f => f.RouteId, f => f).ToDictionary(l => l.Key, l => l.ToList());
            _fareTicketId = 0;
            _combinationId = 0;
        }

        public IList<string> Logs { get; set; }

        public void ReadFares(IList<RouteHeader> routeHeaders)
        {
            // With no rules and a single fare attribute, that fare is applied to every route
            // through a synthetic rule with no zones, so every stop pair is priced.
            if (_fareRulesDictionary.Count == 0 && _fareAttributesDictionary.Count == 1)
            {
                foreach (var routeHeader in routeHeaders)
                {
                    FareRule generatedFareRule = new FareRule { FareId = GtfsFeed.FareAttributes.First().FareId };
                    AddFaresToRoute(new List<FareRule> { generatedFareRule }, routeHeader);
                }
            }
            else
            {
                // Routes are matched to rules by Code, so several route headers sharing a code all
                // receive that rule group.
                Dictionary<string, List<RouteHeader>> routeIdDictionaries = routeHeaders.GroupBy(r => r.Code).ToDictionary(r => r.Key, r => r.ToList());

                foreach(var fareRuleKvp in _fareRulesDictionary)
                {
                    if (string.IsNullOrEmpty(fareRuleKvp.Key))
                    {
                        //No route id, applies to all routes
                        foreach (var routeHeader in routeHeaders)
                        {
                            AddFaresToRoute(fareRuleKvp.Value, routeHeader);
                        }
                        continue;
                    }
                    if (routeIdDictionaries.ContainsKey(fareRuleKvp.Key))
                    {
                        foreach (var routeHeader in routeIdDictionaries[fareRuleKvp.Key])
                        {
                            AddFaresToRoute(fareRuleKvp.Value, routeHeader);
                        }
                    }
                }
            }
        }

        private void AddFaresToRoute(List<FareRule> fareRules, RouteHeader routeHeader)
        {
            // Duplicate stops are dropped and stop order is kept, because the pair loop below
            // treats order as the direction of travel.
            var stops = routeHeader.RouteStops.DistinctBy(s => s.StopId).ToList();
            var fareAttributes = fareRules.GroupBy(f => f.FareId);
            foreach (var fareGroup in fareAttributes)
            {
                var fareAttribute = _fareAttributesDictionary[fareGroup.Key];
                // A fare tied to an agency only applies to routes run by that operator; a fare
                // with no agency applies to every route.
                if (!string.IsNullOrEmpty(fareAttribute.AgencyId) && fareAttribute.AgencyId != routeHeader.Service.OperatorId)
                {
                    continue;
                }
                float price;
                // A price that cannot be parsed drops the whole fare for this route instead of
                // failing the read.
                if (!float.TryParse(fareAttribute.Price, out price))
                {
                    continue;
                }

                // Capacity n(n-1)/2 is the count of forward pairs; 4 stops give 6 pairs.
                List<DestinationCombination> destinationCombinations = new List<DestinationCombination>((stops.Count * (stops.Count - 1))/2);
                // Null means no rule in the group restricts zones.
                var fareZones = GetListOfAcceptableStops(fareGroup.ToList(), stops);
                for (int i = 0; i < stops.Count - 1; i++)
                {
                    for (int j = i + 1; j < stops.Count; j++)
                    {
                        var destinationCombination = new DestinationCombination
                        {
                            OriginStop = stops[i],
                            DestinationStop = stops[j],

                        };
                        // Only pairs with the origin earlier in the stop order are checked, so a
                        // zone rule allowing only the reverse direction prices nothing.
                        if(fareZones == null || fareZones.Contains((destinationCombination.OriginStop.StopId, destinationCombination.DestinationStop.StopId)))
                        {
                            destinationCombination.Price = price;
                            destinationCombinations.Add(destinationCombination);
                        }
                    }
                }

                if (destinationCombinations.Any())
                {
                    AddOrUpdateTickets(routeHeader, fareAttribute.FareId, fareAttribute.CurrencyType, destinationCombinations);
                }
            }
        }

        private HashSet<(int, int)> GetListOfAcceptableStops(List<FareRule> fareRulesOfSameFareId, List<RouteStop> stops)
        {
            // One rule in the group without origin and destination makes the fare valid
            // everywhere, overriding any zone rules beside it.
            if (fareRulesOfSameFareId.Any(f => string.IsNullOrEmpty(f.OriginId) && string.IsNullOrEmpty(f.DestinationId)))
            {
                return null;
            }
            HashSet<(int, int)> odCombinations = new HashSet<(int, int)>(stops.Count * stops.Count);

            fareRulesOfSameFareId.ForEach(fareRule =>
            {
                List<int> fareOriginStops = new List<int>();
                List<int> fareDestinationStops = new List<int>();
                List<int> foundStops = stops.Select(s => s.StopId).ToList();
                if (string.IsNullOrEmpty(fareRule.OriginId))
                {
                    fareOriginStops.AddRange(foundStops);
                }
                else if (GTFSReaderData.StopZoneIds.ContainsKey(fareRule.OriginId))
                {
                    // An empty origin id means every stop; a zone id unknown to StopZoneIds leaves
                    // the list empty, so that rule adds no pairs.
                    fareOriginStops.AddRange(foundStops.Where(id => GTFSReaderData.StopZoneIds[fareRule.OriginId].Contains(id)));
                }
                if (string.IsNullOrEmpty(fareRule.DestinationId))
                {
                    fareDestinationStops.AddRange(foundStops);
                }
                else if (GTFSReaderData.StopZoneIds.ContainsKey(fareRule.DestinationId))
                {
                    fareDestinationStops.AddRange(foundStops.Where(id => GTFSReaderData.StopZoneIds[fareRule.DestinationId].Contains(id)));
                }

                // Example: stops 1, 2, 3, zone A holding 1 and 2, zone B holding 3; a rule from A
                // to B adds (1,3) and (2,3).
                foreach (var originStop in fareOriginStops)
                {
                    foreach (var destinationStop in fareDestinationStops)
                    {
                        odCombinations.Add((originStop, destinationStop));
                    }
                }
            });

            return odCombinations;
        }

        private void AddOrUpdateTickets(RouteHeader routeHeader, string fareName, string currency, List<DestinationCombination> destinationCombinations)
        {
            // A fare id such as "F1@&Day" yields ticket name "Day", so fares sharing that suffix
            // on one route share one ticket; "F1" stays "F1".
            var fareNameSplitted = fareName.Split(new[] { "@&" }, StringSplitOptions.None);
            var grouping = fareNameSplitted.Length > 1 ? fareNameSplitted[1] : string.Empty;
            fareName = string.IsNullOrEmpty(grouping) ? fareName : grouping;
            // A second fare of the same group, or the same fare again, on the same route merges
            // into the existing ticket.
            if (_routeTicketNameDictionary.TryGetValue((routeHeader.RouteHeaderId, fareName), out var fareTicket))
            {
                destinationCombinations.ForEach(c =>
                {
                    // Every incoming pair consumes an id, even when it is merged into an existing
                    // pair and discarded.
                    c.CombinationId = ++_combinationId;
                    c.FareTicket = fareTicket;
                    var fareKey = (routeHeader.RouteHeaderId, fareName, c.OriginStop.StopId, c.DestinationStop.StopId);
                    if (_destinationCombinationsDictionary.ContainsKey(fareKey))
                    {
                        // For a pair already on the ticket, the lower price wins: 2.5 and 2.0 give
                        // 2.0; a missing price counts as uint.MaxValue so the other price is kept.
                        _destinationCombinationsDictionary[fareKey].Price = System.Math.Min(_destinationCombinationsDictionary[fareKey].Price ?? uint.MaxValue, c.Price ?? uint.MaxValue);
                    }
                    else
                    {
                        fareTicket.DestinationCombinations.Add(c);
                        _destinationCombinationsDictionary.Add(fareKey, c);
                    }
                });
            }
            else
            {
                // The ticket takes the incoming list itself as its pairs, so later merges add to
                // that same list.
                fareTicket = new FareTicket
                {
                    RouteHeader = routeHeader,
                    FareTicketId = ++_fareTicketId,
                    Name = fareName,
                    CurrencyType = currency,
                    DestinationCombinations = destinationCombinations
                };
                destinationCombinations.ForEach(c =>
                {
                    c.CombinationId = ++_combinationId;
                    c.FareTicket = fareTicket;

                    // Keys cannot collide here because the stops are distinct and the route and
                    // name pair is new.
                    _destinationCombinationsDictionary.Add((routeHeader.RouteHeaderId, fareName, c.OriginStop.StopId, c.DestinationStop.StopId), c);
                });
                // Registered in the lookup only after the ticket is built, so later fares with the
                // same name on this route merge into it.
                routeHeader.UserTickets.Add(fareTicket);
                // Registered only after the first ticket is built, so later fares with the same
                // group or id merge into it.
                _routeTicketNameDictionary.Add((routeHeader.RouteHeaderId, fareName), fareTicket);
            }
                
        }
    }
}
