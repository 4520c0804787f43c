using Privora.IO.Contract.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Privora.IO.Contract
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class Operational : Privora.IO.Contract.IMergeable<Privora.IO.Contract.Operational>
    {

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("VehicleType")]
        public System.Collections.Generic.List<Privora.IO.Contract.VehicleType> VehicleTypes
        {
            get;
            set;
        }

        /// <remarks/>
        public Privora.IO.Contract.AssistanceService AssistanceService
        {
            get;
            set;
        }

        /// <remarks/>
        public Privora.IO.Contract.ServiceFacilitySet ServiceFacilitySet
        {
            get;
            set;
        }

        public Operational()
        {
            VehicleTypes = new List<VehicleType>();
        }

        public void Merge(Operational second)
        {
            if (second.VehicleTypes != null && !VehicleTypes.Any())
                VehicleTypes.AddRange(second.VehicleTypes);
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext sc)
        {
            VehicleTypes = VehicleTypes != null && VehicleTypes.Any(v => !string.IsNullOrEmpty(v.VehicleTypeCode)) ? VehicleTypes : (List<VehicleType>)null;
        }
    }
}
