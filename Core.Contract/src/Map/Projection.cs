using Core.Contract.Params;
using ThinkGeo.Core;

namespace Core.Contract.Params
{
    /// <summary>
    /// A move of map data from one projection (EPSG number) to another.
    /// </summary>
    public class ProjectionArgs
    {
        public ProjectionArgs(int internalProjection, int externalProjection)
        {
            InternalProjection = internalProjection;
            ExternalProjection = externalProjection;
        }

        /// <summary>
        /// Whether a background map is on; the map is then drawn in the background's projection.
        /// </summary>
        public static bool BackgroundEnabled { get; set; }

        public int InternalProjection { get; }

        public int ExternalProjection { get; }
    }

    public static class ProjectionDefinitions
    {
        /// <summary>
        /// The projection of the background maps: Web Mercator.
        /// </summary>
        public const int WmsProjectionId = 3857;
    }
}

namespace Core.Contract.Helpers
{
    public static class ProjectionHelper
    {
        /// <summary>
        /// The converter between the two projections; null when there is nothing to convert (the
        /// same projection, or one not set).
        /// </summary>
        public static ProjectionConverter GetProj4Projection(ProjectionArgs args)
        {
            if (args.InternalProjection == args.ExternalProjection || args.InternalProjection == 0 || args.ExternalProjection == 0)
            {
                return null;
            }

            return new ProjectionConverter(args.InternalProjection, args.ExternalProjection);
        }
    }
}
