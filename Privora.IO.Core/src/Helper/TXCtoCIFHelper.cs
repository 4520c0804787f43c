/*
 * Converts TXC files into CIF files. Paths are batched by their summed size in megabytes, and each
 * file is imported and converted into journeys. Vehicle types are renamed through a map and cut to
 * eight characters, and each batch is written as one CIF file per vehicle type. Stop points from
 * every imported file are gathered into one shared dictionary, which can afterwards be written to
 * a separate stop-only CIF file. A failure while importing a file is recorded against its path and
 * that file is skipped.
 */
using Privora.IO.Contract;
using Privora.IO.Contract.Model;
using Privora.IO.Core.Helper.TXC;
using Privora.IO.Core.Helper.TXCToCIF;
using Privora.IO.Core.Importers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Privora.IO.Core.Helper
{
    public static class TXCtoCIFHelper
    {
        /// <summary>
        /// Convert TXC files to CIF by vehicle type.
        /// </summary>
        /// <param name="txcPaths">Path of TXC files</param>
        /// <param name="destinationFolder">Folder for export CIF files</param>
        /// <param name="vehicleTypeMapper">Dictinoary of vehicle type, if vehicle type is not in this dictionary it will set as defaultVehicleType</param>
        /// <param name="ignoreVehicleTypes">Ignore vehicle types from TXC</param>
        /// <param name="thresholdSize">TXC file size in megabyte. it means summary of size of files which will cause generation file with this size</param>
        /// <param name="defaultVehicleType">Vehicle type used when a vehicle type is not present in vehicleTypeMapper</param>
        /// <param name="withStopLoading">Load stop points and create Stop cif file</param>
        /// <param name="endDate">End Date of validity</param>
        /// <param name="startDate">Start Date of validity</param>
        /// <returns></returns>
        public static TxctoCIFConvertionResut TXCtoCifByVehicleType(IEnumerable<string> txcPaths, string destinationFolder, Dictionary<string, string> vehicleTypeMapper, List<string> ignoreVehicleTypes, string schemafile = "", long thresholdSize = -1, string defaultVehicleType = "unknown", bool withStopLoading = false, Dictionary<string, NaPTANStop> naptanStops = null, DateTime endDate = new DateTime(), DateTime startDate = new DateTime(), bool deleteBankHolidayOnly = false)
        {
            // Keys are compared by their first eight characters, lower-cased. For example,
            // 'DoubledeckA' and 'doubledeckB' both become 'doublede', so the distinct count falls
            // below the map count and the call throws before any file is read; without this check,
            // ToDictionary on the next line would throw on the duplicate key.
            if (vehicleTypeMapper.Select(v => v.Key.Substring(0, Math.Min(8, v.Key.Length)).ToLower()).Distinct().Count() < vehicleTypeMapper.Count())
            {
                throw new Exception("Vehicle Types in source files are more than 8 characters and first 8 characters of some of them are same.");
            }
            
            var vtMapper = vehicleTypeMapper.ToDictionary(v => v.Key.Substring(0, Math.Min(8, v.Key.Length)).ToLower(), vt => vt.Value);
            var result = new TxctoCIFConvertionResut();
            var converter = new QSConverter();
            var paths = txcPaths as IList<string> ?? txcPaths.ToList();
            // -1 means no limit, so every file goes into a single batch.
            thresholdSize = thresholdSize == -1 ? long.MaxValue : thresholdSize;
            var txcGroups = GroupTXCFilesByThresholdFileSize(paths, thresholdSize);
            // The counter runs across all batches, so file names stay distinct even when several
            // batches contain the same vehicle type.
            var counter = 0;
            var stops = new Dictionary<string, StopPointsStopPoint>();
            foreach (var filePaths in txcGroups)
            {
                var journeys = new List<QsVehicleJourney>();
                foreach (var path in filePaths)
                {
                    try
                    {
                        var importer = new TransXChangeImporter(path);
                        var txc = importer.Import(schemafile);

                        // Stops are collected before the importer's exceptions are checked, so
                        // stop points from a file that is then skipped are still kept; the first
                        // stop point seen for each AtcoCode wins.
                        txc.StopPoints.StopPoints?.Where(s => !stops.ContainsKey(s.AtcoCode)).ToList()
                        .ForEach(s =>
                        {
                            stops.Add(s.AtcoCode, s);
                        });

                        if (importer.Exceptions.Any())
                        {
                            importer.Exceptions.ForEach(exception => result.Exceptions.Add(path, exception.Message));
                            continue;
                        }

                        var convertionResut = converter.Create(txc, defaultVehicleType);
                        if (convertionResut.Item1 != null && convertionResut.Item1.Any())
                        {
                            // Ignored types are compared before mapping and with case-sensitive
                            // string matching.
                            journeys.AddRange(convertionResut.Item1.Where(j => !ignoreVehicleTypes.Contains(j.Header.VehicleType)));
                        }
                        // Conversion messages are joined with '|' and recorded, but the journeys
                        // already taken from this file are still kept.
                        if (convertionResut.Item2 != null && convertionResut.Item2.Any())
                        {
                            result.Exceptions.Add(path, string.Join("|", convertionResut.Item2));
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the innermost exception's message is recorded.
                        while (ex.InnerException != null)
                            ex = ex.InnerException;

                        result.Exceptions.Add(path, ex.Message);
                    }
                }
                // Each journey's full lower-cased type is looked up among the truncated,
                // lower-cased keys. It is replaced by the mapped value or by defaultVehicleType,
                // cut to eight characters. For example, with the map {'Minibus': 'SmallBusType'},
                // a type of 'MINIBUS' becomes 'SmallBus'.
                journeys.ForEach(j => j.Header.VehicleType = vtMapper.ContainsKey(j.Header.VehicleType.ToLower()) ? vtMapper[j.Header.VehicleType.ToLower()].Substring(0, Math.Min(8, vtMapper[j.Header.VehicleType.ToLower()].Length)) : defaultVehicleType.Substring(0, Math.Min(8, defaultVehicleType.Length)));

                if (deleteBankHolidayOnly)
                {
                    // When deleteBankHolidayOnly is set, bank-holiday-only journeys are dropped.
                    journeys = journeys.Where(j => j.Header.BankHoliday != CIFBankHolidayType.B).ToList();
                }

                // Grouping uses the mapped, truncated type, so different source types mapped to
                // the same value share one file.
                var journeysGroupByVehicleType = journeys.GroupBy(j => j.Header.VehicleType).Select(grp => grp.ToList()).ToList().Where(j => j.Any());
                foreach (var journeyList in journeysGroupByVehicleType)
                {
                    var ptNetwork = new PTNetwork(false)
                    {
                        ATCOLine = new ATCOLine("Type", string.Empty, string.Empty, "Privora", string.Empty, DateTime.Now, DateTime.Now.ToString("yyyyMMdd")),
                        Journeys = journeyList
                    };
                    // Clean-up runs only when both dates are given, because default(DateTime) is
                    // treated as unset.
                    if (startDate != default(DateTime) && endDate != default(DateTime))
                    {
                        ptNetwork.CleanUp(startDate, endDate);
                    }

                    // The file name prefix is the first map value that contains the truncated
                    // type. If no value contains it, vehicleType is null and the name begins with
                    // '_'.
                    var vehicleType = vtMapper.Values.FirstOrDefault(v => v.Contains(journeyList.First().Header.VehicleType));
                    counter++;
                    var destFile = Path.Combine(destinationFolder, $"{vehicleType}_{counter}.cif");
                    using (var file = new StreamWriter(destFile))
                    {
                        // Each distinct stop used by these journeys is passed to QLGenerator;
                        // codes missing from naptanStops get a placeholder named 'Stop Not Found'.
                        if (naptanStops != null && naptanStops.Any())
                        {
                            var journeyStops = journeyList.SelectMany(j => j.Stops.Select(s => s.Location)).Distinct().ToList();
                            var qlGenerator = new QLGenerator();
                            var stopsInCif = new Dictionary<string, NaPTANStop>();
                            journeyStops.ForEach( x =>
                            {
                                stopsInCif.Add(x, naptanStops.ContainsKey(x) ? naptanStops[x] : new NaPTANStop() { ATCOCode = x, CommonName = "Stop Not Found" });
                            });
                            var qlFiles = qlGenerator.Create(stopsInCif, new Dictionary<string, string>());
                                                    
                            ptNetwork.QLGroups.AddRange(qlFiles);
                        }
                        ptNetwork.ToStringList().ForEach(file.WriteLine);
                    }
                    // Each output path is recorded with the vehicle type used in its name.
                    result.ResultFiles.Add(destFile, vehicleType);
                }
            }

            // The stop file is written once, after all batches, and is registered under the
            // vehicle type of the first entry in ResultFiles.
            if (withStopLoading && result.ResultFiles.Any() && stops.Any())
            {
                result.ResultFiles.Add(CreateStopFiles(stops, destinationFolder), result.ResultFiles.First().Value);
            }

            return result;
        }

        /// <summary>
        /// Convert Timing Status of Journey Pattern timing link node to CIF Timing Status
        /// </summary>
        /// <param name="timingStatus"></param>
        /// <returns></returns>
        public static CIFTimingPointIndicator TPIConverter(string timingStatus)
        {
            // Parsing ignores case. On failure, result holds the enum's default value, and that
            // value is still converted.
            Enum.TryParse(timingStatus, true, out TimingPointIndicator result);
            return result.ToCIFTimingPointIndicator();
        }

        /// <summary>
        /// Keeps the first stop point for each AtcoCode. A missing descriptor gives an empty name,
        /// and a missing place or location gives zero coordinates.
        /// </summary>
        public static Dictionary<string, NaPTANStop> ExtractStops(List<StopPointsStopPoint> stopPoints)
        {
            var cifStops = new Dictionary<string, NaPTANStop>();
            foreach (var sps in stopPoints)
            {
                if (!cifStops.ContainsKey(sps.AtcoCode))
                {
                    var stop = new NaPTANStop
                    {
                        ATCOCode = sps.AtcoCode,
                        CommonName = sps.Descriptor != null ? sps.Descriptor.CommonName : string.Empty,
                        Easting = sps.Place != null && sps.Place.Location != null ? sps.Place.Location.Easting : 0,
                        Northing = sps.Place != null && sps.Place.Location != null ? sps.Place.Location.Northing : 0
                    };

                    cifStops.Add(sps.AtcoCode, stop);
                }
            }
            return cifStops;
        }

        private static string CreateStopFiles(Dictionary<string, StopPointsStopPoint> stops, string destinationFolder)
        {
            var cifStops = ExtractStops(stops.Select(s => s.Value).ToList());

            var qlGenerator = new QLGenerator();

            var qlFiles = qlGenerator.Create(cifStops, new Dictionary<string, string>());

            var network = new PTNetwork(false);
            network.QLGroups.AddRange(qlFiles);
            // A new GUID in the name keeps each stop file distinct from earlier runs.
            var destFile = Path.Combine(destinationFolder, $"{Guid.NewGuid()}_{"Stop"}.cif");
            var file = new StreamWriter(destFile);
            // Only the ATCO header and QL records are written, with no journey records.
            network.ToStringList(hasATCOLine: true, hasQSs: false, hasQLs: true, hasQYs: false).ForEach(file.WriteLine);
            file.Close();
            return destFile;
        }

        /// <summary>
        /// Splits consecutive paths into batches whose summed size, in whole megabytes, stays below
        /// thresholdSize; every batch holds at least one file.
        /// </summary>
        private static IEnumerable<List<string>> GroupTXCFilesByThresholdFileSize(IEnumerable<string> txcPaths, long thresholdSize)
        {
            var result = new List<List<string>>();
            var files = new List<string>();
            long fileSize = 0;
            var paths = txcPaths as IList<string> ?? txcPaths.ToList();
            for (var i = 0; i < paths.Count(); i++)
            {
                var fileInfo = new FileInfo(paths.ToList()[i]);
                // Integer division truncates: a 1.9 MB file counts as 1 and any file under 1 MB
                // counts as 0.
                var convertedFileSize = fileInfo.Length / 1024 / 1024;
                // The files.Count == 0 test lets a single file at or above the threshold form a
                // batch of its own.
                if (fileSize + convertedFileSize < thresholdSize || files.Count == 0)
                {
                    files.Add(paths.ToList()[i]);
                    fileSize += convertedFileSize;
                }
                else
                {
                    result.Add(files);
                    files = new List<string>();
                    fileSize = 0;
                    // Stepping i back retries the same path in the new, empty batch. For example,
                    // with a threshold of 10 and sizes 4, 5 and 3: 4+5=9 fits, 9+3=12 does not, so
                    // the batches are [4,5] and [3].
                    i--;
                }
            }
            // The last open batch is added here because the loop only closes a batch when a file
            // fails to fit.
            if (files.Count > 0)
            {
                result.Add(files);
            }
            return result;
        }
    }
}
