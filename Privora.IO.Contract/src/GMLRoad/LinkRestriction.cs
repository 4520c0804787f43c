/*
 * Describes one routing instruction on a link: the link end it affects, an optional second link
 * with its end, and the vehicle types it applies to.
 */
using System;
using System.Collections.Generic;

namespace Privora.IO.Contract.GMLRoad
{
    [Serializable]
    public class LinkRestriction
    {
        public Instruction Instruction { get; set; }
        public List<VehicleQualifierTypes> VehicleQualifierTypes { set; get; }
        public Orientation EffectedHead { get; set; }
        public string SecondLinkId { get; set; }
        public Orientation SecondLinkEffectedHead { get; set; }

        public LinkRestriction()
        {
            // Starts empty so vehicle types can be added straight away, as RoadReader does.
            VehicleQualifierTypes = new List<VehicleQualifierTypes>();
        }
    }
}
