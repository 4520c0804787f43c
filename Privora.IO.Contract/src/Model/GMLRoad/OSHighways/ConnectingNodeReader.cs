using System.Collections.Generic;
using System.Threading;
using Privora.IO.Contract.Model.GMLRoad.OSHighways.GML;
using PointMap.Geometry;
using Privora.IO.Contract.OSHighways;
using Privora.IO.Core.Extensions;
using System.Linq;

namespace Privora.IO.Contract.Model.GMLRoad.OSHighways
{
    /// <summary>
    /// read connecting node clases and collect their points per referenced road link
    /// </summary>
    /// <seealso cref="OSHighwayFileReader{Privora.IO.Contract.Model.GMLRoad.OSHighways.GML.FeatureCollection}" />
    public class ConnectingNodeReader : OSHighwayFileReader<FeatureCollection>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectingNodeReader"/> class.
        /// </summary>
        /// <param name="setting">The setting.</param>
        public ConnectingNodeReader(OSHighwayReaderSetting setting) : base(setting)
        {
        }

        /// <summary>
        /// post processing of the parsed xml data
        /// </summary>
        /// <param name="featureCollection">The feature collection.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <inheritdoc />
        public override void PostProcessing(FeatureCollection featureCollection, string fileName, CancellationToken cancellationToken = default(CancellationToken))
        {
            foreach (var featureCollectionFeatureMember in (from r in featureCollection.featureMember where r.ConnectingNode?.roadLink.href != null select r).WithCancellation(cancellationToken))
            {
                // Drops the first character of the href so the key matches the bare road link id.
                var href = featureCollectionFeatureMember.ConnectingNode.roadLink.href.Remove(0, 1);
                // Each road link id collects every connecting node that references it, so a key
                // may hold several points.
                if (!ConnectingNodes.ContainsKey(href)) ConnectingNodes.Add(href, new List<PrivoraPoint>());
                // Positions are read as three values per point and only the first point is kept.
                ConnectingNodes[href].Add(OSHighwaysHelper.ExtractLineStringXy(featureCollectionFeatureMember.ConnectingNode.geometry.Point.pos.Value, 3)[0]);
            }
        }

        /// <summary>
        /// Filled across all processed files and never cleared here, so results accumulate between
        /// calls.
        /// </summary>
        public Dictionary<string, List<PrivoraPoint>> ConnectingNodes = new Dictionary<string, List<PrivoraPoint>>();
    }
}
