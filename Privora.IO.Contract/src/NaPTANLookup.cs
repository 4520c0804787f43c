/*
 * Plain record mapping an ATCO code to physical and logical ids and a name.
 */
namespace Privora.IO.Contract
{
    /// <summary>
    /// represents a NaPTAN lookup
    /// </summary>
    public class NaPTANLookup
    {
        public string ATCOCode { get; set; }

        public string PhysicalId { get; set; }

        public string LogicalId { get; set; }

        public string ATCOName { get; set; }
    }
}
