using System.Collections.ObjectModel;
using System.Linq;
using Core.Contract.Helpers;
using Core.Contract.Params;
using PointMap.Geometry;
using ThinkGeo.Core;

namespace Core.Contract.Extensions
{
    /// <summary>
    /// Moves points, shapes and features into another projection. Where there is nothing to
    /// convert, the same object comes back.
    /// </summary>
    public static class ProjectionExtensions
    {
        public static BaseShape Project(this BaseShape shape, ProjectionArgs args)
        {
            var converter = ProjectionHelper.GetProj4Projection(args);
            return converter == null || shape == null ? shape : converter.ConvertToExternalProjection(shape);
        }

        /// <summary>
        /// The bounding box of the projected rectangle.
        /// </summary>
        public static RectangleShape Project(this RectangleShape rectangle, ProjectionArgs args)
        {
            var converter = ProjectionHelper.GetProj4Projection(args);
            return converter == null || rectangle == null ? rectangle : converter.ConvertToExternalProjection(rectangle).GetBoundingBox();
        }

        public static Feature Project(this Feature feature, ProjectionArgs args)
        {
            var converter = ProjectionHelper.GetProj4Projection(args);
            return converter == null || feature == null ? feature : converter.ConvertToExternalProjection(feature);
        }

        public static FeatureCollection Project(this FeatureCollection features, ProjectionArgs args)
        {
            return features == null ? null : new FeatureCollection(features.Select(f => f.Project(args)), features.Columns);
        }

        /// <summary>
        /// Projects the features where they are.
        /// </summary>
        public static void Project(this Collection<Feature> features, ProjectionArgs args)
        {
            for (var i = 0; i < features.Count; i++)
            {
                features[i] = features[i].Project(args);
            }
        }

        public static PrivoraPoint Project(this PrivoraPoint point, ProjectionArgs args)
        {
            var projected = (PointShape)new PointShape(point.XCoord, point.YCoord).Project(args);
            return new PrivoraPoint(projected.X, projected.Y);
        }

        /// <summary>
        /// The same conversion as Project; DotSpatial is not served, so both go through the map
        /// engine's converter.
        /// </summary>
        public static PrivoraPoint ProjectUsingDotSpatial(this PrivoraPoint point, ProjectionArgs args) => point.Project(args);

        /// <summary>
        /// Closes the layer and its source's projection converter.
        /// </summary>
        public static void CloseWms(this FeatureLayer featureLayer)
        {
            featureLayer.FeatureSource?.ProjectionConverter?.Close();
            featureLayer.Close();
        }
    }
}
