/*
 * Declares the contract for public transport journey searches: DepartAt takes a departure time and
 * ArriveBy takes an arrival time, both with the same optional journey-time limit, waiting-time
 * limit, cancellation token and path-saving flag, and progress is reported through an event.
 */
using Spitfire.Contract.Model.Raptor;
using System.Threading;

namespace Spitfire.Contract.Model.ShortestPathFinder.PublicTransportV2
{
    public interface IRaptorAdaptor
    {
        RaptorOutput DepartAt(PTCalculationParams cp, float departureTime, int? maxJourneyTime = null, CancellationToken cancellationToken = new CancellationToken(), bool savePath = true, int? maxWaitingTime = null);
        RaptorOutput ArriveBy(PTCalculationParams cp, float arrivalTime, int? maxJourneyTime = null, CancellationToken cancellationToken = new CancellationToken(), bool savePath = true, int? maxWaitingTime = null);
        event RaptorProgressEventHandler ProgressNotifier;
    }

    enum TimeDirection {
        Forward,
        Backward
    }

}
