/*
 * Builds fare tickets and passes on route headers from the fares-v2 tables of a GTFS feed. The
 * constructor indexes routes by network, stops by area, and rider categories, fare products and
 * containers by id. It also infers the unit of shape distances and turns "any" area ids into null.
 * ReadFares then walks every fare leg rule: a rule with an amount and no fare product becomes
 * tickets of origin–destination combinations on each matching route, and any other rule becomes
 * passes. Caches and id counters live for one ReadFares call and are cleared at its end, so ids
 * start again at 1 on the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.CIF.Lite;
using Privora.IO.Contract.Model.Fare;
using GTFS.Entities.Enumerations;
using PointMap;

namespace Privora.IO.Core.Helper.GTFSToPTNetwork;

public class GTFSFareV2Reader : GTFSReaderBase, IGTFSFareReader
{
    //for feeds with fare_v2 data
    public IList<string> Logs { get; set; } = new List<string>();
    private const string DefaultTicketName = "Single Ticket";
    private const float KmToMeterConversion = 1000f;
    private const float MileToMeterConversion = 621.371f;

    /// <summary>
    /// Finds the ticket already built for a route header and ticket name, so a later rule with the
    /// same name merges into that ticket instead of adding a second one.
    /// </summary>
    private readonly Dictionary<ValueTuple<int, string>, FareTicket> _routeTicketNameDictionary = new();

    /// <summary>
    /// Caches, per route header and area id (null meaning every stop), the stop ids of that route
    /// inside the area. The cached value can be null when the area id is unknown.
    /// </summary>
    private readonly Dictionary<ValueTuple<int, string>, HashSet<int>> _routeAreaDictionary = new();

    /// <summary>
    /// Maps route header, ticket name, origin stop id and destination stop id to the stored
    /// combination. It is used to spot duplicate pairs when a rule adds to an existing ticket.
    /// </summary>
    private readonly Dictionary<ValueTuple<int, string, int, int>, DestinationCombination>
        _destinationCombinationsDictionary = new();

    /// <summary>
    /// Feed route ids grouped by network id; routes without a network id are left out.
    /// </summary>
    private readonly Dictionary<string, HashSet<string>> _routeNetworkIdDictionary;
    /// <summary>
    /// Internal stop ids grouped by the feed's area id, translated through GTFSReaderData.StopIds.
    /// </summary>
    private readonly Dictionary<string, HashSet<int>> _stopAreaIdDictionary;
    private readonly Dictionary<string, List<GTFS.Entities.FareV2.RiderCategories>> _riderCategoriesDictionary;
    private readonly Dictionary<string, List<GTFS.Entities.FareV2.FareProducts>> _fareProductsDictionary;
    private readonly Dictionary<string, GTFS.Entities.FareV2.FareContainers> _fareContainersDictionary;
    /// <summary>
    /// Per route header, its route stops with repeated stop ids removed, built once and reused by
    /// every rule that applies to the route.
    /// </summary>
    private readonly Dictionary<int, List<RouteStop>> _distinctRouteStops = new();
    /// <summary>
    /// Feed stops in feed order, read by CalculateDistance with a zero-based position of stop id
    /// minus one.
    /// </summary>
    private readonly GTFS.Entities.Stop[] _stopsArray;
    private IList<RouteHeader> _routeHeaders;
    private int _fareTicketId;
    private int _combinationId;
    private int _farePassId;

    /// <summary>
    /// Fixed once in the constructor. None makes real-distance rules only log a message and add no
    /// combinations.
    /// </summary>
    private DistanceUnitEnum _distanceUnit;

    private enum DistanceUnitEnum
    {
        None = 0,
        Meter = 1,
        Kilometer = 2,
        Mile = 3 // not a valid option in the spec, conversion for contracts
    }

    public GTFSFareV2Reader(GTFSReaderData gtfsReaderData) : base(gtfsReaderData)
    {
        _routeNetworkIdDictionary = GtfsFeed.Routes.Where(r => !String.IsNullOrEmpty(r.NetworkId))
            .GroupBy(r => r.NetworkId)
            .ToDictionary(x => x.Key, x => x.Select(r => r.Id).ToHashSet());

        _stopAreaIdDictionary = GtfsFeed.Stops.Where(s => !string.IsNullOrEmpty(s.AreaId))
            .GroupBy(s => s.AreaId)
            .ToDictionary(x => x.Key, x => x.Select(stop => GTFSReaderData.StopIds[stop.Id]).ToHashSet());

        _riderCategoriesDictionary =
            GtfsFeed.RiderCategories.GroupBy(s => s.RiderCategoryId)
                .ToDictionary(x => x.Key, x => x.ToList());

        _fareProductsDictionary =
            GtfsFeed.FareProducts.GroupBy(s => s.FareProductId).ToDictionary(x => x.Key, x => x.ToList());

        _fareContainersDictionary =
            GtfsFeed.FareContainers.ToDictionary(x => x.FareContainerId, x => x);

        _stopsArray = GtfsFeed.Stops.ToArray();

        _distanceUnit = GetDistanceUnit();

        // Must run before ReadFares because GetFilteredRouteStops treats a null area id as the
        // whole route.
        ValidateGTFSFeedData();

        _fareTicketId = 0;
        _farePassId = 0;
        _combinationId = 0;
    }

    /// <summary>
    /// Requires the constructor to have run. The route headers passed here are the ones that
    /// receive tickets and passes, and each rule is matched against them through its network id.
    /// </summary>
    public void ReadFares(IList<RouteHeader> routeHeaders)
    {
        _routeHeaders = routeHeaders;
        foreach (var fareLegRule in GtfsFeed.FareLegRules)
        {
            var filteredRouteHeaders = GetFilteredRouteHeaders(fareLegRule.NetworkId);
            // The choice depends only on the rule: an amount with an empty fare product id gives
            // priced tickets, while everything else is treated as a pass. A pass rule whose
            // product id is blank or unknown is ignored by ApplyFarePassOnRoute.
            if (fareLegRule.Amount != null && string.IsNullOrEmpty(fareLegRule.FareProductId))
            {
                foreach (var routeHeader in filteredRouteHeaders)
                {
                    ApplyFareOnRoute(fareLegRule, routeHeader);
                }
            }
            else
            {
                foreach (var routeHeader in filteredRouteHeaders)
                {
                    ApplyFarePassOnRoute(fareLegRule,routeHeader);
                }
            }
        }

        // Clearing here makes a second call rebuild every cache, and restarts ticket, pass and
        // combination numbering.
        ClearCache();
    }

    /// <summary>
    /// Adds one pass per fare product row that shares the rule's product id. Products with a
    /// zero-valued null amount still produce a pass.
    /// </summary>
    private void ApplyFarePassOnRoute(GTFS.Entities.FareV2.FareLegRules fareLegRule, RouteHeader routeHeader)
    {
        if (string.IsNullOrWhiteSpace(fareLegRule.FareProductId) || !_fareProductsDictionary.ContainsKey(fareLegRule.FareProductId))
            return;
        
        foreach (var fareProduct in _fareProductsDictionary[fareLegRule.FareProductId])
        {

            var farePasses = routeHeader.Passes;
            // The price adds the product amount and the leg amount, each null read as 0. For
            // example, a product of 20 with a leg amount of 5 gives 25.
            farePasses.Add(new FarePass()
            {
                PassId = ++_farePassId, 
                CurrencyType = fareLegRule.Currency,
                Name = fareProduct.FareProductName,
                Price = (fareProduct.Amount ?? 0) + (fareLegRule.Amount ?? 0),
                RouteHeader = routeHeader
            });
        }
    }
    
    /// <summary>
    /// An empty network id keeps all route headers. An id missing from the feed's routes yields no
    /// route, so the rule applies nowhere.
    /// </summary>
    private IEnumerable<RouteHeader> GetFilteredRouteHeaders(string networkId)
    {
        if (!string.IsNullOrEmpty(networkId))
        {
            if (_routeNetworkIdDictionary.ContainsKey(networkId))
            {
                // A route header's Code is compared with feed route ids, so it must hold the GTFS
                // route_id for the network filter to match.
                return _routeHeaders.Where(r => _routeNetworkIdDictionary[networkId].Contains(r.Code)).ToList();
            }

            return Enumerable.Empty<RouteHeader>();
        }


        return _routeHeaders;
    }

    /// <summary>
    /// Returns the stop ids of the route that fall inside the area, or all of the route's stop ids
    /// when the area id is empty. An unknown area id gives null, which is cached too.
    /// </summary>
    private HashSet<int> GetFilteredRouteStops(int routeHeaderId, List<RouteStop> routeStops, string areaId)
    {
        if (_routeAreaDictionary.TryGetValue((routeHeaderId, areaId), out var routeStopIds))
        {
            return routeStopIds;
        }

        if (!string.IsNullOrEmpty(areaId))
        {
            if (_stopAreaIdDictionary.ContainsKey(areaId))
            {
                routeStopIds = routeStops.Where(s => _stopAreaIdDictionary[areaId].Contains(s.StopId))
                    .Select(s => s.StopId).ToHashSet();
            }
        }
        else
        {
            routeStopIds = routeStops.Select(s => s.StopId).ToHashSet();
        }

        _routeAreaDictionary.Add((routeHeaderId, areaId), routeStopIds);
        return routeStopIds;
    }

    /// <summary>
    /// Builds the combinations a leg rule allows on one route and attaches them as one or more
    /// tickets, one per rider category row when the rule names a known category.
    /// </summary>
    private void ApplyFareOnRoute(GTFS.Entities.FareV2.FareLegRules fareLegRule, RouteHeader routeHeader)
    {
        List<RouteStop> distinctRouteStops;
        if (_distinctRouteStops.ContainsKey(routeHeader.RouteHeaderId))
        {
            distinctRouteStops = _distinctRouteStops[routeHeader.RouteHeaderId];
        }
        else
        {
            distinctRouteStops = routeHeader.RouteStops.DistinctBy(s => s.StopId).ToList();
            _distinctRouteStops.Add(routeHeader.RouteHeaderId, distinctRouteStops);
        }

        var originsStops = GetFilteredRouteStops(routeHeader.RouteHeaderId, distinctRouteStops, fareLegRule.FromAreaId);
        var destinationsStops =
            GetFilteredRouteStops(routeHeader.RouteHeaderId, distinctRouteStops, fareLegRule.ToAreaId);
        // A null set means the rule names an area unknown to the feed, so the rule adds nothing to
        // this route.
        if (originsStops == null || destinationsStops == null)
            return;
        //check valid distance
        var destinationCombinations =
            GetDestinationCombinations(fareLegRule, distinctRouteStops, originsStops, destinationsStops);

        if (!destinationCombinations.Any())
            return;

        //addfaretickets
        var fareContainerName = GetFareContainerName(fareLegRule.FareContainerId);
        // The ticket name falls back from the leg name to the network id, and then to "Single
        // Ticket".
        var fareTicketName = !string.IsNullOrWhiteSpace(fareLegRule.FareLegName)
            ? fareLegRule.FareLegName
            : !string.IsNullOrWhiteSpace(fareLegRule.NetworkId)
                ? fareLegRule.NetworkId
                : DefaultTicketName;

        if (!string.IsNullOrWhiteSpace(fareLegRule.RiderCategoryId) &&
            _riderCategoriesDictionary.ContainsKey(fareLegRule.RiderCategoryId))
        {
            var riderCategories = _riderCategoriesDictionary[fareLegRule.RiderCategoryId];
            foreach (var riderCategory in riderCategories)
            {
                // Each rider category gets its own copies because AddNewOrUpdateFareTicket writes
                // an id and owning ticket into every combination. With shared objects, the last
                // ticket would overwrite them. For a leg "Zone A", rider "Senior" and container
                // "Card", the name is "Zone A(Senior(Card))".
                var copiedDestinationCombinations = destinationCombinations.Select(c => new DestinationCombination
                {
                    Price = c.Price,
                    OriginStop = c.OriginStop,
                    DestinationStop = c.DestinationStop
                }).ToList();

                //for each rider category, create a ticket
                var ticketName = fareTicketName + "(" + riderCategory.RiderCategoryName + fareContainerName + ")";
                AddNewOrUpdateFareTicket(routeHeader, ticketName, copiedDestinationCombinations, fareLegRule);
            }
        }
        else
        {
            var ticketName = fareTicketName + fareContainerName;
            AddNewOrUpdateFareTicket(routeHeader, ticketName, destinationCombinations, fareLegRule);
        }
    }

    /// <summary>
    /// Pairs stops only in route order, i before j, giving at most n·(n−1)/2 pairs (10 for 5
    /// stops). A pair qualifies when the origin is in the from set and the destination in the to
    /// set. For symmetrical rules, the reversed match also counts, but the stored origin is still
    /// the earlier stop.
    /// </summary>
    private List<DestinationCombination> GetDestinationCombinations(GTFS.Entities.FareV2.FareLegRules fareLegRule,
        List<RouteStop> routeStops, HashSet<int> originsStops, HashSet<int> destinationsStops)
    {
        var destinationCombinations = new List<DestinationCombination>(routeStops.Count * (routeStops.Count - 1) / 2);
        for (var i = 0; i < routeStops.Count - 1; i++)
        {
            for (var j = i + 1; j < routeStops.Count; j++)
            {
                var originStop = routeStops[i];
                var destinationStop = routeStops[j];
                if ((originsStops.Contains(originStop.StopId) &&
                     destinationsStops.Contains(destinationStop.StopId)) ||
                    (fareLegRule.IsSymmetrical &&
                     originsStops.Contains(destinationStop.StopId) &&
                     destinationsStops.Contains(originStop.StopId)))
                {
                    DestinationCombination combination = null;
                    if (fareLegRule.DistanceType != null)
                    {
                        switch ((DistanceTypeEnum)fareLegRule.DistanceType)
                        {
                            case DistanceTypeEnum.MinMaxNbOfStops:
                                // The distance is counted in stops along the de-duplicated list.
                                // With stops at positions 2 and 5, the distance is 3; with min 2
                                // and max 3 the pair passes, because the lower bound is exclusive
                                // and the upper one inclusive.
                                var distance = j - i;
                                var minDistance = fareLegRule.MinDistance ?? 0f;
                                var maxDistance = fareLegRule.MaxDistance ?? uint.MaxValue;
                                if (distance > minDistance && distance <= maxDistance)
                                {
                                    combination = new DestinationCombination()
                                    {
                                        OriginStop = originStop,
                                        DestinationStop = destinationStop,
                                        Price = fareLegRule.Amount
                                    };
                                }

                                break;
                            case DistanceTypeEnum.MinMaxRealDistance:
                                if (_distanceUnit == DistanceUnitEnum.None)
                                {
                                    Logs.Add("Distance Unit is not valid");
                                }
                                else
                                {
                                    var calculatedDistanceInMeter = CalculateDistance(originStop, destinationStop);
                                    // The limits are converted to meters to match the geodesic
                                    // distance. In kilometer feeds, a minimum of 1.5 becomes 1500;
                                    // a missing maximum means no upper limit.
                                    var minimumDistance = GetRealDistance(fareLegRule.MinDistance ?? 0f);
                                    var maximumDistance = GetRealDistance(fareLegRule.MaxDistance ?? uint.MaxValue);

                                    if (calculatedDistanceInMeter > minimumDistance &&
                                        calculatedDistanceInMeter <= maximumDistance)
                                    {
                                        combination = new DestinationCombination()
                                        {
                                            OriginStop = originStop,
                                            DestinationStop = destinationStop,
                                            Price = fareLegRule.Amount
                                        };
                                    }
                                }

                                break;
                            default:
                                // Any distance type value other than the two handled ones stops
                                // the whole read with an exception.
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    else
                    {
                        // Without a distance type, every qualifying pair is priced at the rule's
                        // amount.
                        combination = new DestinationCombination()
                        {
                            OriginStop = originStop, DestinationStop = destinationStop, Price = fareLegRule.Amount
                        };
                    }

                    if (combination != null)
                    {
                        destinationCombinations.Add(combination);
                    }
                }
            }
        }

        return destinationCombinations;
    }

    /// <summary>
    /// Returns the container name in parentheses, such as "(Card)", or an empty string when the id
    /// is blank or unknown, so the ticket name gets no suffix.
    /// </summary>
    private string GetFareContainerName(string fareContainerId)
    {
        if (string.IsNullOrWhiteSpace(fareContainerId) || !_fareContainersDictionary.ContainsKey(fareContainerId))
            return string.Empty;

        return "(" + _fareContainersDictionary[fareContainerId].FareContainerName + ")";
    }

    /// <summary>
    /// Creates a ticket when the route has none with this name. Otherwise it merges the new
    /// combinations in: an existing origin–destination pair keeps the lower of the two prices, with
    /// null priced as uint.MaxValue, and a new pair is appended. The currency is always taken from
    /// the latest rule.
    /// </summary>
    private void AddNewOrUpdateFareTicket(RouteHeader routeHeader, string ticketName,
        List<DestinationCombination> destinationCombinations, GTFS.Entities.FareV2.FareLegRules fareLegRule)
    {
        if (_routeTicketNameDictionary.TryGetValue((routeHeader.RouteHeaderId, ticketName),
                out var fareTicket))
        {
            // A new list that matches the stored one element by element in order changes nothing,
            // so the ticket is left as it is.
            if (IsEqualCombinations(destinationCombinations, fareTicket.DestinationCombinations))
            {
                return;
            }

            //add new combinations on routeHeader if combination doesnt exist
            destinationCombinations.ForEach(c =>
            {
                c.CombinationId = ++_combinationId;
                c.FareTicket = fareTicket;
                var valueTuple = (routeHeader.RouteHeaderId, ticketName, c.OriginStop.StopId, c.DestinationStop.StopId);
                if (_destinationCombinationsDictionary.ContainsKey(valueTuple))
                {
                    var dc = _destinationCombinationsDictionary[valueTuple];
                    // For example, an existing price of 300 and a new price of 250 leave 250 on
                    // the stored combination. The incoming duplicate is dropped.
                    dc.Price = Math.Min(dc.Price ?? uint.MaxValue, c.Price ?? uint.MaxValue);
                    return;
                }

                fareTicket.DestinationCombinations.Add(c);
                _destinationCombinationsDictionary.Add(valueTuple, c);
            });
        }
        else
        {
            fareTicket = new FareTicket()
            {
                FareTicketId = ++_fareTicketId,
                RouteHeader = routeHeader,
                DestinationCombinations = destinationCombinations,
                Name = ticketName
            };

            // The new ticket keeps the caller's list as its combinations, so later merges append
            // to that same list.
            routeHeader.UserTickets.Add(fareTicket);

            _routeTicketNameDictionary.Add((routeHeader.RouteHeaderId, ticketName), fareTicket);

            destinationCombinations.ForEach(c =>
            {
                c.CombinationId = ++_combinationId;
                c.FareTicket = fareTicket;
                _destinationCombinationsDictionary.Add((routeHeader.RouteHeaderId, ticketName, c.OriginStop.StopId,
                        c.DestinationStop.StopId),
                    c);
            });
        }

        fareTicket.CurrencyType = fareLegRule.Currency;
    }

    /// <summary>
    /// Compares two lists in order by origin route stop, destination route stop and price. The same
    /// pairs in a different order count as different.
    /// </summary>
    private bool IsEqualCombinations(List<DestinationCombination> set1, List<DestinationCombination> set2)
    {
        if (set1.Count != set2.Count)
        {
            return false;
        }

        for (var index = 0; index < set1.Count; index++)
        {
            var combination1 = set1[index];
            var combination2 = set2[index];

            if (combination1.OriginStop.RouteStopId != combination2.OriginStop.RouteStopId ||
                combination1.DestinationStop.RouteStopId != combination2.DestinationStop.RouteStopId ||
                combination1.Price != combination2.Price)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Rewrites the feed's rules in place so that "any" behaves like a missing area.
    /// </summary>
    private void ValidateGTFSFeedData()
    {
        foreach (var fareLegRule in GtfsFeed.FareLegRules)
        {
            if (fareLegRule.FromAreaId == "any")
                fareLegRule.FromAreaId = null;

            if (fareLegRule.ToAreaId == "any")
                fareLegRule.ToAreaId = null;

            if (fareLegRule.ContainsAreaId == "any")
                fareLegRule.ContainsAreaId = null;
        }
    }

    /// <summary>
    /// Infers the unit of shape_dist_traveled from the first shape. The straight-line distance in
    /// meters between its first and last points is compared with the last point's travelled
    /// distance, with a tolerance of 0.01. Fewer than two points, or no travelled distance, gives
    /// None.
    /// </summary>
    private DistanceUnitEnum GetDistanceUnit()
    {
        var shapes = GtfsFeed.Shapes?.ToArray();
        if (shapes == null || shapes.Length < 2)
        {
            return DistanceUnitEnum.None;
        }

        var shapeFirst = shapes[0];
        var shapeLast = shapes.Last(shape => shape.Id == shapeFirst.Id);
        if (!shapeLast.DistanceTravelled.HasValue)
        {
            return DistanceUnitEnum.None;
        }

        var geoCoordinate = new System.Device.Location.GeoCoordinate(shapeFirst.Latitude,
            shapeFirst.Longitude);

        var travelledGeoCoordinate = new System.Device.Location.GeoCoordinate(shapeLast.Latitude,
            shapeLast.Longitude);

        var calculatedDistance = geoCoordinate.GetDistanceTo(travelledGeoCoordinate);

        if (Math.Abs(calculatedDistance - shapeLast.DistanceTravelled.Value) < 0.01)
            return DistanceUnitEnum.Meter;

        if (Math.Abs((calculatedDistance / KmToMeterConversion) - shapeLast.DistanceTravelled.Value) < 0.01)
            return DistanceUnitEnum.Kilometer;

        if (Math.Abs((calculatedDistance / MileToMeterConversion) - shapeLast.DistanceTravelled.Value) < 0.01)
            return DistanceUnitEnum.Kilometer; // conversion of contracts

        return DistanceUnitEnum.None;
    }

    /// <summary>
    /// Returns the geodesic distance in meters between the two stops.
    /// </summary>
    private double CalculateDistance(RouteStop routeStop1, RouteStop routeStop2)
    {
        var stop1 = _stopsArray[routeStop1.StopId - 1];
        var stop2 = _stopsArray[routeStop2.StopId - 1];
        var stopLocation = new System.Device.Location.GeoCoordinate(stop1.Latitude, stop1.Longitude);
        var toLocation = new System.Device.Location.GeoCoordinate(stop2.Latitude, stop2.Longitude);
        return stopLocation.GetDistanceTo(toLocation);
    }

    /// <summary>
    /// Converts a rule distance into meters for the inferred unit. None throws, which
    /// GetDestinationCombinations avoids by checking the unit first.
    /// </summary>
    private float GetRealDistance(float distance)
    {
        switch (_distanceUnit)
        {
            case DistanceUnitEnum.Meter:
                return distance;
            case DistanceUnitEnum.Kilometer:
                return distance * KmToMeterConversion;
            case DistanceUnitEnum.Mile:
                return distance / MileToMeterConversion;
        }

        throw new ArgumentOutOfRangeException();
    }

    /// <summary>
    /// Resets all per-call caches and counters that ReadFares fills.
    /// </summary>
    private void ClearCache()
    {
        _distinctRouteStops.Clear();
        _routeTicketNameDictionary.Clear();
        _routeAreaDictionary.Clear();
        _destinationCombinationsDictionary.Clear();
        _fareTicketId = 0;
        _farePassId = 0;
        _combinationId = 0;
    }
}
