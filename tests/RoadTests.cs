using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Contract.Model.GMLRoad;
using Privora.IO.Core.Importers;
using Xunit;
using static GARLELIO.Tests.Cli;

namespace GARLELIO.Tests
{
    public class RoadTests
    {
        /// <summary>
        /// args[2] is the TSV the command writes. Its first line must be the header, and each row
        /// is keyed by its first field, the RoadLinkId, so a repeated id fails here.
        /// </summary>
        private static (string Output, Dictionary<string, string[]> Links) Run(params string[] args)
        {
            var (code, output) = Cli.Run(args);
            Assert.Equal(0, code);
            var lines = File.ReadAllLines(args[2]);
            Assert.Equal(RoadNetworkFile.Header, lines[0]);
            return (output, lines.Skip(1).Select(l => l.Split('\t')).ToDictionary(f => f[0]));
        }

        /// <summary>
        /// Keeps every batch the builder writes, so links can be checked as objects instead of TSV
        /// rows.
        /// </summary>
        private class Recorder : IExportLink
        {
            public readonly List<Link> Links = new List<Link>();
            public void Write(IReadOnlyList<Link> links) => Links.AddRange(links);
        }

        [Fact]
        public void OsHighwaysCommandWritesRoadPathAndConnectingLinks()
        {
            var (output, links) = Run("os-highways", Data("oshighways"), TempPath(".tsv"), TempPath());

            Assert.Contains("Links: 5 (restrictions: 2)", output);
            Assert.Contains("Exceptions: 0", output);
            // Road links come first, then path links, then connecting links.
            Assert.Equal(new[] { "osgbL1", "osgbL2", "osgbL3", "osgbP1", "osgbC1" }, links.Keys);
            // RoadLinkId USRN Name Code Type Nature Direction AGrade BGrade Length Restrictions Geometry
            Assert.Equal(new[] { "osgbL2", "22222222", "Mill Lane", "3007", "3007", "1", "-1", "0", "1", "100", "1,1,,0,", "LINESTRING Z (200 100 10, 300 100 10)" }, links["osgbL2"]);
            Assert.Equal("4,1,osgbL2,0,", links["osgbL1"][10]);
            Assert.Equal("0", links["osgbL1"][6]);
            Assert.Equal(new[] { "3010", "50", "LINESTRING Z (350 150 10, 400 150 10)" }, new[] { links["osgbP1"][3], links["osgbP1"][9], links["osgbP1"][11] });
        }

        [Fact]
        public void ConnectingNodeSplitsItsRoadLinkAndRestrictionsKeepTheirLinks()
        {
            var recorder = new Recorder();
            var builder = new OSHighwaysBuilder(Data("oshighways"), recorder, Directory.CreateDirectory(TempPath()).FullName);
            Assert.True(builder.ReadNetwork());

            var l3 = (RoadLink)recorder.Links.Single(l => l.RoadLinkId == "osgbL3");
            // The connecting node at (300 150) cuts L3 into two sublinks that meet there.
            Assert.Equal(new[] { "300,100 300,150", "300,150 300,200" },
                l3.SubLinks.Select(s => string.Join(" ", s.Select(p => $"{p.XCoord},{p.YCoord}"))));
            var noTurn = recorder.Links.Single(l => l.RoadLinkId == "osgbL1").Restrictions.Single();
            // The restriction stays on L1 and still names L2, together with the end of each link
            // it applies to.
            Assert.Equal((Instruction.NoTurn, Orientation.B, "osgbL2", Orientation.A),
                (noTurn.Instruction, noTurn.EffectedHead, noTurn.SecondLinkId, noTurn.SecondLinkEffectedHead));
            var path = (PathLink)recorder.Links.Single(l => l.RoadLinkId == "osgbP1");
            Assert.Equal(("osgbPN1", "osgbPN2"), (path.ReferenceToITNFirstEnd, path.ReferenceToITNOtherEnd));
        }

        [Fact]
        public void RoadLinkWithBrokenGeometryIsReportedAndTheOtherFilesAreStillRead()
        {
            // The broken file is named in the report, and links from the other files are still
            // written.
            var (output, links) = Run("os-highways", Data("oshighways-broken"), TempPath(".tsv"), TempPath());

            Assert.Equal(new[] { "osgbL1" }, links.Keys);
            Assert.Contains("Exceptions: 1", output);
            Assert.Contains("  RoadLink-2.gml: ", output);
        }

        [Fact]
        public void ItnCommandJoinsPathsToRoadsByVirtualLinks()
        {
            // The fourth argument here is the paths folder, not an output folder.
            var (output, links) = Run("itn", Data(Path.Combine("itn", "roads")), TempPath(".tsv"), Data(Path.Combine("itn", "paths")));

            Assert.Contains("Exceptions: 1", output);
            Assert.Contains("Speed Hump Instruction not found.", output);
            // The keys are sorted ordinally because this test does not check the order in which
            // rows are written.
            Assert.Equal(new[] { "osgb1", "osgb2", "osgbP1", "osgbP1_V1" }, links.Keys.OrderBy(k => k, StringComparer.Ordinal));
            var road = links["osgb1"];
            Assert.Equal(new[] { "High Street", "3007", "1", "0" }, new[] { road[2], road[3], road[5], road[6] });
            Assert.Equal("4,0,osgb2,1,", links["osgb1"][10]);
            // One Way along the digitised direction ("+") makes the link run A to B.
            Assert.Equal("-1", links["osgb2"][6]);
            // The path end at (150 120) is snapped onto osgb1, which gains the vertex (150 100).
            Assert.Equal("LINESTRING (100 100, 150 100, 200 100)", links["osgb1"][11]);
            // The virtual link runs from the path end to the point it was snapped to.
            Assert.Equal(new[] { "4015", "LINESTRING (150 120, 150 100)" }, new[] { links["osgbP1_V1"][3], links["osgbP1_V1"][11] });
        }

        [Fact]
        public void ZipListAndExtractRoundTrip()
        {
            var zip = TempPath(".zip");
            var folder = TempPath();
            var output = new StringWriter();
            var commands = new Commands(output);
            Assert.Equal(0, commands.Run(new[] { "zip", zip, Data("txc-two-services.xml"), Data("txc-root.xsd") }));
            Assert.Equal(0, commands.Run(new[] { "zip-list", zip }));
            // zip-list prints the entries one per line, in the order they were added.
            Assert.Contains("txc-two-services.xml" + Environment.NewLine + "txc-root.xsd", output.ToString());
            Assert.Equal(0, commands.Run(new[] { "zip-extract", zip, folder, "txc-root.xsd" }));

            // Only the named entry is extracted, and it is identical byte for byte.
            Assert.Equal(new[] { "txc-root.xsd" }, Directory.GetFiles(folder).Select(Path.GetFileName));
            Assert.Equal(File.ReadAllBytes(Data("txc-root.xsd")), File.ReadAllBytes(Path.Combine(folder, "txc-root.xsd")));
        }
    }
}
