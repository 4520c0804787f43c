using System.Threading;

using PointMap.Delegates;

using Spitfire.Contract;

namespace Spitfire.Engine
{
    /// <summary>
    /// Interface for tasks that are calculated.
    /// </summary>
    public interface ICalculator : System.IDisposable
    {
        /// <summary>
        /// Performs calculation of the task
        /// </summary>
        void Calculate();

        /// <summary>
        /// Performs calculation of the task
        /// </summary>
        CalculationCompletedArgs Calculate(CancellationToken cancellationToken);

        /// <summary>
        /// Threshold for progress notifications
        /// </summary>
        ProgressNotifierParams Progress { get; set; }

        /// <summary>
        /// Event raised when calculations have completed.
        /// </summary>
        event System.EventHandler<CalculationCompletedArgs> Completed;

        /// <summary>
        /// Event raised when the progress of the calculations has changed.
        /// </summary>
        event System.EventHandler ProgressChanged;
    }
}
