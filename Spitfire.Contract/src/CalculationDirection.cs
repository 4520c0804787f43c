/*
 * Lists the directions a calculation can run in.
 */
namespace Spitfire.Contract
{
    public enum CalculationDirection
    {
        Inbound,
        Outbound,
        BoothSides,
        Arvdep
    }
}
