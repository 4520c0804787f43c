using System.Collections.Generic;
using System.Collections.ObjectModel;
using ThinkGeo.Core;

namespace Core.Contract
{
    /// <summary>
    /// Map features with the columns they share.
    /// </summary>
    public class FeatureCollection : Collection<Feature>
    {
        public FeatureCollection()
        {
        }

        /// <summary>
        /// A null features argument throws, as the list copy in AddFeatures does not accept null.
        /// </summary>
        public FeatureCollection(IEnumerable<Feature> features, Collection<FeatureSourceColumn> columns)
        {
            AddFeatures(features);
            Columns = columns;
        }

        public Collection<FeatureSourceColumn> Columns { get; set; }

        public void AddFeatures(IEnumerable<Feature> features)
        {
            // Copies the features first, so a sequence that is this collection itself can be added
            // without changing it while enumerating.
            foreach (var feature in new List<Feature>(features))
            {
                Add(feature);
            }
        }
    }
}
