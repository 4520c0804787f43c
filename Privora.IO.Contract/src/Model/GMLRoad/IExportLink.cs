/*
 * Contract for writing a read-only list of road links to an export.
 */
using System.Collections.Generic;
using Privora.IO.Contract.GMLRoad;

namespace Privora.IO.Contract.Model.GMLRoad
{
    public interface IExportLink
    {
        void Write(IReadOnlyList<Link> links);
    }
}
