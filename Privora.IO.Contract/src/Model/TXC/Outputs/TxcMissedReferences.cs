using System.Collections.Generic;

namespace Privora.IO.Contract.Model.TXC.Outputs
{
    /// <summary>
    /// References a TXC file makes to elements it lacks, and how many dependants were removed.
    /// </summary>
    public class TxcMissedReferences
    {
        /// <summary>
        /// Lists start empty rather than null. If any of them is later set to null, Clone throws
        /// ArgumentNullException.
        /// </summary>
        public List<string> Services { get; set; } = new List<string>();
        public List<string> Lines { get; set; } = new List<string>();
        public List<string> JourneyPatterns { get; set; } = new List<string>();
        public List<string> JourneyPatternSection { get; set; } = new List<string>();
        public List<string> Routes { get; set; } = new List<string>();
        public List<string> RouteSection { get; set; } = new List<string>();
        public int NumberOfRemovedRoutes { get; set; }
        public int NumberOfRemovedJourneyPatterns { get; set; }
        public int NumberOfRemovedVehicleJourneys { get; set; }

        /// <summary>
        /// Copies each list, so changing the clone's lists leaves this object's lists as they were;
        /// the strings themselves are shared.
        /// </summary>
        public TxcMissedReferences Clone()
        {
            return new TxcMissedReferences
            {
                Services = new List<string>(Services),
                Lines = new List<string>(Lines),
                JourneyPatterns = new List<string>(JourneyPatterns),
                JourneyPatternSection = new List<string>(JourneyPatternSection),
                Routes = new List<string>(Routes),
                RouteSection = new List<string>(RouteSection),
                NumberOfRemovedRoutes = NumberOfRemovedRoutes,
                NumberOfRemovedJourneyPatterns = NumberOfRemovedJourneyPatterns,
                NumberOfRemovedVehicleJourneys = NumberOfRemovedVehicleJourneys
            };
        }
    }
}
