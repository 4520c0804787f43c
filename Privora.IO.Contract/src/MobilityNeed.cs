/*
 * Traveller mobility kinds; an unset value reads wheelchair, not unknown.
 */
namespace Privora.IO.Contract
{
    public enum MobilityNeed
    {
        wheelchair,
        assistedWheelchair,
        motorizedWheelchair,
        mobilityScooter,
        normalMobility,
        unknown,
        roadMobilityScooter
    }
}
