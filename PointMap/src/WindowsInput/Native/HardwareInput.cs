namespace PointMap.WindowsInput.Native
{
	/// <summary>
	/// Field order matches the Win32 HARDWAREINPUT struct: uMsg, wParamL, wParamH.
	/// </summary>
	public struct HARDWAREINPUT
	{
		public uint Msg;
		public ushort ParamL;
		public ushort ParamH;
	}
}
