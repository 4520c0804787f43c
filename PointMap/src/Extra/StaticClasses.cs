namespace PointMap.Extra.Static
{
	/// <summary>
	/// Imported with using static by the road graph; it holds no member that is called.
	/// </summary>
	public static class ObjectMethods
	{
	}

	/// <summary>
	/// Imported with using static by the road graph; it holds no member that is called.
	/// </summary>
	public static class GeometryExtension
	{
	}
}
