using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using Privora.IO.Contract.Extensions;
using System.Runtime.Serialization;

namespace Privora.IO.Contract
{
    [Serializable]
    [System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThrough]
    [System.ComponentModel.DesignerCategory("code")]
    [XmlType(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class VehicleJourney
    {
        [NonSerialized]
        [XmlIgnore]
        private string _destinationDisplay;

        
        public string PrivateCode { get; set; }

        public string OperatorRef { get; set; }

        public string Direction { get; set; }

        [XmlElement("Operational")]
        public List<Operational> Operationals { get; set; }


        [XmlElement("OperatingProfile")]
        public List<OperatingProfile> OperatingProfiles { get; set; }

        public string VehicleJourneyCode { get; set; }

        public string ServiceRef { get; set; }

        public string LineRef { get; set; }

        public string JourneyPatternRef { get; set; }


        public string VehicleJourneyRef { get; set; }



        [XmlArrayItem("ShortWorking", typeof(ShortWorking), IsNullable = false)]
        public List<ShortWorking> StartDeadRun { get; set; }


        [XmlArrayItem("ShortWorking", typeof(ShortWorking), IsNullable = false)]
        public List<ShortWorking> EndDeadRun { get; set; }


        [XmlElement("Note")]
        public List<Note> Notes { get; set; }

        [XmlAttribute("SequenceNumber")]
        public string Id { get; set; }

        public string DepartureTime { get; set; }

        public string DepartureDayShift { get; set; }

        [XmlElement("VehicleJourneyTimingLink")]
        public List<VehicleJourneyTimingLink> VehicleJourneyTimingLinks { get; set; }

        public string DestinationDisplay
        {
            get { return _destinationDisplay; }
            set { _destinationDisplay = value; }
        }

        public VehicleJourney()
        {
            OperatingProfiles = new List<OperatingProfile>();
        }

        public void CleanUp()
        {
            foreach (var operatingProfile in OperatingProfiles)
            {
                try
                {
                    operatingProfile.CleanUp();
                }
                catch(Exception)
                {
                    //ignored
                }
            }
        }

        [OnSerializing]
        void OnSerializing(StreamingContext sc)
        {
            if (OperatingProfiles != null && OperatingProfiles.Any())
            {
                CleanUp();
                OperatingProfiles = OperatingProfiles;
            }
            else OperatingProfiles = null;

            Operationals = Operationals != null && Operationals.Any(o => o.VehicleTypes.IsNotNullOrEmpty()) ? Operationals : null;
            Notes = Notes != null && Notes.Any() ? Notes : null;
            EndDeadRun = EndDeadRun != null && EndDeadRun.Any() ? EndDeadRun : null;
            StartDeadRun = StartDeadRun != null && StartDeadRun.Any() ? StartDeadRun : null;
            _destinationDisplay = null;
        }


    }
}
