/*
 * Holds one stop's lookup fields and writes them as a quoted CSV row whose three columns line up
 * with the header returned by GetHeaderString.
 */
namespace Privora.IO.Contract
{
    public class ExtendedNaPTANLookup
    {
        public string ATCOCode { get; set; }

        public string ParentLocality { get; set; }

        public string NatGazLocality { get; set; }

        public string CommonName { get; set; }

        public string Identifier { get; set; }

        public string PhysicalId { get; set; }

        /// <summary>
        /// get header for csv file
        /// </summary>
        /// <returns></returns>
        public string GetHeaderString()
        {
            // The second header column is named ATCOName, but ToString fills it with the joined
            // locality, common name and identifier.
            return $"{'\"'}ATCOCode{'\"'},{'\"'}ATCOName{'\"'},{'\"'}PhysicalID{'\"'}";
        }

        public override string ToString()
        {
            // An empty or null ParentLocality is dropped with its separator, so the middle field
            // reads "Town: High St: A" rather than "City: Town: High St: A".
            return string.IsNullOrEmpty(ParentLocality)
                ? $"{'\"'}{ATCOCode}{'\"'},{'\"'}{NatGazLocality}: {CommonName}: {Identifier}{'\"'},{'\"'}{PhysicalId}{'\"'}"
                : $"{'\"'}{ATCOCode}{'\"'},{'\"'}{ParentLocality}: {NatGazLocality}: {CommonName}: {Identifier}{'\"'},{'\"'}{PhysicalId}{'\"'}";
        }
    }
}
