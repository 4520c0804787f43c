/*
 * Plain record of one operator: code, short and legal names, two phone numbers and a licence.
 */
namespace Privora.IO.Contract
{
    public class OperatorLookup
    {
        public string Code { get; set; }

        public string ShortName { get; set; }

        public string LegalName { get; set; }

        public string EnquiryPhone { get; set; }

        public string ContactPhone { get; set; }

        public string Licence { get; set; }
    }
}
