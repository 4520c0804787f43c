using System.Threading;
using Spitfire.Contract.Road;

namespace Privora.IO.Core.Importers
{
    public abstract partial class GmlRoaduilder
    {
        /// <summary>Reads the whole network; Build runs it on the calling thread or on the worker.</summary>
        protected abstract RoadImporterCompletedArgs ReadNetwork(CancellationToken cancellationToken = default);
    }
}
