/*
 * Plain property bag for a stop: identifiers, name, operator, line and direction, with distance
 * and timing-point values stored as strings.
 */
namespace Privora.IO.Contract
{
    public class StopsInCluster
    {
        public int Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string ATCOCode { get; set; }
        public string PhysicalID { get; set; }
        public string Operator { get; set; }
        public string Dist_From_CEP { get; set; }
        public string Timing_Point { get; set; }
        public string LineName { get; set; }
        public string Direction { get; set; }
    }
}
