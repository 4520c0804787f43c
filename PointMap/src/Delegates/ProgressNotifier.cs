namespace PointMap.Delegates
{
	/// <summary>
	/// Receives one progress snapshot per call. Field meanings are on ProgressNotifierParams.
	/// </summary>
	public delegate void ProgressNotifier(ProgressNotifierParams parameters);
}
