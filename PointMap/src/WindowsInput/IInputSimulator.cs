using PointMap.WindowsInput.Native;

namespace PointMap.WindowsInput
{
	/// <summary>
	/// Single entry point exposing keyboard and mouse simulators and key-state queries.
	/// </summary>
	public interface IInputSimulator
	{
		IKeyboardSimulator Keyboard { get; }
		IMouseSimulator Mouse { get; }
		IInputDeviceStateAdaptor InputDeviceState { get; }
	}
}
