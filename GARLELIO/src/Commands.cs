using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GARLELIO
{
    /// <summary>
    /// The program's commands, one per job; Program and the tests call Run with the same
    /// arguments.
    /// </summary>
    public partial class Commands
    {
        private readonly TextWriter _out;
        /// <summary>
        /// This maps each command name to its usage text and its handler. The handler receives the
        /// arguments after the name and returns the exit code.
        /// </summary>
        private readonly Dictionary<string, (string Usage, Func<string[], int> Run)> _commands;

        /// <summary>
        /// Every command writes its output and reports to this writer, which is what lets the tests
        /// capture them.
        /// </summary>
        public Commands(TextWriter output)
        {
            _out = output;
            // Command names are matched ignoring case, so "CIF-CHECK" runs cif-check. The help
            // flags in IsHelp are compared exactly.
            _commands = new Dictionary<string, (string, Func<string[], int>)>(StringComparer.OrdinalIgnoreCase)
            {
                // Because this is an indexer initializer, a repeated key silently replaces the
                // earlier entry instead of throwing. Each string here is the usage that Help
                // prints after the name, so it should list the arguments the handler actually
                // reads.
                ["road-access"] = ("<roads.tsv> <origins.csv> <destinations.csv> <walk|cycle|car> <fastest|shortest|range> <out.csv> [catchment, minutes or metres for range]: road accessibility, times and distances to CSV", RoadAccess),
                ["pt-access"] = ("<network.cif|txc.xml|gtfs> <origins.csv> <destinations.csv> <from HHmm> <to HHmm> <interchanges, -1 any> <out.csv> [roads.tsv] [--from yyyy-MM-dd --to yyyy-MM-dd]: public-transport accessibility in a departure window, walking over the roads when given", PtAccess),
                ["raptor"] = ("<network.cif|txc.xml|gtfs> <origins.csv> <destinations.csv> <depart|arrive> <HHmm> <interchanges> [roads.tsv] [--from yyyy-MM-dd --to yyyy-MM-dd]: RAPTOR journeys leaving at or arriving by a time, with their legs", Raptor),
                ["cif-check"] = ("<in.cif> <out.cif> [--from yyyy-MM-dd --to yyyy-MM-dd] [--steps pre-process.xml]: read, pre-process and clean an ATCO-CIF file, report its problems and master routes, write the cleaned CIF", CifCheck),
                ["cif-lite"] = ("<in.cif>: read an ATCO-CIF file into the Lite network and list its stops, routes, trips and times", CifLite),
                ["pelvotec-to-cif"] = ("<in.pelvotec> <out.cif>: convert a PELVOTEC rail timetable to ATCO-CIF", PelvotecToCif),
                ["hansen"] = ("<costs.csv> <gravity.csv> <deterrence>: Hansen accessibility per origin, gravity of the destination over cost^deterrence; costs are OriginId,DestinationId,...,cost (a road-access or pt-access result), gravity Id,Gravity", Hansen),
                ["clusters"] = ("<points.csv> <network.cif|txc.xml|gtfs> <cutoff metres> [roads.tsv] [--from yyyy-MM-dd --to yyyy-MM-dd]: points that reach the same stops within the cutoff, crow-fly or on the roads", Clusters),
                ["mtsp"] = ("<dropoffs.csv> <cars.csv> <tour.csv> [generations]: vehicle tours from the depot (first row of X,Y,Weight; drop-offs numbered from 1) for cars Id,LoadCapacity,Range", Mtsp),
                ["drt-dropoff"] = ("<roads.tsv> <origins.csv> <drt-routes.tsv>: demand-responsive drop-off times from the origins in each route's pickup area to its stop", DrtDropOff),
                ["walk-times"] = ("<origins.csv> <destinations.csv> <max metres> [roads.tsv]: walk times between points, crow-fly or on the roads", WalkTimes),
                ["txc-check"] = ("<txc.xml> [schema.xsd]: version, metadata, missed references and schema problems of a TransXChange file", TxcCheck),
                ["gtfs-to-lite"] = ("<feed.zip|folder> <start yyyy-MM-dd> <end yyyy-MM-dd>: a GTFS feed as a Lite network: routes, trips, days and fares (v1 or v2)", GtfsToLite),
                ["gtfs-metadata"] = ("<feed.zip>: service dates and route types of a GTFS zip", GtfsMetadata),
                ["lite-to-gtfs"] = ("<network.cif|txc.xml|feed.zip|folder> <start yyyy-MM-dd> <end yyyy-MM-dd> <out.zip> [none|v1|v2]: a Lite network (read from CIF, or from TXC or GTFS over the dates) written as a GTFS zip with v1, v2 or no fares", LiteToGtfs),
                ["txc-downgrade"] = ("<txc.xml> <out.xml>: remove what TransXChange 2.1 lacks and write it as 2.1", TxcDowngrade),
                ["table-list"] = ("<file.csv|dbf|xls|xlsx|mdb> [--header]: tables of a tabular file with their row counts and columns (OLE DB proxy)", TableList),
                ["table-rows"] = ("<file> <n> [table] [--header]: the first n rows of a table, the first table when none is named (OLE DB proxy)", TableRows),
                ["table-select"] = ("<file.dbf|mdb> <select>: run a select on a DBF or Access file (OLE DB proxy)", TableSelect),
                ["cif-additional-qs"] = ("<stops-in-cluster.csv>: CIF QC lines of the stop clusters (direct OLE DB, Windows only)", CifAdditionalQs),
                ["fares-to-gtfs"] = ("<ticketer|vixerg> <folder> <out.zip> <inbound-sheet> <outbound-sheet> <operator> [naptan-codes.txt]: the fare workbooks of a folder as extended GTFS fare tables (direct OLE DB, Windows only)", FaresToGtfs),
                ["coach-references"] = ("<coach-references.csv>: ATCO code and national coach code pairs (direct OLE DB, Windows only)", CoachReferences),
                ["os-highways"] = ("<folder> <roads.tsv> [temp-folder]: read OS Highways GML (.gml/.gz) road, path and connecting links, turn restrictions and connecting nodes into a road-network file", OsHighways),
                ["itn"] = ("<road-folder> <roads.tsv> [path-folder]: read ITN road links (and urban paths, joined to the roads by virtual links) into a road-network file", Itn),
                ["zip"] = ("<out.zip> <file>...: compress files into a zip", Zip),
                ["zip-list"] = ("<in.zip>: list the entries of a zip", ZipList),
                ["cif-to-txc"] = ("<in.cif> <out.xml>: convert an ATCO-CIF file to TransXChange, its QL/QB records as the stops", CifToTxc),
                ["cif-to-txc-pti"] = ("<in.cif> <out.xml> [--licences NOC=licence,...] [--if145 file.csv] [--if156 file.csv]: convert an ATCO-CIF file to the TransXChange PTI profile, with accessibility from the IF145/IF156 files when given (direct OLE DB, Windows only)", CifToTxcPti),
                ["txc-to-cif"] = ("<txc.xml> <out.cif> | --by-vehicle-type <folder> [--types code=type,...] <txc.xml>...: convert TransXChange to ATCO-CIF, one file, or several into one CIF file per vehicle type and a stop file", TxcToCif),
                ["txc-to-lite"] = ("<txc.xml> <start yyyy-MM-dd> <end yyyy-MM-dd> [schema.xsd] [--types mode=VehicleType,...]: TransXChange services running in the dates as a Lite network, each mode as the vehicle type given (Bus otherwise): stops, routes, trips, times, log", TxcToLite),
                ["zip-extract"] = ("<in.zip> <folder> [name]...: extract a zip, or only the entries ending with the names given", ZipExtract),
                ["zip-protect"] = ("<folder> <out.zip> <password>: zip a folder with a password, the folder's name first in each entry, reporting progress", ZipProtect),
                ["unzip-protected"] = ("<in.zip> <folder> <password>: unzip a password-protected zip, refusing entries that point outside the folder", UnzipProtected),
                ["download"] = ("<url> <file>: download a file, reporting progress", Download),
                ["support-mail"] = ("<sender-email> <comment> <out.eml> [attachment]...: save a support mail as an unsent .eml and open it", SupportMail),
                ["db-connection"] = ("<connection-string>: where a connection's SQL Server engine runs (LocalDB, this machine or another server) and the connection that reaches it on master", DbConnection),
                ["pt-network"] = ("<network-id>: read a PT network whole from the active project's database (SQL Server) and count its parts", PtNetwork),
                ["jobs"] = (": the completed calculation jobs of the active project's database (SQL Server) with their result counts", Jobs),
                ["job-info"] = ("<job-id>: the parameters of a calculation job of the active project's database (SQL Server)", JobInfo),
                ["db-backup"] = ("<database> <file.bak>: back up a database of the active project's SQL Server to a file", DbBackup),
            };
        }

        /// <summary>
        /// Help is shown when there are no arguments at all, as well as for --help or -h.
        /// </summary>
        public static bool IsHelp(string[] args) => args.Length == 0 || args[0] == "--help" || args[0] == "-h";

        /// <summary>
        /// The exit code is 0 for help, 2 for an unknown command, and otherwise whatever the
        /// command returns.
        /// </summary>
        public int Run(string[] args)
        {
            if (IsHelp(args))
                return Help();
            if (!_commands.TryGetValue(args[0], out var command))
            {
                _out.WriteLine($"Unknown command '{args[0]}'.");
                // Help's own return value of 0 is discarded so that an unknown command still exits
                // with 2.
                Help();
                return 2;
            }
            // The handler gets the arguments without the command name, so its args[0] is the first
            // argument after the name.
            return command.Run(args.Skip(1).ToArray());
        }

        private int Help()
        {
            _out.WriteLine("GARLELIO: public-transport and road data. Usage: GARLELIO <command> [arguments]");
            _out.WriteLine("Commands:");
            // Entries are sorted by name because Dictionary enumeration order is not guaranteed,
            // and the help text should list commands the same way every time.
            foreach (var command in _commands.OrderBy(c => c.Key))
                _out.WriteLine($"  {command.Key} {command.Value.Usage}");
            return 0;
        }
    }
}
