/*
 * Collects the distinct stop locations named in CIF files: each file is imported into a network
 * whose journeys' stop locations are gathered, and a list of files is processed in parallel with a
 * final de-duplication across files.
 */
using Privora.IO.Contract;
using Privora.IO.Core.Importers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Privora.IO.Core.Helper.CIF
{
    public class CifHelper
    {
        public static List<string> GetCifStops(List<string> cifFilenames)
        {
            var result = new ConcurrentBag<string>();
            // Files are imported concurrently, so results go into a thread-safe bag, and the order
            // of the returned list is not tied to the input order.
            Parallel.ForEach(cifFilenames, cif =>
            {
                var stops = GetCifStops(cif);
                foreach (var stop in stops)
                {
                    result.Add(stop);
                }
            });

            return result.Distinct().ToList();
        }

        public static List<string> GetCifStops(string cifFilename)
        {
            CIFImporter importer = new CIFImporter(cifFilename, new List<Command>());
            var network = importer.Import("Coach", null, true, false, false, false, false, false, true, true);

            return GetCifStops(network);
        }

        public static List<string> GetCifStops(PTNetwork network)
        {
            var locations = network.Journeys
                .SelectMany(s => s.Stops.Select(ss => ss.Location))
                .Distinct()
                .ToList();

            return locations;
        }
    }
}
