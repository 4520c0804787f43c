using System;

namespace PointMap.Geometry
{
	public static class FloatExtensions
	{
		/// <summary>
		/// Inclusive bound; the float difference is widened to double before the comparison.
		/// </summary>
		public static bool IsApproximatelyEquals(this float a, float b, double epsilon = 1e-6) => Math.Abs(a - b) <= epsilon;
	}
}
