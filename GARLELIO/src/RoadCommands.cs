using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Contract.ITN;
using Privora.IO.Contract.Model.GMLRoad;
using Privora.IO.Core.Importers;
using Privora.IO.Core.Services;

namespace GARLELIO
{
    /// <summary>Road networks (R1, R2) into the road-network file, and the zip service (R3).</summary>
    public partial class Commands
    {
        private int OsHighways(string[] args)
        {
            // Arguments: source, road-network file, and an optional folder for the builder.
            if (args.Length != 2 && args.Length != 3) return Usage("os-highways");
            var network = new RoadNetworkFile(args[1]);
            // CreateDirectory also returns an existing folder, so a folder that is already there
            // is reused. Its full path is passed on.
            var builder = args.Length == 3
                ? new OSHighwaysBuilder(args[0], network, Directory.CreateDirectory(args[2]).FullName)
                : new OSHighwaysBuilder(args[0], network);
            builder.ReadNetwork();
            return Report(network, builder.Exceptions, args[1]);
        }

        private int Itn(string[] args)
        {
            if (args.Length != 2 && args.Length != 3) return Usage("itn");
            // Without a third argument, the builder gets null in its place.
            var result = new ITNBuilder(args[0], args.Length == 3 ? args[2] : null, new VirtualLinkProvider()).Build(CancellationToken.None);
            var network = new RoadNetworkFile(args[1]);
            network.Write(result.Links);
            return Report(network, result.Exceptions, args[1]);
        }

        /// <summary>
        /// Always returns 0: importer exceptions are listed but do not change the exit code.
        /// </summary>
        private int Report(RoadNetworkFile network, List<RoadImporterException> exceptions, string file)
        {
            _out.WriteLine($"Links: {network.LinksWritten} (restrictions: {network.RestrictionsWritten})");
            _out.WriteLine($"Exceptions: {exceptions.Count}");
            exceptions.ForEach(e => _out.WriteLine($"  {e.Filename}: {e.Id} {e.Message}"));
            _out.WriteLine($"Written {file}");
            return 0;
        }

        private int Zip(string[] args)
        {
            if (args.Length < 2) return Usage("zip");
            // The first argument is the archive and the rest are the files. The count printed is
            // the number of arguments given.
            new ZipService().Compress(args.Skip(1), args[0]);
            _out.WriteLine($"Written {args[0]} ({args.Length - 1} files)");
            return 0;
        }

        private int ZipList(string[] args)
        {
            if (args.Length != 1) return Usage("zip-list");
            foreach (var name in new ZipService().GetZipContents(args[0]))
                _out.WriteLine(name);
            return 0;
        }

        private int ZipExtract(string[] args)
        {
            if (args.Length < 2) return Usage("zip-extract");
            // Entry names after the second argument are passed as a list; with none, null is
            // passed.
            var files = new ZipService().ExtractZipFile(args[0], args[1], args.Length > 2 ? args.Skip(2).ToList() : null);
            files.ToList().ForEach(_out.WriteLine);
            return 0;
        }
    }
}
