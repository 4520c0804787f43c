namespace PointMap.Interfaces
{
	/// <summary>
	/// Covariant out T lets IShadowCopy&lt;Derived&gt; be used as IShadowCopy&lt;Base&gt;.
	/// </summary>
	public interface IShadowCopy<out T>
	{
		T ShadowCopy();
	}
}
