// Stand-in for the GTFS library (a fork of itinero/GTFS, not served here): the fares v2 entities
// the converters read and write (fare_leg_rules.txt, fare_products.txt, areas.txt,
// rider_categories.txt, fare_containers.txt).
using GTFS.Entities.Enumerations;

namespace GTFS.Entities.FareV2
{
    public class FareLegRules : GTFSEntity
    {
        public string FareLegName { get; set; }
        public string NetworkId { get; set; }
        public string FromAreaId { get; set; }
        public string ToAreaId { get; set; }
        public string ContainsAreaId { get; set; }
        public bool IsSymmetrical { get; set; }
        public float? MinDistance { get; set; }
        public float? MaxDistance { get; set; }
        public DistanceTypeEnum? DistanceType { get; set; }
        public float? Amount { get; set; }
        public string Currency { get; set; }
        public string FareProductId { get; set; }
        public string FareContainerId { get; set; }
        public string RiderCategoryId { get; set; }
    }

    public class FareProducts : GTFSEntity
    {
        public string FareProductId { get; set; }
        public string FareProductName { get; set; }
        public float? Amount { get; set; }
        public string Currency { get; set; }
    }

    public class Areas : GTFSEntity
    {
        public string AreaId { get; set; }
        public string AreaName { get; set; }
    }

    public class RiderCategories : GTFSEntity
    {
        public string RiderCategoryId { get; set; }
        public string RiderCategoryName { get; set; }
    }

    public class FareContainers : GTFSEntity
    {
        public string FareContainerId { get; set; }
        public string FareContainerName { get; set; }
    }
}
