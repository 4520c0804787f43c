/*
 * Contract for writing a TransXChange object to a file after pruning its empty lists.
 */
using Privora.IO.Contract;

namespace Privora.IO.Core.Exporters
{
    public interface ITransXChangeExporter
    {
        void Export(TransXChange txc, string filename);
        void SetNullIfEmptyRecursively(object obj);
    }
}
