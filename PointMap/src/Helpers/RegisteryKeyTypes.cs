namespace PointMap.Helpers
{
	/// <summary>
	/// Explicit values fix each member's number regardless of declaration order.
	/// </summary>
	public enum RegisteryKeyTypes
	{
		/// <summary>
		/// Modifications apply to all users
		/// </summary>
		LocalMachine = 0,
		/// <summary>
		/// Modifications are local to current user
		/// </summary>
		CurrentUser = 1
	}
}
