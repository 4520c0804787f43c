/*
 * Flat record of a stop group: its identity and type, integer grid coordinates, double longitude
 * and latitude, and ParentId naming an enclosing group.
 */
namespace Privora.IO.Contract
{
    /// <summary>
    /// represents a NaPTANGroup in NaPTAN database
    /// </summary>
    public class NaPTANGroup
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string GridType { get; set; }

        public int Easting { get; set; }

        public int Northing { get; set; }

        public double Lon { get; set; }

        public double Lat { get; set; }

        public string ParentId { get; set; }
    }
}
