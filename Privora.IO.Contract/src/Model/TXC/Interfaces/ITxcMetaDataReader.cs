/*
 * Contract that gathers metadata across the TXC files passed as paths.
 */
using Privora.IO.Contract.Model.TXC.Outputs;

namespace Privora.IO.Contract.Model.TXC.Interfaces
{
    public interface ITxcMetaDataReader
    {
        TxcMetaData GetAllMetaData(params string[] txcPaths);
    }
}
