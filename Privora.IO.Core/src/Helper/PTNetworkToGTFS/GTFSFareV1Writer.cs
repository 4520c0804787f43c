/*
 * Turns each route's user tickets into GTFS v1 fare attributes and fare rules. For each ticket,
 * the combinations that have a price are grouped by price. A ticket with one price that lists
 * every stop pair gets a single route-wide rule; otherwise each priced origin-destination pair
 * gets its own rule. Each price group gets a fare attribute whose id joins a running counter and
 * the ticket name with Delimiter. Route ids come from RouteHeaderIdToRouteId, which
 * GTFSRouteWriter.WriteRoutes fills, so routes must be written first.
 */
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Contract.Model.Fare;
using Privora.IO.Core.Helper.PTNetworkToGTFS.Contracts;
using GTFS.Entities;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    /// <summary>
    /// Writes the "v1" fares
    /// </summary>
    public class GTFSFareV1Writer : IGTFSFareV1Writer
    {
        /// <summary>
        /// Separates the numeric counter from the ticket name in fare ids; for example, counter 3
        /// and ticket "Adult" give "3@&amp;Adult".
        /// </summary>
        public const string Delimiter = "@&";

        public (IList<FareAttribute> FareAttributes, IList<FareRule> FareRules) GetFares(GTFSWriterData gtfsWriterData)
        {
            var result = new List<FareAttribute>();
            var fareRules = new List<FareRule>();
            var fareCodeFareAttribute = new Dictionary<string, FareAttribute>();
            // This counter is shared across all routes and tickets and is incremented after each
            // new attribute, so fare ids are unique across the whole network.
            var fareId = 1;

            foreach (var routeHeader in gtfsWriterData.PTNetwork.RouteHeaders)
            {
                foreach (FareTicket ticket in routeHeader.UserTickets)
                {
                    var ticketCode = ticket.Name;
                    // Combinations with no price are dropped before grouping, so they get neither
                    // a rule nor an attribute.
                    var destinationCombinations = ticket.DestinationCombinations
                        .Where(d => d.Price.HasValue)
                        .GroupBy(d => d.Price)
                        .ToList();

                    var numOfStops = routeHeader.RouteStops.Count;
                    // This is the number of unordered stop pairs: with 4 stops, 4 * 3 / 2 = 6. The
                    // check below compares it with the count of all combinations, priced or not.
                    var totalCombinations = numOfStops * (numOfStops - 1) / 2;
                    // The ticket applies to the whole route only when every pair is listed and all
                    // priced pairs share one price.
                    if (destinationCombinations.Count == 1 && ticket.DestinationCombinations.Count == totalCombinations)
                    {
                        foreach (var destinationCombination in destinationCombinations)
                        {
                            var price = destinationCombination.Key;

                            // A null origin and destination make the rule apply to any trip on the
                            // route.
                            fareRules.Add(
                                new FareRule
                                {
                                    FareId = $"{fareId}{Delimiter}{ticketCode}",
                                    OriginId = null,
                                    DestinationId = null,
                                    RouteId = gtfsWriterData.RouteHeaderIdToRouteId[routeHeader.RouteHeaderId]
                                });

                            if (!fareCodeFareAttribute.ContainsKey($"{fareId}{Delimiter}{ticketCode}"))
                            {
                                var fareAttribute = new FareAttribute
                                {
                                    FareId = $"{fareId}{Delimiter}{ticketCode}",
                                    AgencyId = routeHeader.Service.OperatorId,
                                    CurrencyType = ticket.CurrencyType,
                                    Price = price.Value.ToString()
                                };

                                result.Add(fareAttribute);
                                fareCodeFareAttribute.Add($"{fareId}{Delimiter}{ticketCode}", fareAttribute);
                                fareId++;
                            }
                        }
                    }
                    else
                    {
                        // Each price group becomes one fare attribute, and each combination in
                        // that group becomes a rule keyed by its stops' codes. A stop missing from
                        // StopIdStopCode throws KeyNotFoundException.
                        foreach (var priceGroup in destinationCombinations)
                        {
                            var price = priceGroup.Key;
                            fareRules.AddRange(priceGroup.Select(destinationCombination =>
                                new FareRule
                                {
                                    FareId = $"{fareId}{Delimiter}{ticketCode}",
                                    OriginId = gtfsWriterData.StopIdStopCode[destinationCombination.OriginStop.StopId],
                                    DestinationId = gtfsWriterData.StopIdStopCode[destinationCombination.DestinationStop.StopId],
                                    RouteId = gtfsWriterData.RouteHeaderIdToRouteId[routeHeader.RouteHeaderId]
                                }));

                            if (!fareCodeFareAttribute.ContainsKey($"{fareId}{Delimiter}{ticketCode}"))
                            {
                                var fareAttribute = new FareAttribute
                                {
                                    FareId = $"{fareId}{Delimiter}{ticketCode}",
                                    AgencyId = routeHeader.Service.OperatorId,
                                    CurrencyType = ticket.CurrencyType,
                                    Price = price.Value.ToString()
                                };

                                result.Add(fareAttribute);
                                fareCodeFareAttribute.Add($"{fareId}{Delimiter}{ticketCode}", fareAttribute);
                                fareId++;
                            }
                        }
                    }
                }
            }

            return (result, fareRules);
        }
    }
}
