namespace PointMap.WindowsInput.Native
{
	/// <summary>
	/// Type holds an InputType value that selects how Data is read. Default sequential layout keeps
	/// the native field order.
	/// </summary>
	public struct INPUT
	{
		public uint Type;
		public MOUSEKEYBDHARDWAREINPUT Data;
	}
}
