using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Core.Contract.Events;
using Core.Contract.Params;
using ThinkGeo.Core;

namespace Core.Contract.Sources
{
    public enum VectorType
    {
        Area,
        Line,
        Point,
        Undifiend
    }

    /// <summary>
    /// Something the map draws: a source or a sector of one.
    /// </summary>
    public interface IMapVisual : IDisposable
    {
        string Id { get; }

        bool IsVisible { get; set; }

        RectangleShape Extent { get; }

        /// <summary>
        /// Percent drawn; 0 when not drawing.
        /// </summary>
        int DrawingProgress { get; set; }

        /// <summary>
        /// From the data's projection (InternalProjection) to the map's.
        /// </summary>
        ProjectionArgs ProjectionArgs { get; }
    }

    public interface IDataSource : IMapVisual
    {
    }

    /// <summary>
    /// A source split into sectors, each drawn as a layer of its own.
    /// </summary>
    public interface IFilterable
    {
        bool HasSectors { get; }

        IEnumerable<Sector.Sector> Sectors { get; }
    }

    /// <summary>
    /// A source of vector features; Initialise builds its feature layer.
    /// </summary>
    public abstract class VectorSource : IDataSource
    {
        public string Id { get; protected set; }

        public bool IsVisible { get; set; } = true;

        public RectangleShape Extent { get; protected set; }

        public int DrawingProgress { get; set; }

        public ProjectionArgs ProjectionArgs { get; protected set; }

        public FeatureLayer FeatureLayer { get; protected set; }

        public bool IsTiling { get; set; }

        public VectorType VectorType { get; protected set; }

        public abstract void Initialise();

        public virtual void Dispose()
        {
            FeatureLayer?.Close();
        }
    }

    /// <summary>
    /// A vector source kept in a SQL Server table.
    /// </summary>
    public abstract class SQLServerVectorSource : VectorSource
    {
        public string GeometryColumnName { get; protected set; }
    }

    /// <summary>
    /// A source of images; Initialise builds its layers.
    /// </summary>
    public abstract class RasterSource : IDataSource
    {
        public string Id { get; protected set; }

        public bool IsVisible { get; set; } = true;

        public RectangleShape Extent { get; protected set; }

        public int DrawingProgress { get; set; }

        public ProjectionArgs ProjectionArgs { get; protected set; }

        public Collection<Layer> NativeImageRasterLayers { get; protected set; }

        public abstract void Initialise();

        public virtual void Dispose()
        {
            foreach (var layer in NativeImageRasterLayers ?? new Collection<Layer>())
            {
                layer.Close();
            }
        }
    }

    /// <summary>
    /// The sources on a map, first drawn first. ItemsChanged tells of a change inside the sources.
    /// </summary>
    public class SourceCollection : ObservableCollection<IDataSource>
    {
        public event EventHandler<ItemsChangedEventArgs> ItemsChanged;

        /// <summary>
        /// The extent last shown for these sources.
        /// </summary>
        public RectangleShape CurrentExtent { get; set; }

        /// <summary>
        /// The extent holding every source's extent; null when no source has one.
        /// </summary>
        public RectangleShape Extent
        {
            get
            {
                var extents = this.Where(s => s.Extent != null).Select(s => s.Extent).ToList();
                return extents.Any() ? MapUtil.GetBoundingBoxOfItems(extents) : null;
            }
        }

        public void OnItemsChanged(ItemsChangedEventArgs.ChangeTypes changeType, params IMapVisual[] affectedVisuals)
        {
            ItemsChanged?.Invoke(this, new ItemsChangedEventArgs(changeType, affectedVisuals));
        }
    }
}
