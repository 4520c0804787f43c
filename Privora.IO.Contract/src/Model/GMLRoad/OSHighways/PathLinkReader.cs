/*
 * Turns the path-link features of one parsed OS Highways GML feature collection into
 * pedestrianised-street links and writes them in one batch through the setting's link exporter.
 * Features without a PathLink are skipped, and ids already in the shared exported-id collection
 * are not emitted again. Each link takes its vertices from the first position list of its
 * centreline and its node references from its start and end hrefs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Contract.OSHighways;
using Privora.IO.Contract.OSHighways.GML.PathLink;
using Privora.IO.Core.Extensions;

namespace Privora.IO.Contract.Model.GMLRoad.OSHighways
{
    public class PathLinkReader : OSHighwayFileReader<FeatureCollection>
    {
        public PathLinkReader(OSHighwayReaderSetting setting) : base(setting)
        {
        }

        public override void PostProcessing(FeatureCollection featureCollection, string fileName,
            CancellationToken cancellationToken = default)
        {
            var links = new List<Link>(featureCollection.featureMember.Length);

            foreach (var item in featureCollection.featureMember
                .Where(r => r.PathLink != null)
                .WithCancellation(cancellationToken))
            {
                // The id is recorded before the link is built, so a repeat later in this batch, or
                // in any batch that shares this collection, is skipped.
                if (!LinkExported.Contains(item.PathLink.id))
                {
                    LinkExported.Add(item.PathLink.id);
                    var road = new Privora.IO.Contract.GMLRoad.PathLink
                    {
                        RoadLinkId = item.PathLink.id,
                        DirectedLinks = new List<DirectedLink>()
                    };
                    // A missing or unparsable srsDimension leaves nDim at 0, which falls back to 2
                    // values per vertex; a value of 3 is passed on unchanged.
                    int.TryParse(item.PathLink.centrelineGeometry.LineString.posList[0].srsDimension, out var nDim);
                    road.Vertices =
                        OSHighwaysHelper.ExtractLineStringXy(item.PathLink.centrelineGeometry.LineString.posList[0].Value,
                            nDim == 0 ? 2 : nDim);
                    // Every '#' is stripped, so "#n1" becomes "n1".
                    road.ReferenceToITNFirstEnd = item.PathLink.startNode.href.Replace("#", "");
                    road.ReferenceToITNOtherEnd = item.PathLink.endNode.href.Replace("#", "");
                    road.Type = RoadTypes.PedestrianisedStreet;
                    road.Code = (int) road.Type;
                    links.Add(road);
                }
            }

            Setting.ExportLink.Write(links);
        }
    }
}
