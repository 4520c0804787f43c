using System;
using System.Collections.Generic;
using PointMap.Interfaces;

namespace PointMap.Geometry
{
	/// <summary>
	/// Serializable, and copyable through IShadowCopy. Z is only meaningful when Is3D is true.
	/// </summary>
	[Serializable]
	public class PrivoraPoint : IShadowCopy<PrivoraPoint>
	{
		public int Id { get; set; }

		public string MatchId { get; set; }

		public double XCoord { get; set; }

		public double YCoord { get; set; }

		public double Z { get; set; }

		public bool Is3D { get; set; }

		/// <summary>
		/// Z is written only when Is3D is true. For example, (1.5, 2, 3) in 3D gives "Point(1.5 2
		/// 3)".
		/// </summary>
		public string LocationWKT => Is3D ? FormattableString.Invariant($"Point({XCoord} {YCoord} {Z})") : FormattableString.Invariant($"Point({XCoord} {YCoord})");

		public PrivoraPoint()
		{
			XCoord = YCoord = 0.0;
			Is3D = false;
		}

		public PrivoraPoint(double xCoord, double yCoord)
		{
			XCoord = xCoord;
			YCoord = yCoord;
			Is3D = false;
		}

		/// <summary>
		/// Only this constructor sets Is3D to true; the chained two-argument constructor sets it
		/// false first.
		/// </summary>
		public PrivoraPoint(double xCoord, double yCoord, double z)
			: this(xCoord, yCoord)
		{
			Z = z;
			Is3D = true;
		}

        public PrivoraPoint(PrivoraPoint privoraPoint)
        {
            Id = privoraPoint.Id;
            XCoord = privoraPoint.XCoord;
            YCoord = privoraPoint.YCoord;
            Z = privoraPoint.Z;
            Is3D = privoraPoint.Is3D;
            MatchId = privoraPoint.MatchId;
        }

		/// <summary>
		/// Truncates both coordinates and pads each to six digits. For example, (12.7, 345) gives
		/// "000012000345".
		/// </summary>
		public override string ToString() => ((int)XCoord).ToString("D6") + ((int)YCoord).ToString("D6");

		/// <summary>
		/// Z is ignored. With the default distance of 0, only approximately equal coordinates or an
		/// exact zero distance match.
		/// </summary>
		public bool HasSameCoordinationWith(PrivoraPoint vertice, double distance = 0) =>
			(XCoord.IsApproximatelyEquals(vertice.XCoord) && YCoord.IsApproximatelyEquals(vertice.YCoord)) ||
			vertice.Distance(XCoord, YCoord) <= distance;

        public double WalkTime(PrivoraPoint v, double walkVarianceWhenNotOnNetwork, double walkSpeed)
        {
            return WalkTime(v.XCoord, v.YCoord, walkVarianceWhenNotOnNetwork, walkSpeed);
        }

        private double WalkTime(double x, double y, double walkVarianceWhenNotOnNetwork, double walkSpeed)
        {
            // Distance times variance divided by speed. For example, 100 × 1.2 / 1.5 = 80. A speed
            // of 0 yields infinity or NaN.
            return Distance(x, y) * walkVarianceWhenNotOnNetwork / walkSpeed;
        }

        /// <summary>
        /// Any arc outside 1 to 8 returns false.
        /// </summary>
        public bool IsInArc(PrivoraPoint secondVertex, int arc)
        {
            var angle = Angle(secondVertex);
            var result = false;
            switch (arc)
            {
                case 1:
                    result = angle >= 0 && angle < 45;
                    break;
                case 2:
                    result = angle >= 45 && angle < 90;
                    break;
                case 3:
                    result = angle >= 90 && angle < 135;
                    break;
                case 4:
                    result = angle >= 135 && angle < 180;
                    break;
                case 5:
                    // Atan2 returns 180 or -180 for a point straight left, so this sector must
                    // accept both ends.
                    result = angle.IsApproximatelyEquals(180) || angle < -135;
                    break;
                case 6:
                    result = angle >= -135 && angle < -90;
                    break;
                case 7:
                    result = angle >= -90 && angle < -45;
                    break;
                case 8:
                    result = angle >= -45 && angle < 0;
                    break;
            }
            return result;
        }

