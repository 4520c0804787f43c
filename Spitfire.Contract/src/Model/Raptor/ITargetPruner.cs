/*
 * Internal contract to record stop arrival times and decide whether an arrival is prunable.
 */
namespace Spitfire.Contract.Model.Raptor
{
    internal interface ITargetPruner
    {
        void UpdateTargetArrival(int stopId, float arrivalTime);

        bool CanBePruned(float newArrivalTime, float bestArrivalStop);
    }
}
