/*
 * CIF Lite route directions; an unset field reads Northbound, not Unknown.
 */
namespace Privora.IO.Contract.CIF.Lite
{
    public enum Direction
    {
        Northbound,
        Eastbound,
        Westbound,
        Southbound,
        ClockwiseCircular,
        AntiClockwiseCircular,
        Outbound,
        Inbound,
        Unknown,
        Return
    }

}
