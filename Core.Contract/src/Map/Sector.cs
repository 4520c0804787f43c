using Core.Contract.Params;
using Core.Contract.Sources;
using ThinkGeo.Core;

namespace Core.Contract.Sector
{
    /// <summary>
    /// A part of a source drawn as a layer of its own; Initialise builds the layer.
    /// </summary>
    public abstract class Sector : IMapVisual
    {
        public string Id { get; protected set; }

        public IMapVisual Parent { get; protected set; }

        public bool IsVisible { get; set; } = true;

        public RectangleShape Extent { get; protected set; }

        public int DrawingProgress { get; set; }

        public ProjectionArgs ProjectionArgs => Parent?.ProjectionArgs;

        public FeatureLayer FeatureLayer { get; protected set; }

        /// <summary>
        /// Builds the feature layer; with forceReload a built one is built again.
        /// </summary>
        public abstract void Initialise(bool forceReload);

        public virtual void Dispose()
        {
            FeatureLayer?.Close();
            FeatureLayer = null;
        }
    }
}
