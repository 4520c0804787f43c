namespace Privora.IO.Contract.Model.TXC
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopClassification
    {

        /// <remarks/>
        public string StopType { get; set; }

        /// <remarks/>
        public StopClassificationOnStreet OnStreet { get; set; }

        /// <remarks/>
        public StopClassificationOffStreet OffStreet { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopClassificationOnStreet
    {

        /// <remarks/>
        public OnStreetBus Bus { get; set; }

        /// <remarks/>
        public OnStreetTaxi Taxi { get; set; }

        /// <remarks/>
        public OnStreetCar Car { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class StopClassificationOffStreet
    {

        /// <remarks/>
        public OffStreetAir Air { get; set; }

        /// <remarks/>
        public OffStreetFerry Ferry { get; set; }

        /// <remarks/>
        public OffStreetRail Rail { get; set; }

        /// <remarks/>
        public OffStreetMetro Metro { get; set; }

        /// <remarks/>
        public OffStreetBusAndCoach BusAndCoach { get; set; }

        /// <remarks/>
        public OffStreetTelecabine Telecabine { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OffStreetBusAndCoach
    {
        public string Entrance { get; set; }

        public string AccessArea { get; set; }

        /// <remarks/>
        public OffStreetBay Bay { get; set; }

        /// <remarks/>
        public OffStreetVariableBay VariableBay { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AnnotatedCoachRef")]
        public System.Collections.Generic.List<AnnotatedCoachRef> AnnotatedCoachRef { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OffStreetAir
    {

        /// <remarks/>
        public string Entrance { get; set; }

        /// <remarks/>
        public string AccessArea { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AnnotatedAirRef")]
        public OffStreetAirAnnotatedAirRef AnnotatedAirRef { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OffStreetAirAnnotatedAirRef
    {

        /// <remarks/>
        public string IataRef { get; set; }

        /// <remarks/>
        public string Name { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OffStreetFerry
    {
        public string Entrance { get; set; }

        public string AccessArea { get; set; }

        public string Berth { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AnnotatedFerryRef")]
        public OffStreetFerryAnnotatedFerryRef AnnotatedFerryRef { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OffStreetFerryAnnotatedFerryRef
    {

        /// <remarks/>
        public string FerryRef { get; set; }

        /// <remarks/>
        public string Name { get; set; }

        /// <remarks/>
        public StopPointsStopPointPlaceLocation Location { get; set; }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.transxchange.org.uk/")]
    public class OffStreetRail
    {
        public string Entrance { get; set; }

        /// <remarks/>
        public string AccessArea { get; set; }

        /// <remarks/>
        public string Platform { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("AnnotatedRailRef")]
        public System.Collections.Generic.List<OffStreetRailAnnotatedRailRef> AnnotatedRailRef { get; set; }
    }
}
