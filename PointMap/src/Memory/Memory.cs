using System;

namespace PointMap.Memory
{
	public static class Memory
	{
		/// <summary>
		/// Gives back the memory of objects no longer used after a large step; on this OS the
		/// working set follows the collected heap, so a full collection is all it takes.
		/// </summary>
		public static void ReEvaluateWorkingSet()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}
	}
}
