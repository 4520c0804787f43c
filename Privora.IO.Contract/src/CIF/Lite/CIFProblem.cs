/*
 * Problem kinds for CIF Lite records; the zero default is Length, not NoProblem.
 */
namespace Privora.IO.Contract.CIF.Lite
{
    public enum CIFProblem
    {
        Length,
        TimeBackward,
        WrongNumber,
        NoProblem,
        QSWorkingPeriodProblem
    }

}
