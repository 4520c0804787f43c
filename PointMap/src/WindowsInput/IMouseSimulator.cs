namespace PointMap.WindowsInput
{
	/// <summary>
	/// The mouse side of IInputSimulator.
	/// </summary>
	public interface IMouseSimulator
	{
	}
}
