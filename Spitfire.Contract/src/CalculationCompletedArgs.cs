/*
 * Event arguments handed out when a calculation finishes: the results, a usage count per integer
 * service key and a cancellation token. Only the results come through the constructor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Privora.IO.Contract;
using Privora.IO.Contract.CIF.Lite;
using Spitfire.Contract;
using PointMap.Geometry;
using Spitfire.Contract.Model.Raptor;
using PointMap;

namespace Spitfire.Contract
{
    public class CalculationCompletedArgs: EventArgs
    {
        public IEnumerable<Result> Results { get; set; }
        public Dictionary<int, int> NumberOfUsagesOfServices { get; set; }
        public CancellationToken CancellationToken { get; set; }

        public CalculationCompletedArgs(IEnumerable<Result> results)
        {
            Results = results;
        }
    }
}
