namespace Privora.IO.Contract.ITN
{
    using Privora.IO.Contract.GMLRoad;
    using System.Collections.Generic;

    /// <summary>
    /// Class for Road Route Information
    /// </summary>
    public class RoadRouteInformation
    {
        /// <summary>
        /// Road Route ID
        /// </summary>
        public string FId { get; set; }
        /// <summary>
        /// classification
        /// </summary>
        public Classification Classification { get; set; }
        /// <summary>
        /// Environment Qualifiers
        /// </summary>
        public List<Instruction> EnvironmentQualifiers { get; set; }
        /// <summary>
        /// Vehicle Qualifiers
        /// </summary>
        public List<VehicleQualifier> VehicleQualifiers { get; set; }
        /// <summary>
        /// Directed Links
        /// </summary>
        public List<DirectedLink> DirectedLinks { get; set; }
    }
}
