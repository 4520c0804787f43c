/*
 * Converts the road-link features of a parsed OS Highways GML collection into RoadLink records and
 * writes each call's new links in one batch through the setting's link exporter. The caller
 * supplies two dictionaries keyed by road link id: points that split a link into sub-links, and
 * turn restrictions that are applied afterwards. Each link goes through geometry, directionality,
 * name and length, form of way, road type, end nodes, splitting, sub-link sorting and
 * restrictions, in that order. Ids already in the shared exported-id collection are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Contract.ITN;
using Privora.IO.Contract.OSHighways;
using Privora.IO.Contract.OSHighways.GML.RoadLink;
using Privora.IO.Contract.OSHighways.GML.TurnRestriction;
using Privora.IO.Core.Extensions;
using PointMap.Geometry;

namespace Privora.IO.Contract.Model.GMLRoad.OSHighways
{
    public class RoadLinkReader : OSHighwayFileReader<Privora.IO.Contract.OSHighways.GML.RoadLink.FeatureCollection>
    {
        /// <summary>
        /// Turn restrictions per road link id; they are read for a link only after its sub-links
        /// are sorted, and this class never changes the dictionary.
        /// </summary>
        public Dictionary<string, List<TurnRestriction>> RoadLinksRestrictions;
        /// <summary>
        /// Points per road link id at which that link is split; each point is tried separately.
        /// </summary>
        public Dictionary<string, List<PrivoraPoint>> ConnectingNodes;

        public RoadLinkReader(OSHighwayReaderSetting setting,
            Dictionary<string, List<TurnRestriction>> roadLinksRestrictions,
            Dictionary<string, List<PrivoraPoint>> connectingNodes) : base(setting)
        {
            RoadLinksRestrictions = roadLinksRestrictions;
            ConnectingNodes = connectingNodes;
        }

        public override void PostProcessing(Privora.IO.Contract.OSHighways.GML.RoadLink.FeatureCollection featureCollection,
            string fileName, CancellationToken cancellationToken = default)
        {
            var links = new List<Link>(featureCollection.featureMember.Length);

            foreach (var item in featureCollection.featureMember
                .Where(r => r.RoadLink != null)
                .WithCancellation(cancellationToken))
            {
                // The id is added before the record is built, so a repeated feature in the same
                // file is skipped as well.
                if (!LinkExported.Contains(item.RoadLink.id))
                {
                    LinkExported.Add(item.RoadLink.id);
                    var road = new Privora.IO.Contract.GMLRoad.RoadLink
                    {
                        RoadLinkId = item.RoadLink.id,
                        DirectedLinks = new List<DirectedLink>(),
                        USRN = ExtractUsrn(item.RoadLink.formsPartOf)
                    };
                    // A missing or unparsable srsDimension gives 0 and falls back to 2 values per
                    // vertex.
                    int.TryParse(item.RoadLink.centrelineGeometry.LineString.posList[0].srsDimension, out var nDim);
                    road.Vertices =
                        OSHighwaysHelper.ExtractLineStringXy(item.RoadLink.centrelineGeometry.LineString.posList[0].Value,
                            nDim == 0 ? 2 : nDim);
                    // A directed link with the same id is added only for a one-way title; with no
                    // directionality, or any other parsed value, DirectedLinks stays empty.
                    var directedLink = new DirectedLink {LinkId = road.RoadLinkId};

                    if (item.RoadLink.directionality != null &&
                        item.RoadLink.directionality.Any())
                    {
                        // Enum.Parse throws on an unknown title. That exception is recorded per file
                        // by the post-processing loop and stops the rest of that file's links from being written.
                        switch ((Direction) Enum.Parse(typeof(Direction),
                            ITNHelper.RemoveSpaceAndExtraCharacters(item.RoadLink.directionality[0].title)))
                        {
                            // The "in direction" title maps to orientation B, and "in opposite
                            // direction" below maps to A.
                            case Direction.indirection:
                                directedLink.Orientation = Orientation.B;
                                road.DirectedLinks.Add(directedLink);
                                break;
                            case Direction.inoppositedirection:
                                directedLink.Orientation = Orientation.A;
                                road.DirectedLinks.Add(directedLink);
                                break;
                            default:
                                break;
                        }
                    }

                    road.Name = item.RoadLink.roadName;
                    // Only the first length value is used; First throws if that list is empty.
                    road.Length = Convert.ToDecimal(item.RoadLink.length.First().Value);

                    // Unlike directionality, an unrecognised form of way raises nothing and leaves
                    // LinkDescription unset.
                    var formOfWay = ITNHelper.RemoveSpaceAndExtraCharacters(item.RoadLink.formOfWay);
                    if (Enum.IsDefined(typeof(RoadNature), formOfWay))
                        road.LinkDescription = (RoadNature) Enum.Parse(typeof(RoadNature), formOfWay);

                    road.Type = CastRouteHierarchyOrRoadClassification(item.RoadLink.routeHierarchy,
                        item.RoadLink.roadClassification);
                    road.Code = (int) road.Type;
                    // The start node always takes orientation A and the end node B, and each
                    // carries its own grade separation.
                    road.DirectedNodes = new List<DirectedNode>
                    {
                        new DirectedNode
                        {
                            GradeSeparation = Convert.ToByte(item.RoadLink.startGradeSeparation),
                            Orientation = Orientation.A,
                            LinkId = road.RoadLinkId
                        },
                        new DirectedNode
                        {
                            GradeSeparation = Convert.ToByte(item.RoadLink.endGradeSeparation),
                            Orientation = Orientation.B,
                            LinkId = road.RoadLinkId
                        }
                    };

                    // Splitting runs before sorting and restrictions, so those later steps see the
                    // sub-links made here.
                    if (ConnectingNodes.ContainsKey(item.RoadLink.id))
                        foreach (var connectingNode in ConnectingNodes[item.RoadLink.id]
                                .WithCancellation(cancellationToken))
                            try
                            {
                                OSHighwaysHelper.SplitIntoSubLinks(road, connectingNode);
                            }
                            catch (Exception exception)
                            {
                                // A failed split is logged with the file name and link id, the
                                // loop goes on to the next point, and the link is still written.
                                Exceptions.Add(new RoadImporterException(string.Empty, fileName,
                                    item.RoadLink.id + ": " + exception.Message));
                            }

                    OSHighwaysHelper.SortSubLinks(road);

                    // Each restriction under this id is applied in list order to the split and
                    // sorted link.
                    if (RoadLinksRestrictions.ContainsKey(item.RoadLink.id))
                        foreach (var restriction in RoadLinksRestrictions[item.RoadLink.id]
                            .WithCancellation(cancellationToken))
                            OSHighwaysHelper.ApplyRestriction(road, restriction);
                    links.Add(road);
                }
            }

            Setting.ExportLink.Write(links);
        }

        /// <summary>
        /// Only the first element of each list counts. A hierarchy value that, once cleaned, names
        /// a RoadTypes member wins; next, "localroad" in any letter case gives LocalStreet; next, a
        /// cleaned classification value naming a member; otherwise MinorRoad. For example, null
        /// hierarchy with an unmatched classification yields MinorRoad.
        /// </summary>
        private static RoadTypes CastRouteHierarchyOrRoadClassification(IList<RoadLinkRouteHierarchy> routeHierarchy,
            IList<RoadLinkRoadClassification> roadClassification)
        {
            var type = RoadTypes.MinorRoad;

            if (routeHierarchy != null && routeHierarchy.Any())
            {
                if (Enum.IsDefined(typeof(RoadTypes), ITNHelper.RemoveSpaceAndExtraCharacters(routeHierarchy[0].Value)))
                    return (RoadTypes) Enum.Parse(typeof(RoadTypes),
                        ITNHelper.RemoveSpaceAndExtraCharacters(routeHierarchy[0].Value));
                if (ITNHelper.RemoveSpaceAndExtraCharacters(routeHierarchy[0].Value).ToLower() == "localroad")
                    return RoadTypes.LocalStreet;
            }

            if (roadClassification != null && roadClassification.Any() && Enum.IsDefined(typeof(RoadTypes),
                    ITNHelper.RemoveSpaceAndExtraCharacters(roadClassification[0].Value)))
                return (RoadTypes) Enum.Parse(typeof(RoadTypes),
                    ITNHelper.RemoveSpaceAndExtraCharacters(roadClassification[0].Value));

            return type;
        }

        /// <summary>
        /// Takes the first href containing "usrn" in any letter case and removes the exact text
        /// "#usrn", so "#usrn123" gives "123"; a null array or no match gives an empty string.
        /// </summary>
        private static string ExtractUsrn(RoadLinkFormsPartOf[] formsPartOf)
        {
            if (formsPartOf == null || !formsPartOf.Select(f => f.href.ToLower())
                    .Any(x => x.Contains("usrn")))
                return string.Empty;

            return formsPartOf.First(f => f.href.ToLower().Contains("usrn")).href.Replace("#usrn", string.Empty);
        }
    }
}
