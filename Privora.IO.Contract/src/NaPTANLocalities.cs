namespace Privora.IO.Contract
{
    public class NaPTANLocalities
    {
        /// <summary>
        /// Locality ID as published in the National Gazetteer (12 chracters)
        /// </summary>
        public int NationalGazetteerId { get; set; }

        /// <summary>
        /// Name of locality as published in the National Gazetteer  (maximum 25 characters)
        /// </summary>
        public string LocalityName { get; set; }

        /// <summary>
        /// District ID of the point locator instruction  (12 characters)
        /// </summary>
        public int DistrictId { get; set; }

        /// <summary>
        /// Admin area ID of the point locator instruction  (12 characters)
        /// </summary>
        public int AdminAreaId { get; set; }

        /// <summary>
        /// The type of locality based on the instruction set  
        /// http://www.w3.org/TR/REC-xml#NT-PrefixedName
        /// </summary>
        public string LocalityType { get; set; }

        /// <summary>
        /// National Grid easting of the locality
        /// </summary>
        public string Easting { get; set; }

        /// <summary>
        /// National Grid Northing of the locality
        /// </summary>
        public string Northing { get; set; }

        /// <summary>
        /// The date and time the information was last changed
        /// </summary>
        public string DateOfLastChange { get; set; }

        /// <summary>
        /// The date of the last national gazetteer issue containing this locality record
        /// </summary>
        public string DateOfIssue { get; set; }

        /// <summary>
        ///  The issue number of the last national gazetteer issue containing this locality record
        /// </summary>
        public string IssueVersion { get; set; }

        /// <summary>
        /// The language of the locality name, based on the W3 XML representation of languages and the ISO639 codes
        /// </summary>
        public string Language { get; set; }
    }
}
