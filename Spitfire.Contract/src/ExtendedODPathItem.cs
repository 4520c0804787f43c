/*
 * Holds the full result for one origin-destination pair: ids, accessibility breakdown, timing
 * figures, interchanges, time per mode and route items. The parameterless constructor marks the
 * pair NotAccessible and creates empty collections. The other constructor chains to it and then
 * writes one placeholder into the journey time, the interchange count and the wait time.
 */
using System.Collections.Generic;
using Spitfire.Contract.Model.Raptor;
using Spitfire.Contract;

namespace Spitfire.Contract
{
    public class ExtendedODPathItem
    {
        public ExtendedODPathItem(int ignoreValue) : this()
        {
            TotalJourneyTime = ignoreValue;
            NumberOfInterchanges = ignoreValue;
            TotalWaitTime = ignoreValue;
        }

        public ExtendedODPathItem()
        {
            BreakDown = JourneyBreakDown.NotAccessible;
            TimeOnEachMode = new Dictionary<JourneyType, float>();
            PtRoute = new List<PTRouteItem>();
        }

        public int OriginId { get; set; }

        public int DestinationId { get; set; }

        public JourneyBreakDown BreakDown { get; set; }

        public float TotalJourneyTime { get; set; }
        public short BestArrivalTime { get; set; }
        public short BestDepartureTime { get; set; }

        public int NumberOfInterchanges { get; set; }

        public Dictionary<JourneyType, float> TimeOnEachMode { get; set; }

        public double TotalWaitTime { get; set; }

        public List<PTRouteItem> PtRoute { get; set; }
        internal List<JourneyLeg> JourneyLegs { get; set; }
    }
}
