/*
 * Builds a public-transport network in memory from fixed-width QS, QL and QB record lines and from
 * TransXChange objects. The result is a set of flat lists of stops, services, directions, route
 * headers, route stops, trip headers and trip times. Directions, route headers, route stops, trip
 * headers and trip times take the list count plus one as their ID. Three private dictionaries
 * index stops by code, services by operator plus number and route headers by code plus service ID,
 * and each later insert resolves its parents through them. The QS-line overloads of AddRouteStop
 * and AddTripTimes attach to the most recently added header, so a header must come before its
 * stops and times. Missed service, direction and stop lookups are logged and answered with -1, a
 * "U" fallback or a placeholder stop, while a missing route-header key throws.
 */
using Privora.IO.Contract.Model.Fare;
using PointMap;
using PointMap.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Contract.CIF.Lite
{
     [Serializable]
    public class PTNetwork
    {
        /// <summary>
        /// Maps a stop code to its StopId. AddStop, AddStopPoints and the placeholder path all
        /// insert here, and InitiateStopLookup swaps in a whole new dictionary, which is why this
        /// field is not readonly.
        /// </summary>
        private Dictionary<string, int> _stopsSearchHelper;
        /// <summary>
        /// Keyed by the route-header Code followed by its ServiceId as text, e.g. code "1234" with
        /// service 7 gives "12347". Only the first header with a given key is kept, and
        /// GetRouteHeaderIdByQS rebuilds the same key from a QS line.
        /// </summary>
        private readonly Dictionary<string, RouteHeader> _routeHeadersSearchHelper;
        /// <summary>
        /// Keyed by operator ID followed by service number. Both AddService overloads skip keys
        /// already present, and GetServiveIdByQS and GetServiceByOpCodeAndLine read from it.
        /// </summary>
        private readonly Dictionary<string, Service> _serviesSearchHelper;
        /// <summary>
        /// Last StopId handed out by AddStop and AddStopWithoutStopQLGroupe. AddStopPoints uses the
        /// lookup count + 1 instead, so the two schemes only agree while the lookup holds IDs 1..n.
        /// </summary>
        private int _stopId;
        /// <summary>
        /// Import problems are appended here and processing carries on instead of throwing.
        /// </summary>
        public List<Log> Logs;

        public List<RouteDirection> RouteDirections;
        public List<RouteHeader> RouteHeaders;
        public List<RouteStop> RouteStops;
        public List<BaseRoute> Routes;
        public List<BaseService> Services;
        public List<Stop> Stops;
        public List<FareTicket> UserTickets { get; set; } 
        public List<FarePass> Passes { get; set; } = new List<FarePass>();
        public List<TripHeader> TripHeaders;
        public List<TripTime> TripTimes;
        /// <summary>
        /// Fills VehicleTypeMapping once, before any instance exists, so AddService can turn
        /// vehicle-type text into the enum.
        /// </summary>
        static PTNetwork()
        {
            InitVehicleTypeMapping();
        }
        public PTNetwork()
        {
            RouteDirections = new List<RouteDirection>();
            Stops = new List<Stop>();
            Services = new List<BaseService>();
            Routes = new List<BaseRoute>();
            RouteHeaders = new List<RouteHeader>();
            RouteStops = new List<RouteStop>();
            TripHeaders = new List<TripHeader>();
            TripTimes = new List<TripTime>();
            Logs = new List<Log>();
            _stopsSearchHelper = new Dictionary<string, int>();
            _serviesSearchHelper = new Dictionary<string, Service>();
            _routeHeadersSearchHelper = new Dictionary<string, RouteHeader>();

        }
        /// <summary>
        /// Maps each enum member name to its value using the default case-sensitive string
        /// comparer, so text must match a member name exactly.
        /// </summary>
        public static Dictionary<string, VehicleType> VehicleTypeMapping { get; private set; }
        private static void InitVehicleTypeMapping()
        {
            VehicleTypeMapping = new Dictionary<string, VehicleType>();
            foreach (VehicleType vt in Enum.GetValues(typeof(VehicleType)))
            {
                VehicleTypeMapping.Add(vt.ToString(), vt);
            }
        }
        public string Name { get; set; }
        public int PTNetworkId { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Fixes PTNetworkId at 1 and takes the name from characters 12 to 43 of the line;
        /// Substring throws if the line is shorter than 44 characters. Stops and services copy
        /// PTNetworkId when created, so any made before this call keep 0.
        /// </summary>
        public void InitiatePTNetwork(string atcoLine)
        {
            PTNetworkId = 1;
            Name = atcoLine.Substring(12, 32);
        }

        /// <summary>
        /// Adds a direction only if no existing one has exactly this name, numbering them 1, 2, 3
        /// in insertion order. GetRouteDirectionIdByName falls back to a direction named "U", so
        /// that one has to be added for the fallback to yield an ID.
        /// </summary>
        public void AddRouteDirection(string name)
        {
            if (RouteDirections.All(r => r.Name != name))
            {
                RouteDirections.Add(new RouteDirection
                {
                    RouteDirectionId = RouteDirections.Count + 1,
                    Name = name
                });
            }
        }

        /// <summary>
        /// A QB line for a different stop is still used for the new stop's coordinates and town;
        /// the mismatch is only logged. A repeated QL location adds nothing, though the mismatch
        /// check still runs and can log for it.
        /// </summary>
        public void AddStop(string lineQL, string lineQB)
        {
            if (!string.IsNullOrEmpty(lineQB) && !LinesAreForSameStop(lineQL, lineQB))
            {
                AddLog(LogType.StopException, "QL & QB are not matching. QB Line: " + lineQB + ", QL Line: " + lineQL);
            }
            if (!_stopsSearchHelper.ContainsKey(lineQL.QLStopLocation()))
            {
                _stopId++;
                var stop = new Stop(PTNetworkId, _stopId, lineQL, lineQB);
                Stops.Add(stop);
                _stopsSearchHelper.Add(stop.Code, stop.StopId);
                // The stop is kept either way; the log only flags its 0,0 position so the related
                // QB data can be checked.
                if (stop.HasSameCoordinationWith(new PrivoraPoint(0,0),0))
                {
                    AddLog(LogType.StopException, "Stop has wrong Coordination (Stop has been imported with 0,0 coordination). Check QB related to this QL line: " + lineQL);
                }
            }
        }
        /// <summary>
        /// Annotated refs are handled before full stop points and carry no coordinates, so each new
        /// one is logged as not found. A code present in both lists keeps the annotated entry, and
        /// its coordinates are never filled in. Either list may be null and is then skipped.
        /// </summary>
        public void AddStopPoints(StopPoint stopPoint)
        {
            stopPoint.AnnotatedStopPointRef?.ForEach(s =>
                {
                if (!_stopsSearchHelper.ContainsKey(s.StopPointRef))
                {
                       
                  var stop = new Stop()
                    {
                        StopId = _stopsSearchHelper.Count + 1,
                        Code = s.StopPointRef,
                        Name = s.CommonName,
                        Town = s.LocalityName,
                    };
                    Stops.Add(stop);
                    _stopsSearchHelper.Add(stop.Code, stop.StopId);
                    AddLog(LogType.StopNotFoundException, s.StopPointRef);
                }
                });
            stopPoint.StopPoints?.ForEach(s =>
            {
                if (!_stopsSearchHelper.ContainsKey(s.AtcoCode))
                {
                    // Easting and northing are cast straight into X and Y; Place, Location and
                    // Descriptor must all be non-null here.
                    var stop = new Stop()
                    {
                        StopId = _stopsSearchHelper.Count + 1,
                        Code = s.AtcoCode,
                        XCoord = (double)s.Place.Location.Easting,
                        YCoord = (double)s.Place.Location.Northing,
                        Name = s.Descriptor.CommonName
                    };
                    Stops.Add(stop);
                    _stopsSearchHelper.Add(stop.Code, stop.StopId);
                }
            });
        }

        /// <summary>
        /// In some cities QB Groupe missing and some stops will be introduce by QL groups so this method call when is necessary to import a non-QB stop.
        /// </summary>
        public void AddStopWithoutStopQLGroupe(string stopCode)
        {
            // Pre-increments _stopId so the placeholder takes the next ID in the same sequence as
            // AddStop, and flags it Suspend, unlike stops built from QL/QB lines.
            var stop = new Stop(PTNetworkId, ++_stopId, stopCode)
            {
                Suspend = true
            };
            Stops.Add(stop);
            // Dictionary.Add throws if the code is already present, so callers must check the
            // lookup first, as GetStopIdByStopLocation does.
            _stopsSearchHelper.Add(stop.Code, stop.StopId);
        }

        /// <summary>
        /// The key joins operator ID and service number, e.g. "ABC" and "12" give "ABC12". A later
        /// QS line for the same pair is dropped, so the first service's legal name and vehicle type
        /// stand.
        /// </summary>
        public void AddService(string lineQS, string legalName = "")
        {
            var serviceId = lineQS.QSServiceOperatorId() + lineQS.QSServiceNumber();
            if (!_serviesSearchHelper.ContainsKey(serviceId))
            {
                var sr = new Service(PTNetworkId, Services.Count + 1, lineQS) { OperatorLegalName = legalName};
                sr.VehicleType = lineQS.QSServiceVehicleType(VehicleTypeMapping);
                Services.Add(sr);
                _serviesSearchHelper.Add(serviceId, sr);
            }
        }

        /// <summary>
        /// Stores the caller's Service object and ServiceId as given. AddRouteHeader for
        /// TransXChange data looks services up by national operator code plus line name, so the key
        /// must be built that way to be found.
        /// </summary>
        public void AddService(string serviceId, Service service)
        {
            if (!_serviesSearchHelper.ContainsKey(serviceId))
            {
                Services.Add(service);
                _serviesSearchHelper.Add(serviceId, service);
            }  
        }

        /// <summary>
        /// Attaches the stop to the most recently added route header and throws if none exists yet.
        /// StopSequence stays -1, and an unknown stop location creates a placeholder stop.
        /// </summary>
        public void AddRouteStop(string lineQS)
        {
            RouteStops.Add(new RouteStop(RouteStops.Count + 1,
                RouteHeaders[RouteHeaders.Count - 1].RouteHeaderId,
                GetStopIdByStopLocation(lineQS.QSStopLocation())));
        }

        /// <summary>
        /// Takes the header and sequence explicitly, so unlike the QS overload it does not depend
        /// on call order.
        /// </summary>
        public void AddRouteStop(int routeHeaderId,string stopLocation, int stopSeq)
        {
            RouteStops.Add(new RouteStop(RouteStops.Count + 1,routeHeaderId, 
                GetStopIdByStopLocation(stopLocation),stopSeq));
        }

        /// <summary>
        /// The header is stored even when its service or direction lookup returns -1 or its code is
        /// blank; those cases are only logged.
        /// </summary>
        public int AddRouteHeader(string lineQS)
        {
            var rh = new RouteHeader(RouteHeaders.Count + 1, GetServiveIdByQS(lineQS),
                GetRouteDirectionIdByName(lineQS.QSDirectionName()), lineQS.QSCode());
            RouteHeaders.Add(rh);
            if (string.IsNullOrEmpty(rh.Code.Trim()))
            {
                AddLog(LogType.RouteHeaderException, string.Format("Journey Identifier is Null: {0}", lineQS));
            }
            if (!_routeHeadersSearchHelper.ContainsKey(rh.Code + rh.ServiceId.ToString()))
            {
                _routeHeadersSearchHelper.Add(rh.Code + rh.ServiceId.ToString(), rh);
            }
            return rh.RouteHeaderId;
        }

        /// <summary>
        /// Resolves the TransXChange service and line with First, which throws when a ref has no
        /// match, then finds the stored service under NationalOperatorCode + LineName. A journey
        /// without its own Direction takes the one from its journey pattern in the first standard
        /// service. Only the upper-cased first letter is looked up, so "outbound" is matched as
        /// "O", and an empty direction makes Substring throw. The header Code is the vehicle
        /// journey Id.
        /// </summary>
        public int AddRouteHeader(VehicleJourney vehicleJourney, TransXChange txc)
        {
            var service = txc.Services.First(s => s.ServiceCode == vehicleJourney.ServiceRef);
            var lineName = service.Lines.First(l => l.Id == vehicleJourney.LineRef).LineName;
            var serviceId = txc.Operators.AllOperators[service.RegisteredOperatorRef].NationalOperatorCode + lineName;
            var serviceInDB = GetServiceByOpCodeAndLine(serviceId);
            var direction = vehicleJourney.Direction ?? service.StandardServices.First().JourneyPatterns.First(jp => jp.Id == vehicleJourney.JourneyPatternRef).Direction;
            var directionInDB = GetRouteDirectionIdByName(direction.ToUpper().Substring(0,1));
            var rh = new RouteHeader(RouteHeaders.Count + 1, serviceInDB,
                directionInDB, vehicleJourney.Id);
            RouteHeaders.Add(rh);
            if (!_routeHeadersSearchHelper.ContainsKey(rh.Code + rh.ServiceId.ToString()))
            {
                _routeHeadersSearchHelper.Add(rh.Code + rh.ServiceId.ToString(), rh);
            }
            return rh.RouteHeaderId;
        }

        /// <summary>
        /// Finds its route header by QS code plus resolved service ID; the dictionary indexer
        /// throws KeyNotFoundException if AddRouteHeader never stored that key.
        /// </summary>
        public int AddTripHeader(string lineQS)
        {
            var th = new TripHeader(TripHeaders.Count + 1, GetRouteHeaderIdByQS(lineQS), lineQS);
            TripHeaders.Add(th);
            return th.TripHeaderId;
        }

        /// <summary>
        /// Takes the route header ID directly and stamps the vehicle type on the trip header.
        /// </summary>
        public int AddTripHeader(int routeHeaderId,VehicleType vehicleType,string lineQS)
        {
            var tripHeader = new TripHeader(TripHeaders.Count + 1, routeHeaderId, lineQS);
            tripHeader.VehicleType = vehicleType;
            TripHeaders.Add(tripHeader);
            return tripHeader.TripHeaderId;
        }

        /// <summary>
        /// Ties the time to the most recently added trip header, so AddTripHeader must run first.
        /// An unknown stop location gets a placeholder stop, so the early return only drops rows
        /// whose stored ID is below 1.
        /// </summary>
        public void AddTripTimes(string lineQS)
        {
            var stopId = GetStopIdByStopLocation(lineQS.QSStopLocation());
            if(stopId < 1)
            {
                return;
            }
            TripTimes.Add(new TripTime(TripTimes.Count + 1,stopId,TripHeaders[TripHeaders.Count - 1].TripHeaderId, lineQS));
        }

        /// <summary>
        /// Same stop handling as the QS overload, but with an explicit trip header and the vehicle
        /// type stamped on the time.
        /// </summary>
        public void AddTripTimes(int tripHeaderId,VehicleType vehicleType, string lineQS)
        {
            var stopId = GetStopIdByStopLocation(lineQS.QSStopLocation());
            if (stopId < 1)
            {
                return;
            }
            var tripTime = new TripTime(TripTimes.Count + 1, stopId, tripHeaderId, lineQS);
            tripTime.VehicleType = vehicleType;
            TripTimes.Add(tripTime);
        }
        public void AddLog(LogType type, string description)
        {
            Logs.Add(new Log(type, description));
        }

        /// <summary>
        /// Writes to the last route header only and throws when none has been added.
        /// </summary>
        public void SetLastRouteHeaderNumberOfStops(int numberOfStops)
        {
            RouteHeaders[RouteHeaders.Count - 1].NumberOfStops = numberOfStops;
        }

        /// <summary>
        /// On an unknown operator-plus-number key this logs and returns -1, and callers store that
        /// -1 as the ServiceId rather than stopping.
        /// </summary>
        public int GetServiveIdByQS(string lineQS)
        {
            var serviceId = lineQS.QSServiceOperatorId() + lineQS.QSServiceNumber();
            if (_serviesSearchHelper.ContainsKey(serviceId))
            {
                return _serviesSearchHelper[serviceId].ServiceId;
            }

            AddLog(LogType.ServiceException,
                "Could not find this service, QS Header " + lineQS);
            return -1;
        }

        public int GetServiceByOpCodeAndLine(string opCodeAndLine)
        {
            if (_serviesSearchHelper.ContainsKey(opCodeAndLine))
            {
                return _serviesSearchHelper[opCodeAndLine].ServiceId;
            }

            AddLog(LogType.ServiceException,
                "Could not find this service: " + opCodeAndLine);
            return -1;
        }
        /// <summary>
        /// An unknown code gets a suspended placeholder stop, a StopNotFoundException log entry,
        /// and the new ID is returned, so each miss grows Stops. The -1 return is reached only if
        /// the placeholder did not reach the lookup.
        /// </summary>
        public int GetStopIdByStopLocation(string location)
        {
            if (_stopsSearchHelper.ContainsKey(location))
            {
                return _stopsSearchHelper[location];
            }
            AddStopWithoutStopQLGroupe(location);
            AddLog(LogType.StopNotFoundException, location);
            if (_stopsSearchHelper.ContainsKey(location))
            {
                return _stopsSearchHelper[location];
            }
            return  -1;
        }

        /// <summary>
        /// Exact-name match. A miss is logged and mapped to the "U" direction, or to -1 if no "U"
        /// direction has been added.
        /// </summary>
        public int GetRouteDirectionIdByName(string name)
        {
            var direction = RouteDirections.FirstOrDefault(r => r.Name == name);
            if (direction != null)
            {
                return direction.RouteDirectionId;
            }
            AddLog(LogType.RouteDirectionException,
                "Could not find direction name:" + name + " ,we map it to unknown direction.");
            direction = RouteDirections.FirstOrDefault(r => r.Name == "U");
            return direction?.RouteDirectionId ?? -1;
        }

        /// <summary>
        /// Replaces the stop lookup with the given stops and continues numbering from their highest
        /// StopId. These stops are not added to Stops, so that list holds only newly imported ones.
        /// ToDictionary throws on a repeated code, Max throws on an empty list, and calling this
        /// after stops were added drops their lookup entries.
        /// </summary>
        public void InitiateStopLookup(List<Stop> existingStops)
        {
            _stopsSearchHelper = existingStops.ToDictionary(s => s.Code, s => s.StopId);
            _stopId = existingStops.Max(x => x.StopId);
        }

        /// <summary>
        /// Rough size in megabytes: each list's first element Size() times its count,
        /// integer-divided by 1024 twice per list, so any list under 1 MB adds 0, as does an empty
        /// list. Only these seven lists are counted.
        /// </summary>
        public long Size()
        {
            var size = 0L;
            size += RouteHeaders.Any() ? RouteHeaders.First().Size() * RouteHeaders.Count / 1024 / 1024 : 0;
            size += RouteStops.Any() ? RouteStops.First().Size() * RouteStops.Count / 1024 / 1024 : 0;
            size += Routes.Any() ? Routes.First().Size() * Routes.Count / 1024 / 1024 : 0;
            size += Services.Any() ? Services.First().Size() * Services.Count / 1024 / 1024 : 0;
            size += Stops.Any() ? Stops.First().Size() * Stops.Count / 1024 / 1024 : 0;
            size += TripHeaders.Any() ? TripHeaders.First().Size() * TripHeaders.Count / 1024 / 1024 : 0;
            size += TripTimes.Any() ? TripTimes.First().Size() * TripTimes.Count / 1024 / 1024 : 0;
            return size;
        }
        /// <summary>
        /// A service miss logs and yields -1, which then becomes part of the key; the indexer
        /// throws if the key is absent.
        /// </summary>
        private int GetRouteHeaderIdByQS(string lineQS)
        {
            return _routeHeadersSearchHelper[lineQS.QSCode() + GetServiveIdByQS(lineQS).ToString()].RouteHeaderId;
        }

        /// <summary>
        /// Reads the location from both lines with the QL extractor, so it compares the same
        /// character positions of each record.
        /// </summary>
        private static bool LinesAreForSameStop(string lineQL, string lineQB)
        {
            if (lineQL.QLStopLocation() == lineQB.QLStopLocation())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Groups times by trip in list order and treats a trip as crossing midnight when its last
        /// arrival is more than 720 below its first departure. At each drop in arrival between
        /// neighbouring times, 2400 is added to the arrival and departure of every later time, in
        /// place. Example: a first departure of 2330 and a last arrival of 30 give -2300, past
        /// -720, so stops at 2355 then 5 turn the 5 into 2405. A negative span of 720 or less is
        /// left unchanged.
        /// </summary>
        public void UpdatePassingMidNightServicesTo24Plus()
        {
            var result = TripTimes.GroupBy(p => p.TripHeaderId,
                (key, g) => new { TripHeaderId = key, TripTimes = g.ToList() });
            foreach (var tripHeaderTripTimes in result)
            {
                var depTime = tripHeaderTripTimes.TripTimes.First().DepartureTime;
                var operationTimeInMinutes = tripHeaderTripTimes.TripTimes.Last().ArrivalTime - depTime;
                if (operationTimeInMinutes < 0 && Math.Abs(operationTimeInMinutes) > 12 * 60)
                {
                    for (var i = 0; i < tripHeaderTripTimes.TripTimes.Count - 1; i++)
                    {
                        if (tripHeaderTripTimes.TripTimes[i].ArrivalTime > tripHeaderTripTimes.TripTimes[i + 1].ArrivalTime)
                        {
                            for (var j = i + 1; j < tripHeaderTripTimes.TripTimes.Count; j++)
                            {
                                tripHeaderTripTimes.TripTimes[j].ArrivalTime += 2400;
                                tripHeaderTripTimes.TripTimes[j].DepartureTime += 2400;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Speed for a road code, where the reverse direction mirrors Speed while BothDirection is
    /// true, which is the default.
    /// </summary>
    public class RoadSpeed
    {
        public RoadSpeed()
        {
            BothDirection = true;
        }
        private double _reverseSpeed;
        public int Code { get; set; }
        public string RoadName { get; set; }
        public virtual double Speed { get; set; }
        public bool BothDirection { get; set; }
        /// <summary>
        /// The setter always stores the value, but the getter returns Speed while BothDirection is
        /// true, so a stored reverse speed only shows once BothDirection is false.
        /// </summary>
        public virtual double ReverseSpeed
        {
            get
            {
                return BothDirection ? Speed : _reverseSpeed;
            }
            set
            {
                _reverseSpeed = value;
            }
        }
    }

}
