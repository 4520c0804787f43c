using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Privora.IO.Contract
{
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThrough]
    [DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    [XmlRoot(Namespace = "http://www.transxchange.org.uk/", IsNullable = false)]
    public class To
    {
        [XmlAttribute]
        public string SequenceNumber { get; set; }

        [XmlArrayItem("Via", typeof(string), IsNullable = true)]
        public string[] Vias { get; set; }

        public string StopOnlyOnRequest { get; set; }

        public string WaitTime { get; set; }

        public string Note { get; set; }

        public string Activity { get; set; }

        public string DynamicDestinationDisplay { get; set; }

        public StopAccessibility StopAccessibility { get; set; }

        public string StopPointRef { get; set; }

        public string TimingStatus { get; set; }


        public bool IsEqual(To second)
        {
            return WaitTime == second.WaitTime &&
                   Activity == second.Activity &&
                   StopPointRef == second.StopPointRef &&
                   TimingStatus == second.TimingStatus &&
                   SequenceNumber == second.SequenceNumber;
        }
    }
}
