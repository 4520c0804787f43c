/*
 * Base for route steps that holds a row number and a point exposed as XCoord and YCoord. The
 * constructor creates a point so both coordinate getters always have one to read.
 */
using PointMap.Geometry;
using System;
using PointMap.Extensions;

namespace Spitfire.Contract
{
    [Serializable]
    public abstract class RouteItem
    {
        public int Row { get; set; }

        [CSVIgnore]
        public PrivoraPoint Point { get; set; }

        public double XCoord => Point.XCoord;

        public double YCoord => Point.YCoord;

        protected RouteItem()
        {
            Point = new PrivoraPoint();
        }
    }
}
