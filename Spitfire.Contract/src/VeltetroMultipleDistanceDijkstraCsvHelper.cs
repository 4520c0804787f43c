/*
 * Turns public-transport journey results into summary rows appended to a CSV file. Each result's
 * route is split into time per travel mode, a distance that mixes in-vehicle straight-line legs
 * with a walking estimate, an interchange count, and up to sixteen groups of boarding-stop columns
 * with service frequency details. SaveAsCsv drives the work: it creates a timestamped report
 * folder, then runs CalculateExtraFields on every result before any row is written.
 * CalculateExtraFields dumps each route to CSV and XML, rewrites the route's inter-stop times in
 * place through UpdateInterStopTime, and dumps it again to a second folder. It then reads those
 * rewritten times when splitting time by mode, and UpdateServiceFrequency fills the numbered stop
 * columns of the PathlinsResult row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Privora.IO.Contract.CIF.Lite;
using PointMap;
using PointMap.Data;
using PointMap.Geometry;

namespace Spitfire.Contract
{
    /// <summary>
    /// Adds a transit-specific CSV export to MultipleDistanceDijkstraCsvHelper; AddCsvHeader and
    /// AppendTextFile, called unqualified below, come from that base.
    /// </summary>
    public class VeltetroMultipleDistanceDijkstraCsvHelper : MultipleDistanceDijkstraCsvHelper
    {

        /// <summary>
        /// Writes one row per result to filename. The default header names nineteen summary columns
        /// and sixteen groups of four stop columns, eighty-three in all, in the same order as the
        /// PathlinsResult properties, so a change to those properties needs a matching header
        /// string. stopServiceInfo is keyed by stop id and then by route header id;
        /// tripHeaderToRouteHeader links a trip id to that route header id.
        /// </summary>
        public static void SaveAsCsv(List<PTResult> results, string filename, List<string> ignoreColumns,
            double defaultSpeed,
            Dictionary<string, Dictionary<int, KeyValuePair<double, string>>> stopServiceInfo,
            IDictionary<int, int> tripHeaderToRouteHeader, IDictionary<int, VehicleType> tripHeaderToVt, int invehiclePenalty,
            string headerString = "OriginId,DestinationId,TotalJourneyTime,TotalJourneyDistance,TotalNumberOfInterchange,IsDirectWalk,NoneTime,BusTime,GuidedBuswayTime,CoachTime,TramTime,NationalRailTime,LightRailTime,TubeTime,FerryTime,PlaneTime,CableCarTime,MetroTime,WalkTime,InterchangeStopCode01,ServiceFrequency01,ServiceFrequencyDescription01,DepartureStopCode01,InterchangeStopCode02,ServiceFrequency02,ServiceFrequencyDescription02,DepartureStopCode02,InterchangeStopCode03,ServiceFrequency03,ServiceFrequencyDescription03,DepartureStopCode03,InterchangeStopCode04,ServiceFrequency04,ServiceFrequencyDescription04,DepartureStopCode04,InterchangeStopCode05,ServiceFrequency05,ServiceFrequencyDescription05,DepartureStopCode05,InterchangeStopCode06,ServiceFrequency06,ServiceFrequencyDescription06,DepartureStopCode06,InterchangeStopCode07,ServiceFrequency07,ServiceFrequencyDescription07,DepartureStopCode07,InterchangeStopCode08,ServiceFrequency08,ServiceFrequencyDescription08,DepartureStopCode08,InterchangeStopCode09,ServiceFrequency09,ServiceFrequencyDescription09,DepartureStopCode09,InterchangeStopCode10,ServiceFrequency10,ServiceFrequencyDescription10,DepartureStopCode10,InterchangeStopCode11,ServiceFrequency11,ServiceFrequencyDescription11,DepartureStopCode11,InterchangeStopCode12,ServiceFrequency12,ServiceFrequencyDescription12,DepartureStopCode12,InterchangeStopCode13,ServiceFrequency13,ServiceFrequencyDescription13,DepartureStopCode13,InterchangeStopCode14,ServiceFrequency14,ServiceFrequencyDescription14,DepartureStopCode14,InterchangeStopCode15,ServiceFrequency15,ServiceFrequencyDescription15,DepartureStopCode15,InterchangeStopCode16,ServiceFrequency16,ServiceFrequencyDescription16,DepartureStopCode16",
            bool withHeader = false)
        {
            // The header is written before any row is appended.
            if (withHeader)
            {
                AddCsvHeader(filename, headerString);
            }

            // Created once per call; every result's route dump goes into these two folders.
            var folders = CreatePathFolder(filename);

            // ToList forces every CalculateExtraFields call, with its per-route file writes, to
            // finish before the CSV text is built. Most failures inside that method are caught
            // there, so a failing result still yields a partly filled row.
            var changes = results.Select(r => CalculateExtraFields(r, stopServiceInfo, tripHeaderToRouteHeader, tripHeaderToVt, defaultSpeed, folders, invehiclePenalty)).ToList();

            // ignoreColumns drops the named properties from the output; values are quoted with a
            // double quote and separated by commas.
            var result = changes.ToCSV('"', ',', false, ignoreColumns).ToString();

            // The whole batch is appended in one write after all rows are built.
            AppendTextFile(filename, result);
        }
    
        /// <summary>
        /// Builds the summary row for one result. Identity fields are copied first, and the
        /// interchange count is set even without a route. With a route, the per-route files are
        /// written and inter-stop times rewritten. Then, for a journey that is not a direct walk,
        /// the mode times, stop columns and distance are computed. Walk time, total time and
        /// distance are rounded to two places at the end.
        /// </summary>
        private static PathlinsResult CalculateExtraFields(PTResult ptResult, IDictionary<string, Dictionary<int, KeyValuePair<double, string>>> stopServiceInfo, IDictionary<int, int> tripHeaderToRouteHeader, IDictionary<int, VehicleType> tripHeaderToVt, double defaultSpeed, Tuple<string, string> pathFolder, int invehiclePenalty)
        {
            var res = new PathlinsResult()
            {
                OriginId = ptResult.OriginId,
                DestinationId = ptResult.DestinationId,
                IsDirectWalk = ptResult.IsDirectWalk,
                TotalJourneyDistance = ptResult.TotalJourneyDistance,
                TotalJourneyTime = ptResult.TotalJourneyTime
            };

            // Counts distinct real trip ids (-1 and 0 are excluded), subtracts one and floors the
            // result at zero. A route using trips 5, 5, 7 and 9 has three distinct trips and so
            // two interchanges; a null route or a pure walk gives 0.
            res.TotalNumberOfInterchange = Math.Max(0, (ptResult.Route?.Where(x => x.TripHeaderId != -1 && x.TripHeaderId != 0)
                    .Select(r => r.TripHeaderId).Distinct().Count() ?? 0) - 1);

            // Without a route only the copied fields and zero interchanges are returned; mode
            // times stay 0 and WalkTime is not set.
            if (ptResult.Route == null)
                return res;

            try
            {
                // Files are named OriginId_DestinationId, so a repeated origin-destination pair
                // written to the same folder overwrites its earlier files.
                if (!string.IsNullOrEmpty(pathFolder.Item1))
                {
                    // The first folder keeps the route as received, before its inter-stop times
                    // are rewritten.
                    ptResult.Route.ToCSVFile('"', ',', Path.Combine(pathFolder.Item1, $"{ptResult.OriginId}_{ptResult.DestinationId}.csv"));
                    ptResult.Route.ToList().SaveAsXML(typeof(List<PTRouteItem>), Path.Combine(pathFolder.Item1, $"{ptResult.OriginId}_{ptResult.DestinationId}.xml"));
                    // Rewrites InterStopTime on the route items themselves. The mode-time loop
                    // below therefore reads the updated values, and the second folder holds the
                    // route after the change.
                    UpdateInterStopTime(ptResult.Route, invehiclePenalty);
                    ptResult.Route.ToCSVFile('"', ',', Path.Combine(pathFolder.Item2, $"{ptResult.OriginId}_{ptResult.DestinationId}.csv"));
                    ptResult.Route.ToList().SaveAsXML(typeof(List<PTRouteItem>), Path.Combine(pathFolder.Item2, $"{ptResult.OriginId}_{ptResult.DestinationId}.xml"));
                }
            }
            catch { }


            // From here on, a failure is logged to a file in the report folder, and the row is
            // returned as filled up to that point.
            try
            {
                // Walk time is taken as given and also seeds the running total that caps the
                // mode-time loop.
                res.WalkTime = ptResult.TotalWalkTime;

                // Direct walks skip every mode time, stop column and distance calculation, so they
                // keep the distance copied from the input.
                if (!ptResult.IsDirectWalk)
                {
                    //Service Frequncy section
                    var firstStops = ptResult.Route.Where(s => s.JourneyType != JourneyType.Walk).GroupBy(n => n.TripHeaderId)
                        .Select(g => new { TripHeaderId = g.Key, Stop = g.Select(s => s.StopId).First() });
                    // Maps the first stop of each trip to that trip's id, with walk items dropped
                    // and groups in order of first appearance. The Where is evaluated lazily while
                    // the loop adds entries. When two trips board at the same stop, only the
                    // earlier trip is kept, which keeps Add from meeting a duplicate key.
                    var firstStopIdByJourneyType = new Dictionary<string, int>();
                    foreach (var v in firstStops.Where(f => !firstStopIdByJourneyType.ContainsKey(f.Stop)))
                    {
                        firstStopIdByJourneyType.Add(v.Stop, v.TripHeaderId);
                    }

                    var lastStops = ptResult.Route.Where(s => s.JourneyType != JourneyType.Walk).GroupBy(n => n.TripHeaderId)
                        .Select(g => new { TripHeaderId = g.Key, Stop = g.Select(s => s.StopId).Last() });
                    // Maps each trip id to its last non-walk stop. GroupBy yields one group per
                    // trip, so every trip in the first map has an entry here, and the
                    // DepartureStopCode lookups rely on that.
                    var lastStopIdByJourneyType = new Dictionary<int, string>();
                    foreach (var v in lastStops.Where(f => !lastStopIdByJourneyType.ContainsKey(f.TripHeaderId)))
                    {
                        lastStopIdByJourneyType.Add(v.TripHeaderId, v.Stop);
                    }

                    // Fills up to sixteen numbered stop groups from the two maps.
                    UpdateServiceFrequency(res, firstStopIdByJourneyType, lastStopIdByJourneyType, stopServiceInfo, tripHeaderToRouteHeader, tripHeaderToVt);
                    //Service Frequncy section

                    var dd = ptResult.Route.Where(s => s.JourneyType != JourneyType.Walk).GroupBy(n => n.TripHeaderId)
                        .Select(g => new { TripHeaderId = g.Key, Stops = g.Select(s => s.StopId) })
                        .Where(t => t.Stops.Count() > 1)
                        .Select(t => t.Stops.Last()).ToArray();

                    // dd holds the last stop of each trip that has more than one stop, in trip
                    // order; these are the alighting stops. Its final entry marks the journey's
                    // last alighting stop, or this is empty when no trip has two stops.
                    var lastAlightingStop = dd.Any() ? dd.Last() : string.Empty;
                    // The running total starts from walk time, so in-vehicle time is counted only
                    // up to what remains of the journey.
                    var spendTime = res.WalkTime;
                    // Stops before the last item, or once the running total reaches the journey
                    // time less one penalty per interchange less 0.5. Example: a total of 60, 2
                    // interchanges and a penalty of 5 give a limit of 49.5. With walk time 10,
                    // mode time is added until the total reaches 49.5, so the last segment added
                    // may pass it.
                    for (var i = 0; i < ptResult.Route.Count - 1 && spendTime < res.TotalJourneyTime - (res.TotalNumberOfInterchange * invehiclePenalty) - 0.5; i++)
                    {
                        var route = ptResult.Route[i];
                        // Each item's InterStopTime is the time from that item to the next, as
                        // UpdateInterStopTime sets it from the cumulative times.
                        var interStopTime = route.InterStopTime;
                        // Walk items add nothing here; their time is already in WalkTime.
                        if (route.JourneyType != JourneyType.Walk)
                        {
                            // The loop bound stops one short of the end, so the next item always
                            // exists.
                            var rr = ptResult.Route[i + 1];
                            // An alighting stop is skipped unless the next item leaves it, as a
                            // walk or a different stop, and either it is the last alighting stop
                            // or its inter-stop time exceeds the next item's walk time. Example: a
                            // middle alighting stop followed by a walk item with WalkTime 4 is
                            // skipped when its InterStopTime is 2, but counted when it is 6.
                            if (dd.Contains(route.StopId) &&
                                 !((rr.JourneyType == JourneyType.Walk || route.StopId != rr.StopId) && (route.StopId == lastAlightingStop || interStopTime > rr.WalkTime)))
                                continue;

                            // Each listed mode adds the same time to the running total and to its
                            // own column; a journey type not listed here adds nothing to either.
                            switch (route.JourneyType)
                            {
                                // None has its own column, separate from walking.
                                case JourneyType.None:
                                    spendTime += interStopTime;
                                    res.NoneTime += interStopTime;
                                    break;
                                case JourneyType.Bus:
                                    spendTime += interStopTime;
                                    res.BusTime += interStopTime;
                                    break;
                                case JourneyType.GuidedBusway:
                                    spendTime += interStopTime;
                                    res.GuidedBuswayTime += interStopTime;
                                    break;
                                case JourneyType.Coach:
                                    spendTime += interStopTime;
                                    res.CoachTime += interStopTime;
                                    break;
                                case JourneyType.Tram:
                                    spendTime += interStopTime;
                                    res.TramTime += interStopTime;
                                    break;
                                case JourneyType.NationalRail:
                                    spendTime += interStopTime;
                                    res.NationalRailTime += interStopTime;
                                    break;
                                case JourneyType.LightRail:
                                    spendTime += interStopTime;
                                    res.LightRailTime += interStopTime;
                                    break;
                                case JourneyType.Tube:
                                    spendTime += interStopTime;
                                    res.TubeTime += interStopTime;
                                    break;
                                case JourneyType.Ferry:
                                    spendTime += interStopTime;
                                    res.FerryTime += interStopTime;
                                    break;
                                case JourneyType.Plane:
                                    spendTime += interStopTime;
                                    res.PlaneTime += interStopTime;
                                    break;
                                case JourneyType.CableCar:
                                    spendTime += interStopTime;
                                    res.CableCarTime += interStopTime;
                                    break;
                                case JourneyType.Metro:
                                    spendTime += interStopTime;
                                    res.MetroTime += interStopTime;
                                    break;
                            }
                        }
                    }

                    // Walk distance estimated from walk time: WalkTime times 60 times
                    // defaultSpeed, so 10, 60 and 1.2 give 720.
                    var routeDistance = res.WalkTime * 60 * defaultSpeed;
                    var walkDistance = 0.0;
                    // The distance copied from the input is discarded here and rebuilt from the
                    // route coordinates.
                    res.TotalJourneyDistance = 0;
                    for (int i = 0; i < ptResult.Route.Count - 1; i++)
                    {
                        // A segment with a walk item at either end counts as walking; every other
                        // segment adds the straight-line distance between consecutive stops as
                        // in-vehicle distance.
                        if (ptResult.Route[i].JourneyType == JourneyType.Walk || ptResult.Route[i + 1].JourneyType == JourneyType.Walk)
                        {
                            walkDistance += (new PrivoraPoint(ptResult.Route[i].XCoord, ptResult.Route[i].YCoord))
                                .Distance(new PrivoraPoint(ptResult.Route[i + 1].XCoord, ptResult.Route[i + 1].YCoord));
                        }
                        else
                        {
                            res.TotalJourneyDistance += (new PrivoraPoint(ptResult.Route[i].XCoord, ptResult.Route[i].YCoord))
                                .Distance(new PrivoraPoint(ptResult.Route[i + 1].XCoord, ptResult.Route[i + 1].YCoord));
                        }

                    }

                    // The larger of the two walk estimates is added: with 720 from time and 500
                    // from coordinates, 720 is used.
                    res.TotalJourneyDistance += Math.Max(routeDistance, walkDistance);
                }

                // Only these three values are rounded; the per-mode times keep full precision.
                res.WalkTime = Math.Round(res.WalkTime, 2);
                res.TotalJourneyTime = Math.Round(res.TotalJourneyTime, 2);
                res.TotalJourneyDistance = Math.Round(res.TotalJourneyDistance, 2);
            }
            catch (Exception ex)
            {
                try
                {
                    // Dumps the route into the first folder before logging the error. If this
                    // write or the log write fails, the inner catch drops that error and the row
                    // is still returned.
                    ptResult.Route.ToCSVFile('"', ',', Path.Combine(pathFolder.Item1, $"{ptResult.OriginId}_{ptResult.DestinationId}.csv"));

                    var e = ex;
                    // The innermost exception's message and stack trace are logged, not those of
                    // any wrapping exception.
                    while (e.InnerException != null)
                        e = e.InnerException;
                    var sb = new StringBuilder();
                    sb.Append(e.Message);
                    sb.Append(e.StackTrace);

                    // A new Guid in the name gives each failure its own log file.
                    using (var sw = new StreamWriter(Path.Combine(pathFolder.Item1, $"Exception{Guid.NewGuid()}.txt"), true))
                    {
                        sw.Write(sb.ToString());
                    }
                }
                catch { }
            }

            return res;
        }

        /// <summary>
        /// Creates PathReport/timestamp beside the output file, with AfterUpdateFolder inside it,
        /// and returns both paths as (before update, after update). The local-time stamp
        /// ddMMyyyyHHmm is precise only to the minute, so calls made in the same minute share
        /// folders.
        /// </summary>
        private static Tuple<string, string> CreatePathFolder(string filename)
        {
            var pathFolder = $"{Path.Combine(Path.GetDirectoryName(filename), "PathReport", DateTime.Now.ToString("ddMMyyyyHHmm"))}";
            if (!Directory.Exists(pathFolder))
            {
                Directory.CreateDirectory(pathFolder);
            }

            var pathFolderAfterModify = Path.Combine(pathFolder, "AfterUpdateFolder");
            if (!Directory.Exists(pathFolderAfterModify))
            {
                Directory.CreateDirectory(pathFolderAfterModify);
            }
            return new Tuple<string, string>(pathFolder, pathFolderAfterModify);
        }

        /// <summary>
        /// Recomputes each item's InterStopTime from the next item's cumulative time. Between two
        /// different real trips (neither id -1 nor 0) the penalty is subtracted; within one trip
        /// the plain difference is used. Any other pair, such as one that includes a walk item, is
        /// left as it is. Example: cumulative times 10 and 18 on trips 3 and 4 with penalty 2 give
        /// 6 for the first item.
        /// </summary>
        private static void UpdateInterStopTime(IList<PTRouteItem> items, int penalty)
        {
            for (var i = 1; i < items.Count; i++)
            {
                if (items[i - 1].TripHeaderId != items[i].TripHeaderId && items[i - 1].TripHeaderId != -1 && items[i].TripHeaderId != -1 && items[i - 1].TripHeaderId != 0 && items[i].TripHeaderId != 0)
                {
                    // The value is written only when it differs beyond IsApproximatelyEquals, so
                    // near-equal times are kept as they are.
                    if (!(items[i].Cumulativetime - items[i - 1].Cumulativetime - penalty).IsApproximatelyEquals(items[i - 1].InterStopTime))
                    {
                        items[i - 1].InterStopTime = items[i].Cumulativetime - items[i - 1].Cumulativetime - penalty;
                    }
                }
                else if (items[i - 1].TripHeaderId == items[i].TripHeaderId)
                {
                    if (!(items[i].Cumulativetime - items[i - 1].Cumulativetime).IsApproximatelyEquals(items[i - 1].InterStopTime))
                    {
                        items[i - 1].InterStopTime = items[i].Cumulativetime - items[i - 1].Cumulativetime;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the first-stop map and fills the numbered groups in its enumeration order. Group n
        /// gets the boarding stop, its frequency and description when found, and the trip's last
        /// stop. Entries past the sixteenth are dropped, as there are no columns for them.
        /// </summary>
        private static void UpdateServiceFrequency(PathlinsResult res, IDictionary<string, int> firstStopIdByJourneyType, IDictionary<int, string> lastStopIdByJourneyType, IDictionary<string, Dictionary<int, KeyValuePair<double, string>>> stopServiceInfo, IDictionary<int, int> tripHeaderToRouteHeader, IDictionary<int, VehicleType> tripHeaderToVt)
        {
            var fCounter = 1;
            var frqncyDscrp = string.Empty;
            var frqncy = string.Empty;

            foreach (var k in firstStopIdByJourneyType)
            {
                // Reset for each stop, so a missing lookup leaves both columns empty instead of
                // carrying over the previous stop's values.
                frqncyDscrp = string.Empty;
                frqncy = string.Empty;
                // Frequency data is used only when the stop, the trip's route header, and that
                // header under the stop are all known. When the trip has no vehicle type, None is
                // written after the bar.
                if (stopServiceInfo.ContainsKey(k.Key) && tripHeaderToRouteHeader.ContainsKey(k.Value) && stopServiceInfo[k.Key].ContainsKey(tripHeaderToRouteHeader[k.Value]))
                {
                    // Operatorcode|vt
                    frqncyDscrp = $"{stopServiceInfo[k.Key][tripHeaderToRouteHeader[k.Value]].Value}|{(tripHeaderToVt.ContainsKey(k.Value) ? tripHeaderToVt[k.Value] : VehicleType.None)}";
                    // The frequency is the numeric key of the stop-service pair, turned into text
                    // with the current culture's default formatting.
                    frqncy = $"{stopServiceInfo[k.Key][tripHeaderToRouteHeader[k.Value]].Key}";
                }

                // fCounter sends the n-th map entry to the column group with suffix n.
                if (fCounter == 1)
                {
                    res.InterchangeStopCode01 = k.Key;
                    res.ServiceFrequency01 = frqncy;
                    res.ServiceFrequencyDescription01 = frqncyDscrp;
                    // This lookup relies on every trip in the first-stop map also having a last
                    // stop.
                    res.DepartureStopCode01 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 2)
                {
                    res.InterchangeStopCode02 = k.Key;
                    res.ServiceFrequency02 = frqncy;
                    res.ServiceFrequencyDescription02 = frqncyDscrp;
                    res.DepartureStopCode02 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 3)
                {
                    res.InterchangeStopCode03 = k.Key;
                    res.ServiceFrequency03 = frqncy;
                    res.ServiceFrequencyDescription03 = frqncyDscrp;
                    res.DepartureStopCode03 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 4)
                {
                    res.InterchangeStopCode04 = k.Key;
                    res.ServiceFrequency04 = frqncy;
                    res.ServiceFrequencyDescription04 = frqncyDscrp;
                    res.DepartureStopCode04 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 5)
                {
                    res.InterchangeStopCode05 = k.Key;
                    res.ServiceFrequency05 = frqncy;
                    res.ServiceFrequencyDescription05 = frqncyDscrp;
                    res.DepartureStopCode05 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 6)
                {
                    res.InterchangeStopCode06 = k.Key;
                    res.ServiceFrequency06 = frqncy;
                    res.ServiceFrequencyDescription06 = frqncyDscrp;
                    res.DepartureStopCode06 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 7)
                {
                    res.InterchangeStopCode07 = k.Key;
                    res.ServiceFrequency07 = frqncy;
                    res.ServiceFrequencyDescription07 = frqncyDscrp;
                    res.DepartureStopCode07 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 8)
                {
                    res.InterchangeStopCode08 = k.Key;
                    res.ServiceFrequency08 = frqncy;
                    res.ServiceFrequencyDescription08 = frqncyDscrp;
                    res.DepartureStopCode08 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 9)
                {
                    res.InterchangeStopCode09 = k.Key;
                    res.ServiceFrequency09 = frqncy;
                    res.ServiceFrequencyDescription09 = frqncyDscrp;
                    res.DepartureStopCode09 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 10)
                {
                    res.InterchangeStopCode10 = k.Key;
                    res.ServiceFrequency10 = frqncy;
                    res.ServiceFrequencyDescription10 = frqncyDscrp;
                    res.DepartureStopCode10 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 11)
                {
                    res.InterchangeStopCode11 = k.Key;
                    res.ServiceFrequency11 = frqncy;
                    res.ServiceFrequencyDescription11 = frqncyDscrp;
                    res.DepartureStopCode11 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 12)
                {
                    res.InterchangeStopCode12 = k.Key;
                    res.ServiceFrequency12 = frqncy;
                    res.ServiceFrequencyDescription12 = frqncyDscrp;
                    res.DepartureStopCode12 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 13)
                {
                    res.InterchangeStopCode13 = k.Key;
                    res.ServiceFrequency13 = frqncy;
                    res.ServiceFrequencyDescription13 = frqncyDscrp;
                    res.DepartureStopCode13 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 14)
                {
                    res.InterchangeStopCode14 = k.Key;
                    res.ServiceFrequency14 = frqncy;
                    res.ServiceFrequencyDescription14 = frqncyDscrp;
                    res.DepartureStopCode14 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 15)
                {
                    res.InterchangeStopCode15 = k.Key;
                    res.ServiceFrequency15 = frqncy;
                    res.ServiceFrequencyDescription15 = frqncyDscrp;
                    res.DepartureStopCode15 = lastStopIdByJourneyType[k.Value];
                }
                else if (fCounter == 16)
                {
                    res.InterchangeStopCode16 = k.Key;
                    res.ServiceFrequency16 = frqncy;
                    res.ServiceFrequencyDescription16 = frqncyDscrp;
                    res.DepartureStopCode16 = lastStopIdByJourneyType[k.Value];
                }

                fCounter++;
            }
        }

        /// <summary>
        /// Holds one output row; its 83 properties line up one for one, in order, with the default
        /// header columns.
        /// </summary>
        [Serializable]
        public class PathlinsResult
        {
            public int OriginId { get; set; }
            public int DestinationId { get; set; }
            public double TotalJourneyTime { get; set; }
            public double TotalJourneyDistance { get; set; }
            public int TotalNumberOfInterchange { get; set; }
            public bool IsDirectWalk { get; set; }
            /// <summary>
            /// Time on legs whose journey type is None.
            /// </summary>
            public double NoneTime { get; set; }
            public double BusTime { get; set; }
            public double GuidedBuswayTime { get; set; }
            public double CoachTime { get; set; }
            public double TramTime { get; set; }
            public double NationalRailTime { get; set; }
            public double LightRailTime { get; set; }
            public double TubeTime { get; set; }
            public double FerryTime { get; set; }
            public double PlaneTime { get; set; }
            public double CableCarTime { get; set; }
            public double MetroTime { get; set; }
            public double WalkTime { get; set; }
            /// <summary>
            /// Group 01 holds the first boarding stop. Groups stay null when the journey has fewer
            /// boarding stops, has no route, or is a direct walk.
            /// </summary>
            public string InterchangeStopCode01 { get; set; }
            public string ServiceFrequency01 { get; set; }
            public string ServiceFrequencyDescription01 { get; set; }
            public string DepartureStopCode01 { get; set; }
            public string InterchangeStopCode02 { get; set; }
            public string ServiceFrequency02 { get; set; }
            public string ServiceFrequencyDescription02 { get; set; }
            public string DepartureStopCode02 { get; set; }
            public string InterchangeStopCode03 { get; set; }
            public string ServiceFrequency03 { get; set; }
            public string ServiceFrequencyDescription03 { get; set; }
            public string DepartureStopCode03 { get; set; }
            public string InterchangeStopCode04 { get; set; }
            public string ServiceFrequency04 { get; set; }
            public string ServiceFrequencyDescription04 { get; set; }
            public string DepartureStopCode04 { get; set; }
            public string InterchangeStopCode05 { get; set; }
            public string ServiceFrequency05 { get; set; }
            public string ServiceFrequencyDescription05 { get; set; }
            public string DepartureStopCode05 { get; set; }
            public string InterchangeStopCode06 { get; set; }
            public string ServiceFrequency06 { get; set; }
            public string ServiceFrequencyDescription06 { get; set; }
            public string DepartureStopCode06 { get; set; }
            public string InterchangeStopCode07 { get; set; }
            public string ServiceFrequency07 { get; set; }
            public string ServiceFrequencyDescription07 { get; set; }
            public string DepartureStopCode07 { get; set; }
            public string InterchangeStopCode08 { get; set; }
            public string ServiceFrequency08 { get; set; }
            public string ServiceFrequencyDescription08 { get; set; }
            public string DepartureStopCode08 { get; set; }
            public string InterchangeStopCode09 { get; set; }
            public string ServiceFrequency09 { get; set; }
            public string ServiceFrequencyDescription09 { get; set; }
            public string DepartureStopCode09 { get; set; }
            public string InterchangeStopCode10 { get; set; }
            public string ServiceFrequency10 { get; set; }
            public string ServiceFrequencyDescription10 { get; set; }
            public string DepartureStopCode10 { get; set; }
            public string InterchangeStopCode11 { get; set; }
            public string ServiceFrequency11 { get; set; }
            public string ServiceFrequencyDescription11 { get; set; }
            public string DepartureStopCode11 { get; set; }
            public string InterchangeStopCode12 { get; set; }
            public string ServiceFrequency12 { get; set; }
            public string ServiceFrequencyDescription12 { get; set; }
            public string DepartureStopCode12 { get; set; }
            public string InterchangeStopCode13 { get; set; }
            public string ServiceFrequency13 { get; set; }
            public string ServiceFrequencyDescription13 { get; set; }
            public string DepartureStopCode13 { get; set; }
            public string InterchangeStopCode14 { get; set; }
            public string ServiceFrequency14 { get; set; }
            public string ServiceFrequencyDescription14 { get; set; }
            public string DepartureStopCode14 { get; set; }
            public string InterchangeStopCode15 { get; set; }
            public string ServiceFrequency15 { get; set; }
            public string ServiceFrequencyDescription15 { get; set; }
            public string DepartureStopCode15 { get; set; }
            public string InterchangeStopCode16 { get; set; }
            public string ServiceFrequency16 { get; set; }
            public string ServiceFrequencyDescription16 { get; set; }
            public string DepartureStopCode16 { get; set; }
        }
    }
}
