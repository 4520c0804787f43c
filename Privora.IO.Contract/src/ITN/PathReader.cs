/*
 * Imports footpath data from an XML file, links each path to the road network and reports progress
 * and cancellation through the base reader. ReadData makes four passes over the document: it
 * collects connecting links, connecting nodes and path-node coordinates into local lookups, then
 * builds each PathLink and resolves each of its ends to a road reference and a coordinate. Process
 * runs the base read first and then LinkRoadPath. That order matters because LinkRoadPath uses the
 * ends set during reading to have the virtual-link provider join each path end to its road. The
 * links the provider returns are added to the same result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Core.Extensions;
using PointMap.Delegates;
using PointMap.Geometry;

namespace Privora.IO.Contract.ITN
{
    /// <summary>
    /// Reads PathLink based LULU data and linked with multiple RoadLinks
    /// </summary>
    public class PathReader : ITNReader<PathLink>
    {
        /// <summary>
        /// Road links keyed by the same id that path ends store in ReferenceToITNFirstEnd and
        /// ReferenceToITNOtherEnd; LinkRoadPath looks roads up here.
        /// </summary>
        protected readonly Dictionary<string, RoadLink> Roads;
        /// <summary>
        /// Builds the link that joins a path end coordinate to a road; its results are added to the
        /// import result under the ids it returns.
        /// </summary>
        private readonly IVirtualLinkProvider _virtualLinkProvider;

        public PathReader(
            ProgressNotifier notifier,
            string path,
            Dictionary<string, RoadLink> roads,
            string tempFolder,
            IVirtualLinkProvider virtualLinkProvider
        ) : base(notifier, path, tempFolder)
        {
            Roads = roads;
            _virtualLinkProvider = virtualLinkProvider;
        }

        /// <summary>
        /// The last 10 points of the progress slice are kept for linking. For example, baseProgress
        /// 20 and slice 50 give reading 20 to 60 and linking 60 to 70, so slice should be at least
        /// 10.
        /// </summary>
        public override RoadImportResult<PathLink> Process(string searchPattern, int baseProgress, int slice, CancellationToken cancellationToken = default(CancellationToken))
        {
            base.Process(searchPattern, baseProgress, slice - 10, cancellationToken);
            LinkRoadPath(baseProgress + slice - 10, 10, cancellationToken);
            return RoadImportResult;
        }

        protected override void ReadData(string filename, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Load data from xml file
            var contents = XDocument.Load(filename);

            // Get connecting links
            var connectingLinks = new Dictionary<string, List<DirectedNode>>();
            // Pass 1 maps each ConnectingLink fid, with '#' removed, to its directed nodes. The
            // first entry for a duplicate fid is kept, and links with no fid are read but dropped.
            foreach (var connectingLink in contents.Descendants().Where(r => r.Name.LocalName == "ConnectingLink").WithCancellation(cancellationToken))
            {
                var idAttr = connectingLink.Attributes().FirstOrDefault(a => a.Name.LocalName == "fid");

                var directedNodes = new List<DirectedNode>();
                foreach (var directedNode in connectingLink.Descendants().Where(r => r.Name.LocalName == "directedNode").WithCancellation(cancellationToken))
                {
                    var atts = from att in directedNode.DescendantsAndSelf().Attributes()
                               select att;

                    directedNodes.Add(ReadDirectedNode(atts, cancellationToken));
                }

                if (idAttr != null)
                {
                    var id = idAttr.Value.Replace("#", "");
                    if (!connectingLinks.ContainsKey(id))
                    {
                        connectingLinks.Add(id, directedNodes);
                    }
                }
            }

            // Get Connecting Node
            var connectingNodes = new Dictionary<string, string>();
            // Pass 2 maps each ConnectingNode fid to its referenceToITN href, with '#' removed
            // from both. Nodes missing the reference, the fid or the href are skipped.
            foreach (var connectingNode in contents.Descendants().Where(r => r.Name.LocalName == "ConnectingNode").WithCancellation(
                cancellationToken))
            {
                var idAttr = connectingNode.Attributes().FirstOrDefault(a => a.Name.LocalName == "fid");
                var itnRef = connectingNode.Descendants().FirstOrDefault(r => r.Name.LocalName == "referenceToITN");

                if (itnRef == null)
                {
                    continue;
                }

                var itnRefAttr = itnRef.Attributes().FirstOrDefault(a => a.Name.LocalName == "href");


                if (idAttr != null && itnRefAttr != null)
                {
                    var id = idAttr.Value.Replace("#", "");
                    if (!connectingNodes.ContainsKey(id))
                    {
                        connectingNodes.Add(id, itnRefAttr.Value.Replace("#", ""));
                    }
                }
            }

            // Path Nodes
            var pathNodes = new Dictionary<string, PrivoraPoint>();
            // Pass 3 maps each PathNode fid to a single coordinate point. The coordinates are
            // taken from the first coordinates element under the node.
            foreach (var pathNode in contents.Descendants().Where(r => r.Name.LocalName == "PathNode").WithCancellation(
                cancellationToken))
            {
                var idAttr = pathNode.Attributes().FirstOrDefault(a => a.Name.LocalName == "fid");

                var coordinateElement = pathNode.Descendants().FirstOrDefault(a => a.Name.LocalName == "coordinates");

                if (coordinateElement != null && idAttr != null)
                {
                    var id = idAttr.Value.Replace("#", "");
                    if (!pathNodes.ContainsKey(id))
                    {
                        pathNodes.Add(id, ITNHelper.ExtractSingleXY(coordinateElement.Value));
                    }
                }
            }

            // Get path link
            foreach (var pathRoad in contents.Descendants().Where(r => r.Name.LocalName == "PathLink").WithCancellation(cancellationToken))
            {
                // The link is registered in the result only when its fid is new, but it is still
                // filled in below either way. A link without a fid, or one repeating an earlier
                // fid, is built but never stored.
                var roadLink = new PathLink();

                // Link Id
                var idAttr = pathRoad.Attributes().FirstOrDefault(a => a.Name.LocalName == "fid");
                if (idAttr != null)
                {
                    roadLink.RoadLinkId = idAttr.Value.Replace("#", "");
                    if (!RoadImportResult.Links.TryGetValue(roadLink.RoadLinkId, out var road))
                    {
                        RoadImportResult.Links.Add(roadLink.RoadLinkId, roadLink);
                    }
                }

                // Type
                var typeEle = pathRoad.Descendants().FirstOrDefault(a => a.Name.LocalName == "descriptiveTerm");
                if (typeEle != null)
                {
                    // The cleaned term must match a RoadTypes member name. Otherwise Enum.Parse
                    // throws and the rest of this file is not read.
                    var linkType = ITNHelper.RemoveSpaceAndExtraCharacters(typeEle.Value);
                    var roadType = (RoadTypes)Enum.Parse(typeof(RoadTypes), linkType);

                    roadLink.Type = roadType;

                    // Every link with a descriptive term gets this same fixed code, whatever its
                    // type.
                    roadLink.Code = 3010;
                }

                var coordinatesEle = pathRoad.Descendants().FirstOrDefault(a => a.Name.LocalName == "coordinates");

                // Road Geometry
                if (coordinatesEle != null)
                {
                    roadLink.Vertices = ITNHelper.ExtractMultipleXY(coordinatesEle.Value);
                }

                // Directed node
                roadLink.DirectedNodes = new List<DirectedNode>();
                // Only the href of each directed node is kept, as its LinkId. If several hrefs
                // appear under one node, the last one wins.
                foreach (var directedNode in pathRoad.Descendants().Where(r => r.Name.LocalName == "directedNode").WithCancellation(cancellationToken))
                {
                    var atts = from att in directedNode.DescendantsAndSelf().Attributes()
                               select att;

                    var dn = new DirectedNode();
                    foreach (var att in atts.WithCancellation(cancellationToken))
                    {
                        if (att.Name.LocalName.Equals("href"))
                        {
                            dn.LinkId = att.Value.Replace("#", "");
                        }
                    }

                    roadLink.DirectedNodes.Add(dn);
                }


                // Resolves the path ends. Take a path with directed nodes A and B, and a
                // connecting link holding [A, N1] where N1 maps to road R1. For A, N1 is the node
                // that differs from A, R1 becomes ReferenceToITNFirstEnd, and A's path-node
                // coordinate becomes LinkCoordinateFirstEnd.
                foreach (var dn in roadLink.DirectedNodes.WithCancellation(cancellationToken))
                {
                    var connectedLinks = connectingLinks.Where(c => c.Value.Any(l => l.LinkId == dn.LinkId)).WithCancellation(cancellationToken);
                    foreach (var connectedLink in connectedLinks)
                    {
                        // The connecting node is taken as the first directed node of the
                        // connecting link whose id differs from this path node.
                        var connectedNodeId =
                            connectedLink.Value.First(l => l.LinkId != dn.LinkId).LinkId;

                        if (connectingNodes.ContainsKey(connectedNodeId))
                        {
                            var connectingNode = connectingNodes.First(c => c.Key == connectedNodeId);

                            // If the path node has no coordinate, the problem is recorded and this
                            // match is skipped, so no end is set for it.
                            if (!pathNodes.ContainsKey(dn.LinkId))
                            {
                                RoadImportResult.Exceptions.Add(new RoadImporterException(dn.LinkId, filename, "Path Node not found."));
                                continue;
                            }

                            // The first resolved match fills the first end. Every later match
                            // overwrites the other end, so with three or more matches only the
                            // last one stays as the other end.
                            if (string.IsNullOrEmpty(roadLink.ReferenceToITNFirstEnd))
                            {
                                roadLink.ReferenceToITNFirstEnd = connectingNode.Value;
                                roadLink.LinkCoordinateFirstEnd = pathNodes.First(p => p.Key == dn.LinkId).Value;
                            }
                            else
                            {
                                roadLink.ReferenceToITNOtherEnd = connectingNode.Value;
                                roadLink.LinkCoordinateOtherEnd = pathNodes.First(p => p.Key == dn.LinkId).Value;
                            }
                        }
                        else
                        {
                            // An unknown connecting node is recorded as an import exception, and
                            // reading goes on.
                            RoadImportResult.Exceptions.Add(new RoadImporterException(connectedNodeId, filename, "Connecting Node not found."));
                        }
                    }

                }
            }
        }

        private void LinkRoadPath(int baseProgress, int slice, CancellationToken cancellationToken = default(CancellationToken))
        {
            // New links are gathered here and added to the result only after the loop.
            var virtualLinks = new Dictionary<string, PathLink>();

            if (Roads == null)
            {
                throw new NullReferenceException("Road data cannot be null");
            }

            if (RoadImportResult.Links == null)
            {
                throw new NullReferenceException("Path data cannot be null");
            }

            long ctr = 0;
            // This is a snapshot of the links whose first end was resolved, so virtual links added
            // later are not processed again.
            var links =
                RoadImportResult.Links.Where(d => !string.IsNullOrEmpty(d.Value.ReferenceToITNFirstEnd)).ToDictionary(d => d.Key,
                    d => d.Value);

            // Links with a first-end reference but no coordinate are skipped, though they still
            // count in links.Count() for progress.
            foreach (var link in links.Where(l => l.Value.LinkCoordinateFirstEnd != null).WithCancellation(cancellationToken))
            {
                // Progress is scaled by integer arithmetic. For example, 4 links, slice 10 and
                // base 60 report 60, 62, 65 and 67.
                Notifier(new ProgressNotifierParams { PercentProgress = baseProgress + (int)(ctr++ * slice / links.Count()) });

                // A reference with no matching road gives no first-end virtual link, but the other
                // end is still tried.
                if (Roads.TryGetValue(link.Value.ReferenceToITNFirstEnd, out var road))
                {
                    var newLink =
                        _virtualLinkProvider.AddVirtualLinks(
                            road,
                            link.Value.LinkCoordinateFirstEnd,
                            link.Value.RoadLinkId + "_V1");

                    if (newLink != null)
                    {
                        // The returned ids must be unique among new links, because Dictionary.Add
                        // throws on a repeated key.
                        virtualLinks.Add(newLink.RoadLinkId, newLink);
                    }
                }

                // A path resolved at only one end gets just one join.
                if (string.IsNullOrEmpty(link.Value.ReferenceToITNOtherEnd))
                {
                    continue;
                }

                if (Roads.TryGetValue(link.Value.ReferenceToITNOtherEnd,
                    out var otherRoad))
                {
                    var newLink =
                        _virtualLinkProvider.AddVirtualLinks(
                            otherRoad,
                            link.Value.LinkCoordinateOtherEnd,
                            link.Value.RoadLinkId + "_V2");

                    if (newLink != null)
                    {
                        virtualLinks.Add(newLink.RoadLinkId, newLink);
                    }
                }

            }

            foreach (var virtualLink in virtualLinks.WithCancellation(cancellationToken))
            {
                // Adding a key that already exists in the result also throws here.
                RoadImportResult.Links.Add(virtualLink.Key, virtualLink.Value);
            }
        }

    }
}
