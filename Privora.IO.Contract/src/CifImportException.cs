/*
 * Declares a CIF import problem type derived from ReportProblem and two subtypes with no added
 * members, so callers can tell cases apart by type.
 */
namespace Privora.IO.Contract {
    public class CifImportException : ReportProblem
    {
        public CifImportException()
        {
        }
    }

    public class PTNetworkWithNoJournyException : CifImportException
    {
        public PTNetworkWithNoJournyException()
        {
        }
    }
    public class TransXChangeWithNoJournyException : CifImportException
    {
        public TransXChangeWithNoJournyException()
        {
        }
    }
}
