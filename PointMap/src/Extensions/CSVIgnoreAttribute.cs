using System;

namespace PointMap.Extensions
{
	/// <summary>
	/// Leaves a property out of ToCSV.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class CSVIgnoreAttribute : Attribute
	{
	}
}
