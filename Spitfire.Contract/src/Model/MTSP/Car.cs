/*
 * Vehicle record whose LoadCapacity and ListedRange bound a single-car route's total drop-off
 * weight and round-trip cost.
 */
namespace Spitfire.Contract.Model.MTSP
{
    [System.Serializable]
    [System.Obsolete("Multiple Traveling Salesman Problem is not supported in Spitfire anymore")]
    public class Car
    {
        public int Id { get; set; }
        public int LoadCapacity { get; set; }
        public long StorageCapacity { get; set; }
        public int ListedRange { get; set; }
    }
}
