namespace PointMap.WindowsInput.Native
{
	/// <summary>
	/// Field order matches the native dx, dy, mouseData, dwFlags, time, dwExtraInfo. MouseData is
	/// uint, so a backward wheel step needs an unchecked cast: -120 becomes 4294967176
	/// (0xFFFFFF88), which the native side reads back as -120. X button numbers from XButton go in
	/// the same field.
	/// </summary>
	public struct MOUSEINPUT
	{
		/// <summary>
		/// The absolute position of the mouse, or the amount of motion since the last mouse event was generated, depending on the value of the <see cref="Flags"/> property. Absolute data is specified as the x coordinate of the mouse; relative data is specified as the number of pixels moved.
		/// </summary>
		public int X;

		/// <summary>
		/// The absolute position of the mouse, or the amount of motion since the last mouse event was generated, depending on the value of the <see cref="Flags"/> property. Absolute data is specified as the y coordinate of the mouse; relative data is specified as the number of pixels moved.
		/// </summary>
		public int Y;

		/// <summary>
		/// If <see cref="Flags"/> contains <see cref="MouseFlag.Wheel"/>, then <see cref="MouseData"/> specifies the amount of wheel movement. A positive value indicates that the wheel was rotated forward, away from the user; a negative value indicates that the wheel was rotated backward, toward the user. One wheel click is defined as <see cref="Constants.WHEEL_DELTA"/>, which is 120.
		///
		/// If <see cref="Flags"/> contains <see cref="MouseFlag.XDown"/> or <see cref="MouseFlag.XUp"/>, then <see cref="MouseData"/> specifies which X buttons were pressed or released.
		///
		/// If <see cref="Flags"/> contains none of <see cref="MouseFlag.Wheel"/>, <see cref="MouseFlag.XDown"/>, or <see cref="MouseFlag.XUp"/>, then MouseData should be zero.
		/// </summary>
		public uint MouseData;

		/// <summary>
		/// Set of bit flags that specify various aspects of mouse motion and button clicks.
		/// </summary>
		public uint Flags;

		/// <summary>
		/// The time stamp for the event, in milliseconds. If this parameter is 0, the system will provide its own time stamp.
		/// </summary>
		public uint Time;

		/// <summary>
		/// An additional value associated with the mouse event. An application calls <see cref="NativeMethods.GetMessageExtraInfo"/> to obtain this extra information.
		/// </summary>
		public System.IntPtr ExtraInfo;
	}
}