        public int ArcNumber(PrivoraPoint secondVertex)
        {
            var angle = Angle(secondVertex);
            // 1 is also returned when no branch matches, for example a NaN angle.
            var result = 1;
            if (angle >= 0 && angle < 45)
                result = 1;
            else if (angle >= 45 && angle < 90)
                result = 2;
            else if (angle >= 90 && angle < 135)
                result = 3;
            else if (angle >= 135 && angle < 180)
                result = 4;
            else if (angle.IsApproximatelyEquals(180) || angle < -135)
                result = 5;		// -180 to -135; we already have 180
            else if (angle >= -135 && angle < -90)
                result = 6;
            else if (angle >= -90 && angle < -45)
                result = 7;
            else if (angle >= -45 && angle < 0)
                result = 8;
            return result;
        }

        public double Angle(PrivoraPoint secondVertex, bool inDegree = true)
        {
            var y = secondVertex.YCoord - YCoord;
            var x = secondVertex.XCoord - XCoord;
            // The result is from -180 to 180, with 0 along +X and positive counterclockwise.
            // Identical points give 0, hence arc 1.
            var angle = Math.Atan2(y, x);
            if (!inDegree)
                return angle;
            return angle * 180 / Math.PI;
        }

        public double Angle3D(PrivoraPoint secondVertex, bool inDegree = true)
        {
            // Both points are treated as vectors from the origin, not from each other. A zero
            // vector divides by zero and gives NaN.
            var a = Math.Sqrt(XCoord * XCoord + YCoord * YCoord + Z * Z);

            var unitA = new PrivoraPoint
            {
                XCoord = XCoord / a,
                YCoord = YCoord / a,
                Z = Z / a
            };

            var b = Math.Sqrt(secondVertex.XCoord * secondVertex.XCoord + secondVertex.YCoord * secondVertex.YCoord + secondVertex.Z * secondVertex.Z);
            var unitB = new PrivoraPoint
            {
                XCoord = secondVertex.XCoord / b,
                YCoord = secondVertex.YCoord / b,
                Z = secondVertex.Z / b
            };

            // Dot product of the unit vectors. For example, (1,0,0) and (0,1,0) give acos(0) = 90
            // degrees.
            var angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, unitA.XCoord * unitB.XCoord + unitA.YCoord * unitB.YCoord + unitA.Z * unitB.Z)));

            if (!inDegree)
                return angle;
	        return angle * 180 / Math.PI;
        }

        /// <summary>
        /// The subtraction order differs per axis, but squaring removes the sign. Z is ignored.
        /// </summary>
        public double Distance(double x2, double y2) =>
	        Math.Sqrt(Math.Pow(XCoord - x2, 2) + Math.Pow(y2 - YCoord, 2));

        public double Distance(PrivoraPoint vertice) => Distance(vertice.XCoord, vertice.YCoord);

        /// <summary>
        /// For example, (12.7, 345) gives 12000345. The parts stay distinct only while the
        /// truncated Y is from 0 to 999999.
        /// </summary>
        public decimal ToDecimal() =>
	        (decimal)((int)XCoord * Math.Pow(10, 6)) + (int)YCoord;

        public KeyValuePair<double, double> ToKVP() => new KeyValuePair<double, double>(XCoord, YCoord).Truncate();

        /// <summary>
        /// Generates a new <see cref="PrivoraPoint"/> whose <see cref="XCoord"/> and <see cref="YCoord"/>
        /// are equal to the next greater <see cref="XCoord"/> or <see cref="YCoord"/>, with respect to the 
        /// <paramref name="accuracy"/>.
        /// </summary>
        /// <param name="accuracy">Accuracy of the clusters. Range: 1 -> n</param>
        public PrivoraPoint ClusterWithAccuracyOf(int accuracy) => new PrivoraPoint((int)(XCoord / accuracy) * accuracy + (XCoord % accuracy > 0 ? accuracy : 0),
            (int)(YCoord / accuracy) * accuracy + (YCoord % accuracy > 0 ? accuracy : 0));

		public PrivoraPoint ShadowCopy() => new PrivoraPoint
		{
			Id = Id,
			XCoord = XCoord,
			YCoord = YCoord,
			Z = Z,
			Is3D = Is3D,
			MatchId = MatchId
		};
	}
}
