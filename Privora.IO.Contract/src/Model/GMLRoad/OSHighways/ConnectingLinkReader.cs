/*
 * Turns each connecting link in a parsed OS Highways feature collection into a
 * pedestrianised-street path link, then hands the file's batch to the export writer. The base
 * class calls PostProcessing once per deserialized file from its post-processing task. The
 * inherited LinkExported set is shared across files until that task ends, so an id seen in an
 * earlier file is not exported twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Privora.IO.Contract.GMLRoad;
using Privora.IO.Contract.OSHighways;
using Privora.IO.Contract.OSHighways.GML.ConnectionLink;
using Privora.IO.Core.Extensions;

namespace Privora.IO.Contract.Model.GMLRoad.OSHighways
{
    public class ConnectingLinkReader : OSHighwayFileReader<FeatureCollection>
    {
        public ConnectingLinkReader(OSHighwayReaderSetting setting) : base(setting)
        {
        }

        public override void PostProcessing(FeatureCollection featureCollection, string fileName, CancellationToken cancellationToken = default(CancellationToken))
        {
            var links = new List<Link>(featureCollection.featureMember.Length);
            foreach (var featureCollectionFeatureMember in (from r in featureCollection.featureMember where r.ConnectingLink != null select r).WithCancellation(cancellationToken))
            {
                if (!LinkExported.Contains(featureCollectionFeatureMember.ConnectingLink.id))
                {
                    LinkExported.Add(featureCollectionFeatureMember.ConnectingLink.id);
                    var link = new PathLink { RoadLinkId = featureCollectionFeatureMember.ConnectingLink.id, DirectedLinks = new List<DirectedLink>() };

                    // A missing or non-numeric srsDimension leaves 0, which falls back to 2
                    // ordinates per point. Only the first geometry and its first posList are read.
                    int.TryParse(featureCollectionFeatureMember.ConnectingLink.geometry.First().LineString.posList[0].srsDimension, out var srsDimension);
                    link.Vertices = OSHighwaysHelper.ExtractLineStringXy(featureCollectionFeatureMember.ConnectingLink.geometry.First().LineString.posList[0].Value, srsDimension == 0 ? 2 : srsDimension);
                    link.Type = RoadTypes.PedestrianisedStreet;
                    link.Code = (int)link.Type;
                    links.Add(link);
                }
            }

            Setting.ExportLink.Write(links);
        }
    }
}
