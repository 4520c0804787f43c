using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Privora.IO.Contract.GMLRoad;

namespace Privora.IO.Contract.Model.GMLRoad
{
    /// <summary>
    /// The road-network file: the export sink of the OS Highways and ITN imports, read by the road
    /// calculation into PrivoraFeature. UTF-8 text, one header line, then one line per link, fields
    /// separated by tabs, numbers in the invariant culture, enums as their numeric values:
    /// <code>
    /// RoadLinkId  USRN  Name  Code  Type  Nature  Direction  AGradeSeparation  BGradeSeparation  Length  Restrictions  Geometry
    /// </code>
    /// - RoadLinkId, USRN, Name: text ('#' already removed from ids; tabs and line breaks in names become spaces).
    /// - Code: Link.Code (the RoadTypes value, 3010 for paths). Type: (int)RoadTypes. Nature: (int)RoadNature, 0 for a link that is not a road link.
    /// - Direction: (int)RoadDirection: 0 both ways, -1 AB (along the digitised direction), 1 BA (against it).
    ///   Taken from the link's first directed link (orientation B = AB, A = BA), else from a OneWay restriction's effected head.
    /// - AGradeSeparation, BGradeSeparation: grade separation of the start (A) and end (B) node, 0 when not given.
    /// - Length: the link's length (RoadLink.Length), or the 2D length of its vertices when that is 0.
    /// - Restrictions: LinkRestriction entries separated by ';', each
    ///   "Instruction,EffectedHead,SecondLinkId,SecondLinkEffectedHead,VehicleQualifierTypes" with
    ///   (int)Instruction, (int)Orientation, the second link id (empty when none) and the
    ///   (int)VehicleQualifierTypes joined by '|'. Empty when the link has no restrictions.
    /// - Geometry: WKT "LINESTRING (x y, ...)", or "LINESTRING Z (x y z, ...)" when the first vertex is 3D;
    ///   the whole vertex list (sub-links split at connecting nodes are not written apart).
    /// </summary>
    public class RoadNetworkFile : IExportLink
    {
        public const string Header = "RoadLinkId\tUSRN\tName\tCode\tType\tNature\tDirection\tAGradeSeparation\tBGradeSeparation\tLength\tRestrictions\tGeometry";

        private readonly string _path;
        private readonly object _lock = new object();

        public int LinksWritten { get; private set; }
        public int RestrictionsWritten { get; private set; }

        /// <summary>Starts the file with its header, replacing any file at the path.</summary>
        public RoadNetworkFile(string path)
        {
            _path = path;
            File.WriteAllText(path, Header + Environment.NewLine);
        }

        public void Write(IReadOnlyList<Link> links)
        {
            lock (_lock)
            {
                File.AppendAllLines(_path, links.Select(ToLine));
                LinksWritten += links.Count;
                RestrictionsWritten += links.Sum(l => l.Restrictions?.Count ?? 0);
            }
        }

        private static string ToLine(Link link)
        {
            var road = link as RoadLink;
            var vertices = link.Vertices ?? new List<PointMap.Geometry.PrivoraPoint>();
            var length = road != null && road.Length != 0 ? (double)road.Length
                : vertices.Zip(vertices.Skip(1), (a, b) => a.Distance(b)).Sum();
            var fields = new[]
            {
                link.RoadLinkId, link.USRN, Clean(road?.Name), Number(link.Code), Number((int)link.Type),
                Number((int)(road?.LinkDescription ?? 0)), Number((int)DirectionOf(link)),
                Number(GradeSeparation(link, Orientation.A)), Number(GradeSeparation(link, Orientation.B)),
                length.ToString("R", CultureInfo.InvariantCulture),
                string.Join(";", (link.Restrictions ?? new List<LinkRestriction>()).Select(r => string.Join(",",
                    Number((int)r.Instruction), Number((int)r.EffectedHead), r.SecondLinkId,
                    Number((int)r.SecondLinkEffectedHead), string.Join("|", r.VehicleQualifierTypes.Select(v => Number((int)v)))))),
                Wkt(vertices)
            };
            return string.Join("\t", fields.Select(f => f ?? string.Empty));
        }

        private static RoadDirection DirectionOf(Link link)
        {
            var orientation = link.DirectedLinks?.FirstOrDefault()?.Orientation
                              ?? link.Restrictions?.FirstOrDefault(r => r.Instruction == Instruction.OneWay)?.EffectedHead;
            return orientation == null ? RoadDirection.Bidirectional
                : orientation == Orientation.B ? RoadDirection.AB : RoadDirection.BA;
        }

        private static int GradeSeparation(Link link, Orientation end) =>
            Math.Max(0, link.DirectedNodes?.FirstOrDefault(n => n.Orientation == end)?.GradeSeparation ?? 0);

        private static string Wkt(List<PointMap.Geometry.PrivoraPoint> vertices)
        {
            if (vertices.Count == 0) return "LINESTRING EMPTY";
            var is3D = vertices[0].Is3D;
            return (is3D ? "LINESTRING Z (" : "LINESTRING (") + string.Join(", ", vertices.Select(v =>
                string.Join(" ", new[] { v.XCoord, v.YCoord, v.Z }.Take(is3D ? 3 : 2)
                    .Select(c => c.ToString("R", CultureInfo.InvariantCulture))))) + ")";
        }

        private static string Number(int value) => value.ToString(CultureInfo.InvariantCulture);

        private static string Clean(string text) => text?.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
    }
}
