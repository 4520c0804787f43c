/*
 * Enumerations shared by the map code: which kind of map window a control belongs to, the current
 * interaction mode, shape kinds for drawing, selecting and measuring, whether a measurement is a
 * distance or an area, and whether selection takes features inside or intersecting a shape.
 */
using System;
using Core.Map.Overlays;
using ThinkGeo.Core;

namespace Core.Map
{
    public enum MapControlInstanceType
    {
        MainWindow = 0,
        Other,
        Find
    }

    public enum InteractionMode
    {
        Normal = 0,
        Select,
        Measure,
        Draw,
        Print,
        TimetableEditor
    }

    /// <summary>
    /// MapShape, DrawShape and SelectShape give the same shape names different numbers (Polyline is
    /// 3, 0 and 5), so converting between them through their integer values gives a different
    /// shape.
    /// </summary>
    public enum MapShape
    {
        None = 0,
        Rectangle = 1,
        Polygon = 2,
        Polyline = 3,
        Circle = 4,
        Ellipse = 5,
        Point = 6,
        Boundary = 7
    }

    public enum MeasureShape
    {
        Rectangle = 0,
        Polygon,
        Polyline,
        Circle,
        Ellipse
    }

    /// <summary>
    /// Area amounts are shown in m², km², ft² or mi². Distance amounts are shown in m, km, ft or mi.
    /// </summary>
    public enum MeasurementType
    {
        Distance = 0,
        Area
    }

    public enum DrawShape
    {
        Polyline = 0,
        Rectangle = 1,
        Polygon = 2,
        Circle = 3,
        Ellipse = 4,
        Point=5,
    }

    public enum SelectMode
    {
        Inside = 0,
        Intersecting
    }

    public enum SelectShape
    {
        Single = 0,
        Rectangle = 1,
        Polygon = 2,
        Circle = 3,
        Ellipse = 4,
        Polyline = 5,
        Boundary = 6
    }
}
