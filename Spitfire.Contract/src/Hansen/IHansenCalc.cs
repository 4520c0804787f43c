using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

namespace Spitfire.Contract.Hansen
{
    public interface IHansenCalc
    {
        /// <summary>
        /// Property name is lowercase and part of the interface; renaming it breaks every
        /// implementer.
        /// </summary>
        ProgressChangedEventHandler progressNotifier { get; set; }
        /// <summary>
        /// Precondition: Both Gravity, and Distance shall have the same set of key values
        /// </summary>
        /// <param name="gravity"></param>
        /// <param name="distance"></param>
        /// <param name="deterrence"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        IDictionary<(int originSuburbId, int destSuburbId), double> CalculateHansen(
            IDictionary<int, double> gravity,
            IDictionary<(int originSuburbId, int destSuburbId), float> distance,
            float deterrence,
            CancellationToken? cancellationToken);
    }
}
