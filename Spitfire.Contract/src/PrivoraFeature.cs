/*
 * One road link with its attributes, geometry and turn restrictions, taking its speeds from
 * RoadTypeSpeed. Setting Location parses the WKT through DbGeometry, repairs it with MakeValid,
 * and rebuilds Length and Vertices. Speed picks the forward or reverse speed column for the chosen
 * mode. Update3DLength scales the current Length by a coefficient looked up from the slope between
 * the first and last 3D points and the rounded car speed.
 */
using System.Collections.Generic;
using System.Linq;
using Spitfire.Contract;
using System.Runtime.Versioning;
using System.Data.Entity.Spatial;

#region Imports

using Privora.IO.Contract.GMLRoad;
using PointMap.Geometry;
using System;
using System.Globalization;
using PointMap.Extensions;

#endregion

namespace Spitfire.Contract
{
    [Serializable]
    public class PrivoraFeature : RoadTypeSpeed
    {
        private string _location;

        public string RoadLinkId { get; set; }

        public string USRN { get; set; }

        public string Name { get; set; }

        public string Number { get; set; }

        public RoadNature Nature { get; set; }

        public RoadDirection Direction { get; set; }

        public RoadTypes Type { get; set; }

        public int AGradeSeparation { get; set; }

        public int BGradeSeparation { get; set; }

        public double Length { get; set; }

        /// <summary>
        /// Every direction other than Bidirectional counts as one-way, and for those links Speed
        /// always uses the forward column.
        /// </summary>
        public bool IsOneway => Direction != RoadDirection.Bidirectional;

        public bool IsMotorway { get => Code == (23000 - 20000) || Code == (23503 - 20000); }

        public List<PrivoraPoint> Vertices { get; set; }

        public bool Is3D { get; set; }

        public string Location
        {
            get { return _location; }
            // A null or empty value is stored but leaves the previous Vertices and Length in
            // place.
            set
            {
                _location = value;
                if (!string.IsNullOrEmpty(value))
                {
                    Vertices = new List<PrivoraPoint>();
                    Length = 0;
                    var geom = DbGeometry.FromText(value);
                    // Length is measured on the repaired geometry, not on the raw text.
                    geom = geom.MakeValid();
                    Length = geom.Length.Value;
                    var points = geom.PointCount;
                    // DbGeometry point indexes start at 1, so the loop runs from 1 to PointCount
                    // inclusive. A missing coordinate becomes 0.
                    for (var i = 1; i <= points; i++) Vertices.Add(new PrivoraPoint(geom.PointAt(i).XCoordinate.GetValueOrDefault(), geom.PointAt(i).YCoordinate.GetValueOrDefault()));
                }
            }
        }

        public bool HasGradeSeparation => AGradeSeparation != 0 || BGradeSeparation != 0;

        public List<LinkRestriction> Restrictions { get; set; }

        /// <summary>
        /// Returns the speed of this link
        /// </summary>
        /// <param name="direction"> the direction of search (car route calculations)</param>
        /// <param name="speedColumn"> the speed column to lookup</param>
        /// <returns></returns>
        public double Speed(CalculationDirection direction, SpeedColumn speedColumn)
        {
            switch (speedColumn)
            {
                case SpeedColumn.Car:
                    return (direction == CalculationDirection.Outbound || IsOneway == true) ? CarSpeed : ReverseCarSpeed;
                case SpeedColumn.Car2:
                    return (direction == CalculationDirection.Outbound || IsOneway == true) ? Car2 : RevCar2;

                case SpeedColumn.Car3:
                    return (direction == CalculationDirection.Outbound || IsOneway == true) ? Car3 : RevCar3;

                case SpeedColumn.Car4:
                    return (direction == CalculationDirection.Outbound || IsOneway == true) ? Car4 : RevCar4;

                case SpeedColumn.Car5:
                    return (direction == CalculationDirection.Outbound || IsOneway == true) ? Car5 : RevCar5;

                case SpeedColumn.Car6:
                    return (direction == CalculationDirection.Outbound || IsOneway == true) ? Car6 : RevCar6;

                case SpeedColumn.Walk:
                    return (direction == CalculationDirection.Outbound || IsOneway == true) ? WalkSpeed : ReverseWalkSpeed;

                case SpeedColumn.Cycle:
                    return (direction == CalculationDirection.Outbound || IsOneway == true) ? CycleSpeed : ReverseCycleSpeed;
            }
            return 0;
        }

        public PrivoraFeature()
        {
            Vertices = new List<PrivoraPoint>();
            // Direction starts at its enum's zero value.
            Direction = 0;
            Restrictions = new List<LinkRestriction>();
            Is3D = false;
        }

        
        /// <summary>
        /// Location must be set, because ToLower is called on it. Only the first and last vertices
        /// are read, each needing at least three numbers (x, y, z); otherwise Length is left
        /// unchanged. The result multiplies the current Length, so calling this twice compounds the
        /// scaling.
        /// </summary>
        public void Update3DLength(Dictionary<double, Dictionary<double, double>> slopVelocityCoefficient)
        {
            string locStr = string.Empty;
            // The multilinestring check comes first because that text also contains "linestring".
            // ElementAt(1) is DbGeometry's first element, since its indexes start at 1.
            if (Location.ToLower().Contains("multilinestring"))
                locStr = DbGeometry.FromText(Location).ElementAt(1).WellKnownValue.WellKnownText;
            else if (Location.ToLower().Contains("linestring"))
                locStr = Location;

            // The match is case-sensitive, so only upper-case LINESTRING text goes on to parsing.
            if (locStr.TrimStart().StartsWith("LINESTRING"))
            {
                int firstP = locStr.IndexOf('(');
                int lastP = locStr.IndexOf(')');

                // Only the text between the first '(' and the first ')' is split into points.
                string[] point3Ds = locStr.Substring(firstP + 1, lastP - firstP - 1).Split(',');
                string[] aPoint = point3Ds.First().Trim().Split(' ');
                string[] bPoint = point3Ds.Last().Trim().Split(' ');

                if (aPoint.Count() < 3 || bPoint.Count() < 3)
                    return;

                // double.Parse uses the invariant culture, so the decimal separator is always a
                // dot.
                PrivoraPoint a = new PrivoraPoint(double.Parse(aPoint[0], CultureInfo.InvariantCulture), double.Parse(aPoint[1], CultureInfo.InvariantCulture), double.Parse(aPoint[2], CultureInfo.InvariantCulture));
                PrivoraPoint b = new PrivoraPoint(double.Parse(bPoint[0], CultureInfo.InvariantCulture), double.Parse(bPoint[1], CultureInfo.InvariantCulture), double.Parse(bPoint[2], CultureInfo.InvariantCulture));

                // Slope and speed are both rounded to 4 decimals so they can match the coefficient
                // table's keys. Example: CarSpeed 48 and slope 0.0123 multiply Length by the table
                // entry at [48][0.0123]. A missing entry leaves Length as it is.
                double slope = Math.Round(a.Angle3D(b), 4);
                double velocity = Math.Round(CarSpeed, 4);

                if (slopVelocityCoefficient.ContainsKey(velocity) && slopVelocityCoefficient[velocity].ContainsKey(slope))
                    Length = Length * slopVelocityCoefficient[velocity][slope];
            }
        }
    }
}
