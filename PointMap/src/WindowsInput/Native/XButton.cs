namespace PointMap.WindowsInput.Native
{
	/// <summary>
	/// Indicates which X button was pressed or released.
	/// </summary>
	/// <remarks>
	/// On XBUTTON1 and XBUTTON2, see Microsoft documentation for
	/// <a href="http://msdn.microsoft.com/en-us/library/ms646260.aspx">
	/// MSLLHOOKSTRUCT structure.
	/// </a>
	/// </remarks>
	public enum XButton : uint
	{
		/// <summary>
		/// Values equal XBUTTON1 and XBUTTON2, carried in MOUSEINPUT.MouseData.
		/// </summary>
		XButton1 = 0x0001,
		XButton2 = 0x0002
	}
}
