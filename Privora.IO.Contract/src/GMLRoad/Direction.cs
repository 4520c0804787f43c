/*
 * Link directions in lower case; an unset value reads bothdirections.
 */
namespace Privora.IO.Contract.GMLRoad
{
    public enum Direction
    {
        bothdirections,
        indirection,
        inoppositedirection
    }
}
