/*
 * TXC journey directions; an unset value reads Outbound, not Unknown.
 */
namespace Privora.IO.Contract
{
    public enum TXCDirection
    {
        Outbound,
        Inbound,
        InboundAndOutbound,
        Circular,
        Clockwise,
        AntiClockwise,
        Unknown
    }
}
