/*
 * Collects the turn restrictions from parsed OS Highways GML collections into a dictionary keyed
 * by road link id, the same shape that RoadLinkReader takes for its restrictions; this reader
 * writes nothing itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privora.IO.Contract.OSHighways.GML.TurnRestriction;
using Privora.IO.Core.Extensions;

namespace Privora.IO.Contract.Model.GMLRoad.OSHighways
{
    public class TurnRestrictionReader : OSHighwayFileReader<Privora.IO.Contract.OSHighways.GML.TurnRestriction.FeatureCollection>
    {
        public Dictionary<string, List<TurnRestriction>> RoadLinksRestrictions = new Dictionary<string, List<TurnRestriction>>();

        public TurnRestrictionReader(OSHighwayReaderSetting setting) : base(setting)
        {
        }

        public override void PostProcessing(Privora.IO.Contract.OSHighways.GML.TurnRestriction.FeatureCollection featureCollection,
            string fileName, CancellationToken cancellationToken = default)
        {
            // Only features with at least one network reference are kept, and only the first
            // reference sets the key.
            foreach (var item in featureCollection.featureMember
                .Where(r => r.TurnRestriction != null && r.TurnRestriction.NetworkRefs.Any())
                .WithCancellation(cancellationToken))
            {
                // Remove(0, 1) drops the href's first character, so "#L1" becomes "L1".
                var RoadLinkId = item.TurnRestriction.NetworkRefs[0].LinkReference.element.href.Remove(0, 1);
                if (!RoadLinksRestrictions.ContainsKey(RoadLinkId))
                    RoadLinksRestrictions.Add(RoadLinkId, new List<TurnRestriction>());
                RoadLinksRestrictions[RoadLinkId].Add(item.TurnRestriction);
            }
        }
    }
}
