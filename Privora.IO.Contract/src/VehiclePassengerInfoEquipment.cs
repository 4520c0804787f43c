using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Privora.IO.Contract
{
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace = "http://www.transxchange.org.uk/")]
    public class VehiclePassengerInfoEquipment
    {
        public string PassengerInfo { get; set; }

        public string AccessibilityInfo { get; set; }

        public string Name { get; set; }

        public DayType Availability { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }
    }
}
