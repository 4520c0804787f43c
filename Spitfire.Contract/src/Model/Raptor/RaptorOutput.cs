/*
 * Read-only pair of path results keyed by origin and destination, plus service usage counts. The
 * parameterless constructor creates empty collections, but default(RaptorOutput) skips it and
 * leaves both properties null. The other constructor keeps the given references.
 */
using System.Collections.Generic;

namespace Spitfire.Contract.Model.Raptor
{
    public readonly struct RaptorOutput
    {
        public RaptorOutput()
        {
            Results = new Dictionary<(int Origin, int Destination), ExtendedODPathItem>();
            NumberOfServiceUsages = new NumberOfUsagesOfServices();
        }
        public RaptorOutput(Dictionary<(int Origin, int Destination), ExtendedODPathItem> results,
            NumberOfUsagesOfServices numberOfServiceUsages)
        {
            Results = results;
            NumberOfServiceUsages = numberOfServiceUsages;
        }
        public Dictionary<(int Origin, int Destination), ExtendedODPathItem> Results { get; }
        public NumberOfUsagesOfServices NumberOfServiceUsages { get; }
    }
}
