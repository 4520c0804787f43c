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
    public class RegularDayType
    {

        public string HolidaysOnly
        {
            get;
            set;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DaysOfWeek")]
        public System.Collections.Generic.List<Privora.IO.Contract.WeekDays> DaysOfWeek
        {
            get;
            set;
        }
        
        public RegularDayType()
        {
            DaysOfWeek = new List<WeekDays>();
        }

        [OnSerializing]
        private void OnSerializing(StreamingContext sc)
        {
            DaysOfWeek = DaysOfWeek != null && DaysOfWeek.Any() ? DaysOfWeek : (List<WeekDays>)null;
        }
    }
}
