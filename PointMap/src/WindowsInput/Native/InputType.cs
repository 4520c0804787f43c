namespace PointMap.WindowsInput.Native
{
	/// <summary>
	/// Interaction type for the <see cref="INPUT"/> structure.
	/// </summary>
	/// <remarks>
	/// See MSDN documentation for
	/// <a href="http://msdn.microsoft.com/en-us/library/ms646270.aspx">
	/// INPUT
	/// </a> structure.
	/// </remarks>
	public enum InputType : uint
	{
		/// <summary>
		/// Values equal the Win32 INPUT_MOUSE, INPUT_KEYBOARD and INPUT_HARDWARE codes.
		/// </summary>
		Mouse = 0,
		Keyboard = 1,
		Hardware = 2,
	}
}
