using System.Runtime.InteropServices;

namespace PointMap.WindowsInput.Native
{
	/// <summary>
	/// The union inside INPUT: which member is meant is told by INPUT.Type.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct MOUSEKEYBDHARDWAREINPUT
	{
		[FieldOffset(0)]
		public MOUSEINPUT Mouse;

		[FieldOffset(0)]
		public KEYBDINPUT Keyboard;

		[FieldOffset(0)]
		public HARDWAREINPUT Hardware;
	}
}
