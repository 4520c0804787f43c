namespace PointMap.WindowsInput.Native
{
	/// <summary>
	/// Win32 virtual-key codes, 16 bits wide as KEYBDINPUT.KeyCode and GetKeyState take them.
	/// </summary>
	public enum VirtualKeyCode : ushort
	{
		SHIFT = 0x10,
		CONTROL = 0x11,
		MENU = 0x12
	}
}
