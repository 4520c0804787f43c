/*
 * Mutable record of one journey leg: its mode, optional route and trip header ids, from and to
 * stops with their indices, times and round. When service usages are counted, legs with no
 * TripHeaderID are skipped.
 */
namespace Spitfire.Contract.Model.Raptor
{
    internal class JourneyLeg
    {
        internal JourneyType TransportationMode { get; set; }
        internal int? RouteID { get; set; }
        internal int? TripHeaderID { get; set; }
        internal int FromStop { get; set; }
        internal int ToStop { get; set; }
        internal float Duration { get; set; }
        internal float WaitingTime { get; set; }
        internal float Stop1ArrivalTime { get; set; }
        internal float Stop2ArrivalTime { get; set; }
        internal int Round { get; set; }
        internal int FromStopIndex { get; set; }
        internal int ToStopIndex { get; set; }
    }
}
