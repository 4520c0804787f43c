using PointMap.WindowsInput.Native;

namespace PointMap.WindowsInput
{
	public interface IInputMessageDispatcher
	{
		/// <summary>
		/// The uint return matches SendInput, which reports how many events were inserted.
		/// </summary>
		uint DispatchInput(INPUT[] inputs);
	}
}
