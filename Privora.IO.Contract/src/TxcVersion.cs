/*
 * Supported TXC schema versions; an unset value reads V21.
 */
namespace Privora.IO.Contract
{
    public enum TXCVersion
    {
        V21,
        V25
    }
}
