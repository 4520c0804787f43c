/*
 * Builds GTFS v2 fare leg rules and fare products from each route header's user tickets and
 * passes. Each route header is matched to its GTFS route by Code, which
 * GTFSRouteWriter.WriteRoutes rewrites to the route id, and that route's id is also set as its
 * network id. Tickets become leg rules: either one network-wide rule or one per origin-destination
 * pair. Each pass becomes a product plus a leg rule that ties it to the network.
 */
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Contract.Model.Fare;
using Privora.IO.Core.Helper.PTNetworkToGTFS.Contracts;
using GTFS.Entities;
using Route = GTFS.Entities.Route;
using GTFS.Entities.FareV2;
using PointMap;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Core.Helper.PTNetworkToGTFS
{
    /// <summary>
    /// Writes the "v2" fares
    /// </summary>
    public class GTFSFareV2Writer : IGTFSFareV2Writer
    {
        public (IList<FareLegRules> FareLegRules, IList<FareProducts> FareProducts ) GetFares(GTFSWriterData gtfsWriterData, IEnumerable<Route> routes)
        {
            // The product id counter is shared across all route headers, so products are numbered
            // "0", "1" and so on over the whole network.
            var id = 0;
            var fareLegRules = new List<FareLegRules>();
            var fareProducts = new List<FareProducts>();
            // ToDictionary throws on duplicate route ids. The lookup below throws if a route
            // header's code has no matching route.
            var networks = routes.ToDictionary(r => r.Id, r => r);
            foreach (var routeHeader in gtfsWriterData.PTNetwork.RouteHeaders)
            {
                //v2 - Fares "leg-rule" passenger fare type sits in fare_leg_rules.txt
                var network = networks[routeHeader.Code];

                network.NetworkId = network.Id;

                foreach (FareTicket userTicket in routeHeader.UserTickets)
                {
                    // Combinations without a price are kept here, and null counts as one distinct
                    // price.
                    var combinations = userTicket
                        .DestinationCombinations
                        .DistinctBy(p => p.Price)
                        .ToList();


                    var numOfStops = routeHeader.RouteStops.Count;
                    var totalCombinations = numOfStops * (numOfStops - 1) / 2;
                    // If there is one distinct price and one combination per stop pair (n * (n -
                    // 1) / 2, for example 6 for 4 stops), a single rule with no areas covers the
                    // whole route.
                    if (combinations.Count == 1 && userTicket.DestinationCombinations.Count == totalCombinations)
                    {
                        var fareLegRule = new FareLegRules
                        {
                            FareLegName = userTicket.Name,
                            NetworkId = network.Id,
                            Currency = userTicket.CurrencyType,
                            Amount = combinations[0].Price,
                            FromAreaId = null,
                            ToAreaId = null
                        };

                        fareLegRules.Add(fareLegRule);
                    }
                    else
                    {
                        // Otherwise every combination gets its own rule, even when prices repeat.
                        // Its areas come from the stops' codes.
                        fareLegRules.AddRange(userTicket.DestinationCombinations.Select(combination =>
                            new FareLegRules
                            {
                                FareLegName = userTicket.Name,
                                NetworkId = network.Id,
                                Currency = userTicket.CurrencyType,
                                Amount = combination.Price,
                                FromAreaId = gtfsWriterData.StopIdStopCode[combination.OriginStop.StopId],
                                ToAreaId = gtfsWriterData.StopIdStopCode[combination.DestinationStop.StopId]
                            }));
                    }
                }

                //v2 - Fares "product" passenger fare type sits in fare_products.text & fare_rules.txt
                foreach (FarePass pass in routeHeader.Passes)
                {
                    fareProducts.Add(
                        new FareProducts
                        {
                            FareProductName = pass.Name,
                            FareProductId = id.ToString(),
                            Currency = pass.CurrencyType,
                            Amount = pass.Price
                        });

                    // This leg rule carries no amount. It links the pass product to the route's
                    // network through the same id string.
                    fareLegRules.Add(
                        new FareLegRules
                        {
                            FareProductId = id.ToString(),
                            NetworkId = network.Id,
                            Currency = pass.CurrencyType
                        });

                    id++;
                }
            }

            return (fareLegRules, fareProducts);
        }
    }
}
