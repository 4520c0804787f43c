namespace PointMap.WindowsInput.Native
{
	/// <summary>
	/// Sequential layout mirrors the native struct. ushort matches WORD, and IntPtr matches
	/// ULONG_PTR on both 32-bit and 64-bit processes, so field order and types must stay as they
	/// are.
	/// </summary>
	public struct KEYBDINPUT
	{
		/// <summary>
		/// A virtual-key code. The code must be a value in the range 1 to 254. If the dwFlags member specifies KEYEVENTF_UNICODE, wVk must be 0.
		/// </summary>
		public ushort KeyCode;

		/// <summary>
		/// A hardware scan code for the key. If dwFlags specifies KEYEVENTF_UNICODE, wScan specifies a Unicode character which is to be sent to the foreground application.
		/// </summary>
		public ushort Scan;

		/// <summary>
		/// Specifies various aspects of a keystroke. This member can be certain combinations of the following values.
		/// </summary>
		public uint Flags;
		
		/// <summary>
		/// The time stamp for the event, in milliseconds. If this parameter is zero, the system will provide its own time stamp.
		/// </summary>
		public uint Time;
		
		/// <summary>
		/// An additional value associated with the keystroke. Use the <see cref="NativeMethods.GetMessageExtraInfo"/> function to obtain this information.
		/// </summary>
		public System.IntPtr ExtraInfo;
	}
}
