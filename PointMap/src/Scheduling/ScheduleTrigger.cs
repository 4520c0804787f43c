namespace PointMap.Scheduling
{
	/// <summary>
	/// Implicit values 0, 1 and 2 follow declaration order; inserting a member renumbers later
	/// ones.
	/// </summary>
	public enum ScheduleTrigger
	{
		RunOnce,
		Hourly,
		Daily,
	}
}
