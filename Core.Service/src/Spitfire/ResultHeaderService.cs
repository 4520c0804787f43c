/*
 * Builds the read models for accessibility result headers and PTAL result headers. It lists
 * completed headers with their result counts, pages and counts report rows for one header, deletes
 * PTAL headers, and turns a header's settings into label-to-value dictionaries for display. Every
 * public method opens its own context or connection for the active project and disposes it before
 * returning, or when enumeration ends. Origin and destination names, PT network names and PTAL
 * item counts come from the injected services, while result counts per header come from one
 * grouped SQL query. Copying between entities and contracts goes through the static AutoMapper
 * Mapper, so its configuration must be set up before any method here is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Contract;
using Core.Contract.Data;
using Core.Contract.Helpers;
using GARLELIO.Services.Data.Entities;
using Core.Contract.Enumeration;
using Dapper;
using AutoMapper; // For Map
using System.Data;
using Spitfire.Contract;
using Core.Contract.Interfaces.Spitfire;
using Core.Contract.Interfaces;
using Privora.IO.Contract.CIF.Lite;
using Core.Common.Enumerations;
using Core.Contract.Spitfire;
using System.Data.SqlClient;
using System.Threading.Tasks;
using GARLELIO.Services.Data;
using AccessibilityType = Core.Contract.Enumeration.AccessibilityType;
using CalculationType = Core.Contract.Enumeration.CalculationType;

namespace Core.Service.Spitfire
{
    public partial class ResultHeaderService : HeaderedBaseService, IResultHeaderService, IHeaderedService
    {
        private const string NegativePTALMessage = "Please be aware the PTAL result comparison has created negative values, for the creation of visual outputs these will be reset to 0.";
        private readonly IDestinationHeaderService _destinationHeaderService;
        private readonly IOriginHeaderService _originHeaderService;
        private readonly IPTNetworkService _ptNetworkService;
        private readonly IResultService _resultService;
        private readonly IPTALDatabaseService _ptalDatabaseService;
        private readonly ITripTimeService _tripTimeService;

        /// <summary>
        /// Stores the collaborating services, which are held for the life of this instance and
        /// shared by all the methods below.
        /// </summary>
        public ResultHeaderService(IDestinationHeaderService destinationHeaderService, IOriginHeaderService originHeaderService, IPTNetworkService ptNetworkService, IResultService resultService, IPTALDatabaseService ptalDatabaseService, ITripTimeService tripTimeService)
        {
            this._destinationHeaderService = destinationHeaderService;
            this._originHeaderService = originHeaderService;            
            this._ptNetworkService = ptNetworkService;
            this._resultService = resultService;
            this._ptalDatabaseService = ptalDatabaseService;
            this._tripTimeService = tripTimeService;
        }

        /// <summary>
        /// Copies a ResultHeader entity into a new contract through the static AutoMapper
        /// configuration, which must already be initialized or Map throws.
        /// </summary>
        public ResultHeaderContract MapToContractObject(ResultHeader item)
        {
            // The map, with Results ignored, is set up in SpitfireMappingProfile.
            return Mapper.Map<ResultHeader, ResultHeaderContract>(item);
        }

        /// <summary>
        /// Does the reverse of MapToContractObject, building a new entity from the contract with
        /// the same static configuration.
        /// </summary>
        public ResultHeader MapToEntityObject(ResultHeaderContract item)
        {
            return Mapper.Map<ResultHeaderContract, ResultHeader>(item);
        }

        /// <summary>
        /// Returns one row per ResultHeaderId with the number of Result rows under it, so callers
        /// can show counts without loading the results themselves. A header with no results
        /// produces no row at all.
        /// </summary>
        private IEnumerable<ResultCount> GetResultCountItems()
        {
            //This key is used to track the results in the database instead of loading everything into memory. Without this the application tends to
            //die on platforms with low memory
            const string query = @"SELECT COUNT(ResultId) as Count, ResultHeaderId
        FROM .[Result]
        GROUP BY ResultHeaderId";

            //use Task to avoid dead lock.
            return Task.Run(() =>
            {
                // The connection is created for the currently active project and disposed when the
                // lambda returns.
                using (var spitfireConn = DbConnectionFactory.CreateConnectionBasedonActiveProject() as SqlConnection)
                {
                    // Dapper buffers the rows into a list by default, so the sequence is fully
                    // read before the using block closes the connection. The 1200 second timeout
                    // leaves room for the grouped count over a large table.
                    return spitfireConn.Query<ResultCount>(query, null, commandTimeout: 1200);

                }
            }).ConfigureAwait(false).GetAwaiter().GetResult();
            
        }

        /// <summary>
        /// Lazily yields every completed result header, newest id first, with origin and
        /// destination names and its result count filled in. Because this is an iterator, nothing
        /// runs until the caller starts enumerating, not even the count query. The context stays
        /// open until enumeration finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<Core.Contract.Spitfire.ResultHeaderContract> GetAll()
        {
            // GROUP BY makes each ResultHeaderId unique, so ToDictionary cannot hit a duplicate
            // key here.
            var resultCountItems = GetResultCountItems().ToDictionary(x => x.ResultHeaderId,x=>x.Count);

            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                // Status is stored as an int, so the enum is cast for the comparison, and headers
                // in any other state are left out.
                foreach(var item in spitfireContext.ResultHeaders.Where(x => x.Status == (int)DomainStatus.Completed).OrderByDescending(o => o.ResultHeaderId))
                {
                    ResultHeaderContract resultHeader = new ResultHeaderContract();
                    Mapper.Map(item, resultHeader);

                    resultHeader.DestinationHeaderName = _destinationHeaderService.GetNameById(item.DestinationHeaderId);
                    resultHeader.OriginHeaderName = _originHeaderService.GetNameById(item.OriginHeaderId);
                    // A header missing from the dictionary has no results, so it gets 0. For
                    // example, counts {7:120} give header 7 a value of 120 and header 8 a value of
                    // 0.
                    resultHeader.NumberOfItems = resultCountItems.ContainsKey(item.ResultHeaderId) ? resultCountItems[item.ResultHeaderId] : 0;

                    yield return resultHeader;
                }
            }
        }

        /// <summary>
        /// Lazily yields every PTAL result header, newest id first. Each one gets two display names
        /// looked up from its base and future result header ids, plus the number of PTAL rows
        /// stored under it. The context stays open for the whole enumeration.
        /// </summary>
        public IEnumerable<Core.Contract.Spitfire.PTALResultHeaderContract> GetAllPTAL()
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                foreach (var item in spitfireContext.PTALResultHeaders.OrderByDescending(o => o.PTALResultHeaderId))
                {
                    PTALResultHeaderContract resultHeader = new PTALResultHeaderContract();
                    Mapper.Map(item, resultHeader);

                    resultHeader.DestinationHeaderName = _destinationHeaderService.GetNameById(item.BaseResultHeaderId);
                    resultHeader.JobName= _destinationHeaderService.GetNameById(item.FutureResultHeaderId);
                    // Calls the PTAL database service once per header to get this count.
                    resultHeader.NumberOfItems = _ptalDatabaseService.GetByResultHeaderId(item.PTALResultHeaderId).Count();

                    yield return resultHeader;
                }
            }
        }

        /// <summary>
        /// Removes one PTAL result header and saves at once. First throws InvalidOperationException
        /// when no header has this id, so nothing is deleted in that case.
        /// </summary>
        public void DeletePTAL(int headerId)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                spitfireContext.PTALResultHeaders.Remove(spitfireContext.PTALResultHeaders.First(h => h.PTALResultHeaderId == headerId));
                spitfireContext.SaveChanges();
            }
        }

        /// <summary>
        /// Returns one page of report rows for a result header, where start is the number of rows
        /// to skip and size is the page length. For example, start 50 and size 25 give rows 51 to
        /// 75 of the sorted list, and a start past the end gives an empty list.
        /// </summary>
        public List<ResultReportItem> GetResultReportByPage(int resultHeaderId, int start, int size)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                // Sorting by origin and then destination before Skip and Take fixes the row order,
                // so consecutive pages neither repeat nor drop rows.
                return Mapper.Map<List<ResultReportContract>, List<ResultReportItem>>(GetResultReportQueryable(resultHeaderId)
                    .OrderBy(r => r.OriginId)
                    .ThenBy(r => r.DestinationId)
                    .Skip(start)
                    .Take(size)
                    .ToList());
            }
        }

        /// <summary>
        /// Counts the same query that GetResultReportByPage pages through, so a caller can work out
        /// page totals. For example, 120 rows at size 50 make three pages.
        /// </summary>
        public int GetResultReportCount(int resultHeaderId)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                return GetResultReportQueryable(resultHeaderId).Count();
            }
        }

        /// <summary>
        /// Loads one result header and hands it to InitiateResultReport to build the report header.
        /// </summary>
        public ResultReport GetResultReportHeader(int resultHeaderId)
        {
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                // First throws InvalidOperationException if no header has this id.
                ResultHeader header = spitfireContext.ResultHeaders.First(o => o.ResultHeaderId == resultHeaderId);

                return InitiateResultReport(header);
            }
        }

        /// <summary>
        /// Builds a label-to-value dictionary describing how a result header was configured, with
        /// each label already ending in ": " for display. Which entries are added depends on the
        /// accessibility type, calculation type and calculation mode. Entries whose value ends up
        /// null or empty are removed before returning.
        /// </summary>
        public Dictionary<string, string> GetOtherInfoes(string id)
        {
            int integerId;
            // A non-numeric id leaves integerId at 0, so "abc" and "0" both return the empty
            // dictionary below.
            int.TryParse(id, out integerId);
            if (integerId == 0)
            {
                return new Dictionary<string, string>();
            }

            bool hasNoResult;
            AccessibilityType type;
            Dictionary<string, string> others;
            using (var spitfireContext = DbContextFactory.CreateContextBasedonActiveProject())
            {
                // Single throws if the id matches no header or more than one.
                ResultHeader result = spitfireContext.ResultHeaders.Single(x => x.ResultHeaderId == integerId);

                //check if the result does not has any relationship with results
                hasNoResult = !spitfireContext.Results.Any(item => item.ResultHeaderId == result.ResultHeaderId);

                // The stored string must match an AccessibilityType member name, or Enum.Parse
                // throws ArgumentException.
                type = (AccessibilityType)Enum.Parse(typeof(AccessibilityType), result.AccessibilityType);

                others = new Dictionary<string, string>();

                //children jobs should not display this info
                if (result.ResultHeaderId1 <= 0)
                {
                    // A header whose ResultHeaderId1 is positive gets none of these entries, so it
                    // returns an empty dictionary.
                    others.Add("Created On: ", result.CreatedOn.ToString());

                    if (result.PTNetworkId != null && result.PTNetworkId > 0)
                    { others.Add("PTNetwork Name: ", ((PTNetwork)_ptNetworkService.GetSingle((int)result.PTNetworkId)).Name); }

                    if (result.RoadNetworkId != null && result.RoadNetworkId > 0)
                    {  others.Add("Road Network Name: ", spitfireContext.RoadNetworks.FirstOrDefault(x => x.RoadNetworkId == result.RoadNetworkId.Value).Name); }

                    others.Add("Result Header Name: ", result.Name);

                    if (result.OriginHeaderId != null && result.OriginHeaderId > 0)
                    { others.Add("Origin Header Name: ", _originHeaderService.GetNameById(result.OriginHeaderId)); }

                    if (result.DestinationHeaderId != null && result.DestinationHeaderId > 0)
                    { others.Add("Destination Header Name: ", _destinationHeaderService.GetNameById(result.DestinationHeaderId)); }

                    others.Add("Accessibility Type: ", type.ToNullSafeString());
                    others.Add("Direction: ", result.Direction.ToNullSafeString());
                    // N2 gives two decimals with group separators in the current culture, so
                    // 1234.5 becomes "1,234.50" under an English culture. A null bound shows
                    // "N/A".
                    others.Add("Minimum Value: ", result.MinValidValue == null ? "N/A" : result.MinValidValue.Value.ToString("N2"));
                    others.Add("Maximum Value: ", result.MaxValidValue == null ? "N/A" : result.MaxValidValue.Value.ToString("N2"));
                    others.Add("Ignore Value: ", result.IgnoreValue == null ? "N/A" : result.IgnoreValue.Value.ToString("N2"));

                    if (type == AccessibilityType.PublicTransport || type == AccessibilityType.Combined)
                    {
                        others.Add("Selected PT Vehicle Types: ", result.SelectedPTVehicleTypes.ToNullSafeString());
                        others.Add("Selected DRT Services: ", result.SelectedDRTServices.ToNullSafeString());
                        others.Add("Working Period Week Day: ",result.WorkingPeriodWeekDay.ToNullSafeString());

                        // CalculationType is stored as text, so it is compared with the enum
                        // member's name. Arrive-by and depart-at each show one time and its
                        // window, and any other value shows the working period start and end.
                        if (result.CalculationType == RaptorCalculationType.ArriveByRaptor.ToString())
                        {
                            others.Add("Arrive By: ", result.WorkingPeriodArrivalTime.ToString("HH:mm"));
                            others.Add("Arrival Window: ", (result.MaximumWaitTime?.ToString()) ?? "N/A");
                        }
                        else if (result.CalculationType == RaptorCalculationType.DepartAtRaptor.ToString())
                        {
                            others.Add("Depart At: ", result.WorkingPeriodDepartureTime.ToString("HH:mm"));
                            others.Add("Departure Window: ", (result.MaximumWaitTime?.ToString()) ?? "N/A");
                        }
                        else
                        {
                            others.Add("Working Period Start Time: ", result.WorkingPeriodDepartureTime.ToString("HH:mm"));
                            others.Add("Working Period End Time: ", result.WorkingPeriodArrivalTime.ToString("HH:mm"));
                        }

                        // Each Has flag gates its value: a null or false flag shows "N/A", and the
                        // value is shown only when the flag is true. The same pattern repeats for
                        // the optional limits below.
                        others.Add("Stop Frequency Per Hour: ", (result.HasStopFrequency == null || !(bool)result.HasStopFrequency) ? "N/A" : result.StopFrequencyPerHour.ToString());
                        others.Add("Time Catchment: ", (result.HasTimeCatchment == null || !(bool)result.HasTimeCatchment) ? "N/A" : result.TimeCatchment.ToString());
                    }
                    else
                    {
                        others.Add("Calculation Type: ", result.CalculationType.ToNullSafeString());

                        if (result.CalculationType == CalculationType.TimeCatchment.ToString())
                        {
                            others.Add("Time Catchment: ", (result.HasTimeCatchment == null || !(bool)result.HasTimeCatchment) ? "N/A" : result.TimeCatchment.ToString());
                        }
                        else
                        {
                            others.Add("Distance Catchment: ", (result.HasDistanceCatchment == null || !(bool)result.HasDistanceCatchment) ? "N/A" : result.DistanceCatchment.ToString());
                        }
                    }
                    
                    // The #.## format rounds to two places and drops trailing zeros, so 4.8 prints
                    // as "4.8" and 5 as "5". Zero prints as an empty string, which the clean-up
                    // loop at the end then removes.
                    others.Add("Walk Speed (When Not On Network): ", string.Format("{0:#.##}", Core.Contract.ActiveProjectSettings.SpeedUnit == SpeedUnit.Mile ? SpeedUnitHelper.ConvertKphToMph(result.WalkSpeedWhenNotOnNetwork) : result.WalkSpeedWhenNotOnNetwork));
                    others.Add("Walk Variance (When Not On Network): ", result.WalkVarianceWhenNotOnNetwork.ToNullSafeString());
                    others.Add("Max. OD Distance (Crow Flies): ", result.MaxODCrowFliesDistance.ToNullSafeString());
                    others.Add("Return Accessible Result Only: ", result.ReturnAccessibleResultOnly.ToNullSafeString());
                    others.Add("Limit Number of Destinations Per Origins: ", (result.IsNumberOfDestinationPerOriginLimited == null || !(bool)result.IsNumberOfDestinationPerOriginLimited) ? "N/A" : result.MaxNumberOfDestinationPerOrigin.ToString());
                    others.Add("Max. OD Connector Length: ", result.MaxExternalConnectionDistance.ToNullSafeString());

                    if (type == AccessibilityType.CrowFlies)
                    {
                        others.Add("Speed Column: ", result.SpeedColumn);
                    }

                    if (type == AccessibilityType.PublicTransport || type == AccessibilityType.Combined)
                    {
                        others.Add("Max. Internal Connection Distance: ", result.MaxInternalConnectionDistance.ToNullSafeString());
                        others.Add("InVehicle Interchange Penalty: ", result.InterchangePenalty.ToNullSafeString());
                        others.Add("Stop Hopping Penalty: ", result.StopHoppingPenalty.ToNullSafeString());
                        others.Add("Stop Clustering: ", (result.HasStopClustering == null || !(bool)result.HasStopClustering) ? "N/A" : result.StopClusteringAccuracy.ToString());
                    }

                    if (type == AccessibilityType.Combined)
                    {
                        others.Add("Max. Connection Distance To First Stop: ", result.MaxConnectionDistanceToFirstStopInPTRoadWhenWeAreInRoad.ToNullSafeString());
                        others.Add("Max. Number of First Stops: ", (result.ApplyMaxNumberOfFirstStops == null || !(bool)result.ApplyMaxNumberOfFirstStops) ? "N/A" : result.MaxNumberOfFirstStops.ToString());
                        others.Add("Max. Number Of Interchanges: ", (result.ApplyMaxNumberOfInterchanges == null || !(bool)result.ApplyMaxNumberOfInterchanges) ? "N/A" : result.MaxNumberOfInterchanges.ToString());
                        others.Add("Use Road Network For Internal Interchange: ", result.UseRoadNetworkForInternalInterchange.ToNullSafeString());
                    }

                    // PublicTransport and Combined label the buffer as covering both networks,
                    // while other types label it as the road network only.
                    var networkInformationDescription = type == AccessibilityType.PublicTransport || type == AccessibilityType.Combined ? "PT And Road Network Buffer: " : "Road Network Buffer: ";
                    others.Add(networkInformationDescription, (result.ApplyExtentToRoadNetwork == null || !(bool)result.ApplyExtentToRoadNetwork) ? "N/A" : result.ExtentBufferForRoadNetwork.ToString());
                    others.Add("Normalize Roads: ", result.NormalizeRoads.ToNullSafeString());

                    // OD matching is listed for every calculation mode except Output.
                    if (result.CalculationMode != CalculationMode.Output.ToString())
                    { others.Add("OD Matched: ", result.IsODMatching.ToNullSafeString()); }

                    if (type == AccessibilityType.PublicTransport || type == AccessibilityType.Combined)
                    { others.Add("Enhanced Output: ", result.EnhancedOutput.ToNullSafeString()); }

                    // Shows True when at least one Result row belongs to this header.
                    others.Add("Save as CSV: ", (!hasNoResult).ToString());
                }
                
                // The keys are copied to a list first because removing entries while enumerating
                // the dictionary itself would throw. This drops every entry whose value is null or
                // empty, such as a null SpeedColumn or name.
                foreach(var otherInfoe in others.Where(otherInfoe => string.IsNullOrEmpty(otherInfoe.Value)).Select(otherInfoe => otherInfoe.Key).ToList())
                {
                    others.Remove(otherInfoe);
                }
            }

            return others;
        }
        
        /// <summary>
        /// Flattens a PTAL header's settings under fixed keys, reading the shared working-period
        /// and walk fields through a ResultHeaderContract cast. Times use ToShortTimeString, so
        /// their format follows the current culture.
        /// </summary>
        public Dictionary<string, string> GetPTALOtherInfoes(PTALResultHeaderContract ptalResultHeaderContract) 
        {
            // The two per-vehicle dictionaries become key:value pairs joined by a comma and two
            // spaces, so Bus 640 and Rail 960 give "Bus:640,  Rail:960". Both dictionaries must be
            // non-null, or Select throws ArgumentNullException.
            return new Dictionary<string, string>
                                { 
                                    { "StartTime", ((ResultHeaderContract)ptalResultHeaderContract).WorkingPeriodDepartureTime.ToShortTimeString() },
                                    { "EndTime", ((ResultHeaderContract)ptalResultHeaderContract).WorkingPeriodArrivalTime.ToShortTimeString() },
                                    { "WeekDay", ((ResultHeaderContract)ptalResultHeaderContract).WorkingPeriodWeekDay },
                                    { "NumberOfItems", ((ResultHeaderContract)ptalResultHeaderContract).NumberOfItems.ToString() },
                                    { "GridSize", ptalResultHeaderContract.GridSize.ToString() },
                                    { "VehicleDistanceCatchment", string.Join(",  ",ptalResultHeaderContract.VehicleDistanceCatchment.Select(d => string.Format("{0}:{1}",d.Key,d.Value))) },
                                    { "VehicleTimeReliability", string.Join(",  ",ptalResultHeaderContract.VehicleTimeReliability.Select(d => string.Format("{0}:{1}",d.Key,d.Value))) },
                                    { "WalkSpeedWhenNotOnNetwork", ((ResultHeaderContract)ptalResultHeaderContract).WalkSpeedWhenNotOnNetwork.ToString() },
                                    { "WalkVarianceWhenNotOnNetwork", ((ResultHeaderContract)ptalResultHeaderContract).WalkVarianceWhenNotOnNetwork.ToString() }
                                };
        }
    }
}
