using System;

namespace PointMap.Attributes.BulkCopier
{
	/// <summary>
	/// Default attribute usage applies: any target, single use, inherited.
	/// </summary>
	public class BulkCopyIgnore : Attribute
	{
		
	}

	public class BulkCopyOrder : Attribute
	{
		public int Order { get; private set; }

		/// <summary>
		/// The default int.MaxValue places unordered members last in any ascending sort by Order.
		/// </summary>
		public BulkCopyOrder(int order = int.MaxValue)
		{
			Order = order;
		}
	}
}
