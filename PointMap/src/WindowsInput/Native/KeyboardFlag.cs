using System;

namespace PointMap.WindowsInput.Native
{
	/// <summary>
	/// Members combine as bits. For example, KeyUp | ExtendedKey = 0x0003.
	/// </summary>
	[Flags]
	public enum KeyboardFlag : uint
	{
		/// <summary>
		/// If specified, the scan code was preceded by a prefix byte having the value 0xE0 (224).
		/// </summary>
		ExtendedKey = 0x0001,

		/// <summary>
		/// If specified, the key is being released. If not specified, the key is being pressed.
		/// </summary>
		KeyUp = 0x0002,

		/// <summary>
		/// If specified, wScan identifies the key and wVk is ignored.
		/// </summary>
		Unicode = 0x0004,

		/// <summary>
		/// If specified, the system synthesizes a VK_PACKET keystroke. The wVk parameter must be zero.
		/// </summary>
		ScanCode = 0x0008
	}
}
