/*
 * Contract that finds missing references in a TransXChange document, removes them and reports
 * them.
 */
using Privora.IO.Contract.Model.TXC.Outputs;

namespace Privora.IO.Contract.Model.TXC.Interfaces
{
    public interface ITxcReferencesChecker
    {
        TxcMissedReferences CheckAndRemovedMissedReferences(TransXChange transXChange);
    }
}
