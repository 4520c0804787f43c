using PointMap.WindowsInput.Native;

namespace PointMap.WindowsInput
{
	/// <summary>
	/// Read-only key-state queries, each taking a single virtual key code.
	/// </summary>
	public interface IInputDeviceStateAdaptor
	{
		bool IsKeyDown(VirtualKeyCode keyCode);
		bool IsKeyUp(VirtualKeyCode keyCode);
		bool IsHardwareKeyDown(VirtualKeyCode keyCode);
		bool IsHardwareKeyUp(VirtualKeyCode keyCode);
		bool IsTogglingKeyInEffect(VirtualKeyCode keyCode);
	}
}
