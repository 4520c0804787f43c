/*
 * Writes public-transport results to CSV. Each PTResult becomes a PathlinsResult carrying walk
 * times, walk distances and the first and last stop codes, and the rows are appended to the output
 * file. When deriving a row fails, the route and the innermost exception are written into a
 * timestamped PathReport folder beside the output file, and the partly filled row is still
 * written.
 */
using Spitfire.Contract.Model.Raptor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Spitfire.Contract;
using PointMap;

namespace Spitfire.Contract
{
    public class TnMultipleDistanceDijkstraCsvHelper : MultipleDistanceDijkstraCsvHelper
    {
        /// <summary>
        /// The default header names the PathlinsResult properties in their declaration order.
        /// </summary>
        public static void SaveAsCsv(List<PTResult> results, string filename, List<string> ignoreColumns, double defaultSpeed, string headerString = "OriginId, DestinationId, TotalJourneyTime, IsDirectWalk, StartWalkTime, StartWalkDistance, FirstStopCode, LastStopCode, LastWalkTime, LastWalkDistance",
            bool withHeader = false, bool lastRun = false)
        {
            if (withHeader)
            {
                AddCsvHeader(filename, headerString);
            }

            // The report folder is created on every call, even when no row fails.
            var pathFolder = CreatePathFolder(filename);
            var txt = results
                .Select(r => CalculateExtraFields(r, defaultSpeed, pathFolder))
                .ToList()
                .ToCSV(ignoreColumns: ignoreColumns)
                .ToString();

            AppendTextFile(filename, txt);
        }

        private static PathlinsResult CalculateExtraFields(PTResult ptResult, double defaultSpeed, string pathFolder)
        {
            var res = new PathlinsResult
            {
                OriginId = ptResult.OriginId,
                DestinationId = ptResult.DestinationId,
                TotalJourneyTime = ptResult.TotalJourneyTime,
                IsDirectWalk = ptResult.IsDirectWalk,
            };

            try
            {
                if (ptResult.Route != null)
                {
                    if (!ptResult.IsDirectWalk)
                    {
                        // The second and second-to-last route entries supply the start and last
                        // walk times. A route with fewer than two entries throws here and falls
                        // into the catch.
                        res.StartWalkTime = ptResult.Route[1].WalkTime;
                        res.LastWalkTime = ptResult.Route[ptResult.Route.Count - 2].WalkTime;

                        // Stop codes stay null when every entry is a walk.
                        if (ptResult.Route.Any(s => s.JourneyType != JourneyType.Walk))
                        {
                            res.FirstStopCode = ptResult.Route.First(s => s.JourneyType != JourneyType.Walk).StopId;
                            res.LastStopCode = ptResult.Route.Last(s => s.JourneyType != JourneyType.Walk).StopId;
                        }
                    }
                    else
                    {
                        // A direct walk counts the whole journey as the start walk and leaves the
                        // last walk at 0.
                        res.StartWalkTime = res.TotalJourneyTime;
                    }

                    // Distance is time times 60 times the speed, so a time of 5 at speed 1.4 gives
                    // 420.
                    res.StartWalkDistance = res.StartWalkTime * 60 * defaultSpeed;
                    res.LastWalkDistance = res.LastWalkTime * 60 * defaultSpeed;

                    // Rounding to two decimals happens only on this path. A row built before an
                    // exception keeps unrounded values, and a row with no route keeps the copied
                    // journey time as it is.
                    RountNumbers(res);
                }
            }
            catch (Exception ex)
            {
                // Failures while logging are swallowed, so one bad result cannot stop the export.
                try
                {
                    // The route is dumped to a file named after the origin and destination ids.
                    ptResult.Route.ToCSVFile(filePath: Path.Combine(pathFolder, $"{ptResult.OriginId}_{ptResult.DestinationId}.csv"));
                    var exception = ex;
                    // Walks to the innermost exception and logs only its message and stack trace,
                    // in a file with a new GUID name.
                    while (exception.InnerException != null)
                    {
                        exception = exception.InnerException;
                    }

                    var sb = new StringBuilder();
                    sb.Append(exception.Message);
                    sb.Append(exception.StackTrace);
                    using (var streamWriter = new StreamWriter(Path.Combine(pathFolder, $"Exception{Guid.NewGuid()}.txt"), true))
                    {
                        streamWriter.Write(sb.ToString());
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return res;
        }

        private static string CreatePathFolder(string filename)
        {
            // The timestamp goes down to the minute, so calls made in the same minute share one
            // folder.
            var path = Path.Combine(Path.GetDirectoryName(filename), "PathReport", DateTime.Now.ToString("ddMMyyyyHHmm"));
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        private static void RountNumbers(PathlinsResult res)
        {
            const int roundDigits = 2;
            res.TotalJourneyTime = Math.Round(res.TotalJourneyTime, roundDigits);
            res.TotalJourneyTime = Math.Round(res.TotalJourneyTime, roundDigits);
            res.StartWalkTime = Math.Round(res.StartWalkTime, roundDigits);
            res.StartWalkDistance = Math.Round(res.StartWalkDistance, roundDigits);
            res.LastWalkTime = Math.Round(res.LastWalkTime, roundDigits);
            res.LastWalkDistance = Math.Round(res.LastWalkDistance, roundDigits);
        }

        [Serializable]
        public class PathlinsResult
        {
            public int OriginId { get; set; }
            public int DestinationId { get; set; }
            public double TotalJourneyTime { get; set; }
            public bool IsDirectWalk { get; set; }
            public double StartWalkTime { get; set; }
            public double StartWalkDistance { get; set; }
            public string FirstStopCode { get; set; }
            public string LastStopCode { get; set; }
            public double LastWalkTime { get; set; }
            public double LastWalkDistance { get; set; }
        }
    }
}
