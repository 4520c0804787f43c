/*
 * A delivery point that adds parcel size, weight and recipient address fields to a PrivoraPoint
 * location. Parameters looks drop-offs up by original node id, and the solver reads only Weight
 * from them.
 */
using PointMap.Geometry;
using System;

namespace Spitfire.Contract.Model.MTSP
{
    [System.Serializable]
    [Obsolete("Multiple Traveling Salesman Problem is not supported in Spitfire anymore")]
    public class DropOff : PrivoraPoint
    {
        public double Depth { get; set; }
        public double Height { get; set; }
        public string HouseNumber { get; set; }
        public string StreetName { get; set; }
        public string Name { get; set; }
        public string LastName { get; set; }
        public string PostCode { get; set; }
        public string City { get; set; }
        public int RouteHeaderId { get; set; }
        public double Weight { get; set; }
        public double Width { get; set; }

        /// <summary>
        /// Both constructors set only Id, position and Weight. The dimension and address fields
        /// keep their defaults until they are assigned.
        /// </summary>
        public DropOff(int id, double xCoord, double yCoord, double weight) : base(xCoord, yCoord)
        {
            Id = id;
            Weight = weight;
        }

        public DropOff(int id, PrivoraPoint address, double weight) : base(address)
        {
            Id = id;
            Weight = weight;
        }
    }
}
