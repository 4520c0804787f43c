using System;

namespace PointMap.Delegates
{
	/// <summary>
	/// Plain snapshot handed to ProgressNotifier callbacks. No value is validated or derived from
	/// another.
	/// </summary>
	public class ProgressNotifierParams
	{
		/// <summary>
		/// PercentProgress is stored as given; nothing here checks it lies from 0 to 100.
		/// </summary>
		public ProgressNotifierParams(int currentItemIndex, int currentStepIndex, string message, int percentProgress, int totalNumberOfItemsInThis, int totalNumberOfSteps)
		{
			CurrentItemIndex = currentItemIndex;
			CurrentStepIndex = currentStepIndex;
            Message = message;
			PercentProgress = percentProgress;
			TotalNumberOfItemsInThis = totalNumberOfItemsInThis;
			TotalNumberOfSteps = totalNumberOfSteps;
		}

        /// <summary>
        /// This overload leaves its own counters at defaults and stores the values only in
        /// InternalNotifierParams.
        /// </summary>
        public ProgressNotifierParams(int currentItemIndex, int currentStepIndex, string message, int percentProgress, int totalNumberOfItemsInThis, int totalNumberOfSteps, bool hasInternalProgressNotifier)
        {
            HasInternalProgressNotifier = hasInternalProgressNotifier;
            InternalNotifierParams = new ProgressNotifierParams(currentItemIndex, currentStepIndex, message, percentProgress, totalNumberOfItemsInThis, totalNumberOfSteps);
        }

        public ProgressNotifierParams() { }

		/// <summary>
		/// Last step index visited
		/// </summary>
		public int CurrentStepIndex { get; set; }

		/// <summary>
		/// Total number of steps
		/// </summary>
		public int TotalNumberOfSteps { get; set; }

		/// <summary>
		/// Last item index visited in <see cref="CurrentStepIndex"/>
		/// </summary>
		public int CurrentItemIndex { get; set; }

		/// <summary>
		/// Total number of items to survey in current step
		/// </summary>
		public int TotalNumberOfItemsInThis { get; set; }

		/// <summary>
		/// Percentage of progress in current step
		/// </summary>
		public int PercentProgress { get; set; }

		/// <summary>
		/// Current operation in progress
		/// </summary>
		public string Message { get; set; }

		/// <summary>
		/// Neither constructor sets this, so it stays DateTime.MinValue unless assigned.
		/// </summary>
		public DateTime UpdateTime { get; set; }

        /// <summary>
        /// This property is set when the notifier being handled is an external  notifier but has an internal notifier as well
        /// </summary>
        public bool HasInternalProgressNotifier { get; set; }

        /// <summary>
        /// Null unless the seven-argument constructor was used or it is assigned directly.
        /// </summary>
        public ProgressNotifierParams InternalNotifierParams { get; set; }
	}
}
