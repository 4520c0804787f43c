/*
 * Contract for reading typed records from, and writing them to, CSV streams.
 */
using System.Collections.Generic;
using System.IO;

namespace Privora.IO.Contract.Interfaces
{
    public interface ICsvHelper
    {
        IEnumerable<T> GetRecords<T>(StreamReader streamReader);
        void WriteRecords<T>(StreamWriter streamWriter, IEnumerable<T> records);
    }
}
