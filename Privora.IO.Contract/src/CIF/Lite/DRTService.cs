/*
 * Service subtype adding usage restrictions and booking text to the shared service fields.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    [Serializable]
    public class DRTService : BaseService
    {
        public string RestrictionsOfUse { get; set; }
        public string BookingInformation { get; set; }
    }
}
