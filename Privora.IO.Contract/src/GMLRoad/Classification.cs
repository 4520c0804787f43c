/*
 * Road feature classes; ThroughRoute is zero, the value an unset field takes.
 */
namespace Privora.IO.Contract.GMLRoad
{
    public enum Classification
    {
        ThroughRoute,
        Gate,
        Roundabout,
        TrafficCalming,
        MiniRoundabout,
        BridgeOverRoad,
        SevereTurn
    }
}
