using System;


namespace Privora.IO.Contract
{
    [Serializable]
    public class NaPTANStop
    {
        /// <summary>
        /// Stop record written as one CSV row. The field order must match GetHeaderString.
        /// </summary>
        public string ATCOCode { get; set; }

        public string GridType { get; set; }

        public double Easting { get; set; }

        public double Northing { get; set; }

        public double Lon { get; set; }

        public double Lat { get; set; }

        /// <summary>
        /// Common names referring to the common names stored on CIF Files are likely to be too long,
        /// Indeed the field widths in the UK version of the NaPTAN are increased
        /// In order to accommodate longer names NaPTAN Common Name are longer than the ATCO_CIF CK lines for the same StopPoints
        /// Privora, Emis and TXC Use NaPTAN CommonName
        /// </summary>
        public string CommonName { get; set; }

        public string Identifier { get; set; }

        public string Direction { get; set; }

        public string Street { get; set; }

        public string Landmark { get; set; }

        public string NatGazId { get; set; }

        public string NatGazLocality { get; set; }

        public string ParentLocality { get; set; }

        public string GrandParentLocality { get; set; }

        public string Town { get; set; }
        public string Suburb { get; set; }

        public string StopType { get; set; }

        public string BusStopType { get; set; }

        public string BusRegistrationStatus { get; set; }

        public string RecordStatus { get; set; }

        public string Notes { get; set; }

        public string LocalityCentre { get; set; }

        public string SMSNumber { get; set; }

        public string LastChanged { get; set; }

		public string GroupId { get; set; }

		/// <summary>
		/// get header for csv file
		/// </summary>
		/// <returns></returns>
		public string GetHeaderString()
        {
			return $"{'\"'}ATCOCode{'\"'},{'\"'}GridType{'\"'},{'\"'}Easting{'\"'},{'\"'}Northing{'\"'},{'\"'}Lon{'\"'},{'\"'}Lat{'\"'},{'\"'}CommonName{'\"'},{'\"'}Identifier{'\"'}," +
                $"{'\"'}Direction{'\"'},{'\"'}Street{'\"'},{'\"'}Landmark{'\"'},{'\"'}NatGazId{'\"'},{'\"'}NatGazLocality{'\"'},{'\"'}ParentLocality{'\"'},{'\"'}GrandParentLocality{'\"'},{'\"'}Town{'\"'},{'\"'}Suburb{'\"'},{'\"'}StopType{'\"'},{'\"'}BusStopType{'\"'},{'\"'}BusRegistrationStatus{'\"'}," +
                $"{'\"'}RecordStatus{'\"'},{'\"'}Notes{'\"'},{'\"'}LocalityCentre{'\"'},{'\"'}SMSNumber{'\"'},{'\"'}LastChanged{'\"'}";
        }

        /// <summary>
        /// get a string value of instance
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The numeric fields and LastChanged are unquoted, and doubles are formatted with the
            // current culture. Values are not escaped.
            return $"{'\"'}{ATCOCode}{'\"'},{'\"'}{GridType}{'\"'},{Easting},{Northing},{Lon},{Lat},{'\"'}{CommonName}{'\"'},{'\"'}{Identifier}{'\"'}" +
                   $",{'\"'}{Direction}{'\"'},{'\"'}{Street}{'\"'},{'\"'}{Landmark}{'\"'},{'\"'}{NatGazId}{'\"'},{'\"'}{NatGazLocality}{'\"'},{'\"'}{ParentLocality}{'\"'},{'\"'}{GrandParentLocality}{'\"'},{'\"'}{Town}{'\"'},{'\"'}{Suburb}{'\"'},{'\"'}{StopType}{'\"'},{'\"'}{BusStopType}{'\"'},{'\"'}{BusRegistrationStatus}{'\"'}" +
                   $",{'\"'}{RecordStatus}{'\"'},{'\"'}{Notes}{'\"'},{'\"'}{LocalityCentre}{'\"'},{'\"'}{SMSNumber}{'\"'},{LastChanged}";
        }
    }
}
