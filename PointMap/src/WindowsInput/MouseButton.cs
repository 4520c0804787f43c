namespace PointMap.WindowsInput
{
	/// <summary>
	/// Internal only; LeftButton is pinned to 0 and the others follow as 1 and 2.
	/// </summary>
	internal enum MouseButton
	{
		LeftButton = 0,
		MiddleButton,
		RightButton
	}
}
