/*
 * Static helpers for destination searches, covering progress reporting through one notifier and
 * flushing result batches to CSV. CheckAndDirectSaveToCsv runs only in CSV-only mode. It stamps
 * each result with its origin's MatchId, updates running counters, reports them through
 * NotifierMethod, writes the batch in the layout chosen by CsvResultFormat and the parameter type,
 * then empties the list so callers can keep appending. All state here is static, so it is shared
 * by every instance with the same T.
 */
using System;

#region Imports

using System.Collections.Generic;
using System.Linq;
using PointMap.Delegates;
using PointMap.Extensions;
using PointMap.Geometry;

#endregion

namespace Spitfire.Contract
{
    [Serializable]
    public class DestinationDijkstra<T> where T : Result
    {
        //Use this progress params if you don't wanna use the existing one. This is made to send some thing important to user
        protected static readonly ProgressNotifierParams ProgressParams = new ProgressNotifierParams()
        {
            InternalNotifierParams = new ProgressNotifierParams()
        };

        protected static ProgressNotifier Notifier { get; set; }

        /// <summary>
        /// When true, incoming progress goes into the nested InternalNotifierParams, and the
        /// top-level progress fields keep their earlier values.
        /// </summary>
        protected static bool HasInternalProgressNotifier = false;

        /// <summary>
        /// Counts every result flushed by CheckAndDirectSaveToCsv, accumulating over all calls for
        /// this T.
        /// </summary>
        static int _totalResult = 0;

        /// <summary>
        /// Counts flushed results whose time is below float.MaxValue and not approximately
        /// IgnoreValue.
        /// </summary>
        static int _accResult = 0;

        /// <summary>
        /// Copies the incoming progress into the shared static ProgressParams, choosing the nested
        /// or top-level fields by HasInternalProgressNotifier, then raises Notifier with it.
        /// </summary>
        protected static void NotifierMethod(ProgressNotifierParams progressNotifierParams)
        {
            // Without a notifier nothing is copied, so ProgressParams keeps whatever it held
            // before.
            if (Notifier == null)
                return;

            ProgressParams.HasInternalProgressNotifier = HasInternalProgressNotifier;

            if (HasInternalProgressNotifier)
            {
                ProgressParams.InternalNotifierParams.CurrentItemIndex = progressNotifierParams.CurrentItemIndex;
                ProgressParams.InternalNotifierParams.CurrentStepIndex = progressNotifierParams.CurrentStepIndex;
                ProgressParams.InternalNotifierParams.Message = progressNotifierParams.Message;
                ProgressParams.InternalNotifierParams.PercentProgress = progressNotifierParams.PercentProgress;
                ProgressParams.InternalNotifierParams.TotalNumberOfItemsInThis = progressNotifierParams.TotalNumberOfItemsInThis;
                ProgressParams.InternalNotifierParams.TotalNumberOfSteps = progressNotifierParams.TotalNumberOfSteps;
            }
            else
            {
                ProgressParams.CurrentItemIndex = progressNotifierParams.CurrentItemIndex;
                ProgressParams.CurrentStepIndex = progressNotifierParams.CurrentStepIndex;
                ProgressParams.Message = progressNotifierParams.Message;
                ProgressParams.PercentProgress = progressNotifierParams.PercentProgress;
                ProgressParams.TotalNumberOfItemsInThis = progressNotifierParams.TotalNumberOfItemsInThis;
                ProgressParams.TotalNumberOfSteps = progressNotifierParams.TotalNumberOfSteps;
            }

            // The notifier gets the shared ProgressParams object, not the argument, so the same
            // instance arrives on every call.
            Notifier(ProgressParams);
        }

