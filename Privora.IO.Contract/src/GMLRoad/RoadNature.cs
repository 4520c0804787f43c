/*
 * Carriageway kinds numbered from 1, so an unset value is 0 and matches no member.
 */
namespace Privora.IO.Contract.GMLRoad
{
    public enum RoadNature
    {
        SingleCarriageway = 1,
        TrafficIslandLink,
        TrafficIslandLinkAtJunction,
        EnclosedTrafficAreaLink,
        SlipRoad,
        DualCarriageway,
        Roundabout
    }
}
