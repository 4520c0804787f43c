/*
 * CIF record type codes, with Default last; an unset value reads QS.
 */
namespace Privora.IO.Contract.CIF.Lite
{
    public enum RecordIdentifier
    {
        QS,
        QO,
        QI,
        QT,
        QB,
        QL,
        QP,
        Default
    }

}
