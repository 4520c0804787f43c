/*
 * Timing point kinds, listed as long names and short codes that are distinct values.
 */
namespace Privora.IO.Contract
{
    public enum TimingPointIndicator
    {
        principalPoint,
        PPT,
        timeInfoPoint,
        TIP,
        principalTimingPoint,
        PTP,
        other,
        OTH
    }
}
