/*
 * Link ends A and B; Left shares A's value, so they compare equal.
 */
namespace Privora.IO.Contract.GMLRoad
{
    public enum Orientation
    {
        A,
        B,
        Left = A
    }
}