        /// <summary>
        /// withHeader lets an empty batch still produce output, and withCountCheck holds back
        /// batches below SaveAsCSVBulkSize. Pass withCountCheck false to flush a final small batch.
        /// </summary>
        protected static void CheckAndDirectSaveToCsv(BaseCalculationParams param, List<T> results, List<string> ignoreColumns, bool withHeader, bool withCountCheck)
        {
            if (!param.SaveAsCSVOnly)
                return;

            // An empty list returns here only when no header is wanted; with a header it continues
            // to the writer.
            if (!results.Any() && !withHeader)
                return;

            // Example: with a bulk size of 1000 and 999 results under a count check, this returns
            // and leaves the list intact for more appends.
            if (results.Count < param.SaveAsCSVBulkSize && withCountCheck)
                return;

            // ToDictionary throws on duplicate origin Ids, and the lookup on the next line throws
            // if a result's OriginId is not among Origins.
            Dictionary<int, PrivoraPoint> originDic = param.Origins.ToDictionary(x => x.Id, x => x);
            results.ForEach(x => x.MatchId = originDic[x.OriginId].MatchId);

            _totalResult += results.Count;
            // Example: 10 results, 3 at float.MaxValue and 2 equal to IgnoreValue, add 10 to the
            // total and 5 to this count.
            _accResult += results.Count(r => r.TotalJourneyTime < float.MaxValue && !r.TotalJourneyTime.IsApproximatelyEquals(param.IgnoreValue));
            NotifierMethod(new ProgressNotifierParams(7, 7, $"Acc------------------->[{_accResult}/{_totalResult}]", 50, 50, 7));

            // This adds to the caller's list, and each call appends another entry.
            if (!param.UseSpecificODMatching)
                ignoreColumns.Add("MatchId");

            switch (param.CsvResultFormat)
            {
                // Written only for PT parameters. It passes a new empty ignore list and a fixed
                // header, so ignoreColumns has no effect here.
                case CsvResultFormat.Veltetro:
                    {
                        if (param is PTCalculationParams calcParam)
                            VeltetroMultipleDistanceDijkstraCsvHelper.SaveAsCsv(results.Cast<PTResult>().ToList(), param.SaveAsCSVPath, new List<string>(), param.WalkSpeed, calcParam.PtNetworkMetaData.StopServiceInfo, calcParam.PtNetworkMetaData.TripHeaderToRouteHeader, calcParam.PtNetworkMetaData.TripHeaderToVt, calcParam.InVehicleInterchangePenalty, "OriginId,DestinationId,TotalJourneyTime,TotalJourneyDistance,TotalNumberOfInterchange,IsDirectWalk,NoneTime,BusTime,GuidedBuswayTime,CoachTime,TramTime,NationalRailTime,LightRailTime,TubeTime,FerryTime,PlaneTime,CableCarTime,MetroTime,WalkTime,InterchangeStopCode01,ServiceFrequency01,ServiceFrequencyDescription01,DepartureStopCode01,InterchangeStopCode02,ServiceFrequency02,ServiceFrequencyDescription02,DepartureStopCode02,InterchangeStopCode03,ServiceFrequency03,ServiceFrequencyDescription03,DepartureStopCode03,InterchangeStopCode04,ServiceFrequency04,ServiceFrequencyDescription04,DepartureStopCode04,InterchangeStopCode05,ServiceFrequency05,ServiceFrequencyDescription05,DepartureStopCode05,InterchangeStopCode06,ServiceFrequency06,ServiceFrequencyDescription06,DepartureStopCode06,InterchangeStopCode07,ServiceFrequency07,ServiceFrequencyDescription07,DepartureStopCode07,InterchangeStopCode08,ServiceFrequency08,ServiceFrequencyDescription08,DepartureStopCode08,InterchangeStopCode09,ServiceFrequency09,ServiceFrequencyDescription09,DepartureStopCode09,InterchangeStopCode10,ServiceFrequency10,ServiceFrequencyDescription10,DepartureStopCode10,InterchangeStopCode11,ServiceFrequency11,ServiceFrequencyDescription11,DepartureStopCode11,InterchangeStopCode12,ServiceFrequency12,ServiceFrequencyDescription12,DepartureStopCode12,InterchangeStopCode13,ServiceFrequency13,ServiceFrequencyDescription13,DepartureStopCode13,InterchangeStopCode14,ServiceFrequency14,ServiceFrequencyDescription14,DepartureStopCode14,InterchangeStopCode15,ServiceFrequency15,ServiceFrequencyDescription15,DepartureStopCode15,InterchangeStopCode16,ServiceFrequency16,ServiceFrequencyDescription16,DepartureStopCode16", withHeader);
                        break;
                    }

                // Also written only for PT parameters, with a fixed header and an empty ignore
                // list.
                case CsvResultFormat.Tn:
                    {
                        if(param is PTCalculationParams)
                            TnMultipleDistanceDijkstraCsvHelper.SaveAsCsv(results.Cast<PTResult>().ToList(), param.SaveAsCSVPath, new List<string>(), param.WalkSpeed, "OriginId, DestinationId, TotalJourneyTime, IsDirectWalk, StartWalkTime, StartWalkDistance, FirstStopCode, LastStopCode, LastWalkTime, LastWalkDistance", withHeader);
                        break;
                    }

                // For other format values nothing is written, but the list is still cleared below.
                case CsvResultFormat.Normal:
                    if (param is PTCalculationParams ptParams)
                    {
                        // Each result is formatted against IgnoreValue before its fields are
                        // projected.
                        results.ForEach(r => r.PTDirectToCsvFormatResult(param.IgnoreValue));
                        if (ptParams.CalculateEnhancedOutput)
                        {
                            // The mode names come from the enum in value order without None, the
                            // same order JourneyTimeCsvString uses for its values.
                            string jtString = string.Join(",", Enum.GetValues(typeof(JourneyType)).Cast<JourneyType>().Where(j => j != JourneyType.None));
                            string extraColumns = "OriginId, DestinationId, " + (param.UseSpecificODMatching ? "Matched ID, " : "") + "TotalJourneyDistance, TotalJourneyTime, IsDirectWalk, NumberOfInterchanges, TotalWaitTime, TotalWalkingTime, " + jtString;
                            // IsDirectWalk shows the real flag only when the time equals
                            // IgnoreValue exactly. Any other time prints "N/A".
                            MultipleDistanceDijkstraCsvHelper.SaveAsCsv(results.Cast<PTResult>().Select(r => new { r.OriginId, r.DestinationId, r.MatchId, r.TotalJourneyDistance, r.TotalJourneyTime, IsDirectWalk = r.TotalJourneyTime == param.IgnoreValue ? r.IsDirectWalk.ToString() : "N/A", r.EnhancedOutput.NumberOfInterchanges, TotalWaitingTime = Math.Round(r.EnhancedOutput.TotalWaitingTime, 2), WalkTime = Math.Round(r.EnhancedOutput.TimeSpentOnMode[JourneyType.Walk], 2), r.JourneyTimeCsvString }).ToList(), param.SaveAsCSVPath, ignoreColumns, extraColumns, withHeader);
                        }
                        else
                        {
                            // Without enhanced output only the base Result columns are projected,
                            // and UseSpecificODMatching is passed on to the writer.
                            MultipleDistanceDijkstraCsvHelper.SaveAsCsv(results.Cast<Result>().Select(r => new { r.OriginId, r.DestinationId, r.MatchId, r.TotalJourneyDistance, r.TotalJourneyTime, IsDirectWalk = r.TotalJourneyTime == param.IgnoreValue ? r.IsDirectWalk.ToString() : "N/A" }).ToList(), param.SaveAsCSVPath, ignoreColumns, "OriginId, DestinationId, TotalJourneyDistance, TotalJourneyTime", withHeader, param.UseSpecificODMatching);
                        }
                    }
                    else if (param is RoadCalculationParams)
                    {
                        results.ForEach(r => r.FormatResult(param.IgnoreValue));
                        MultipleDistanceDijkstraCsvHelper.SaveAsCsv(results.Cast<Result>().Select(r => new { r.OriginId, r.DestinationId, r.TotalJourneyDistance, r.TotalJourneyTime, IsDirectWalk = r.TotalJourneyTime == param.IgnoreValue ? r.IsDirectWalk.ToString() : "N/A", r.MatchId }).ToList(), param.SaveAsCSVPath, ignoreColumns, "OriginId, DestinationId, TotalJourneyDistance, TotalJourneyTime", withHeader, param.UseSpecificODMatching);
                    }
                    break;
            }

            // The list belongs to the caller, so the caller sees it emptied and the next batch
            // starts fresh.
            results.Clear();
        }
    }
}
