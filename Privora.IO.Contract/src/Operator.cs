using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System;
using Privora.IO.Contract.Extensions;
using System.Linq;

namespace Privora.IO.Contract
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.transxchange.org.uk/")]
    public class Operator {

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("LicensedOperator")]
        public System.Collections.Generic.List<OperatorLicensedOperator> LicensedOperators {
            get;
            set;
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Operator")]
        public System.Collections.Generic.List<OperatorOperator> Operators {
            get;
            set;
        }

        private Dictionary<string, OperatorOperator> _allOperators;

        [XmlIgnore]
        public Dictionary<string, OperatorOperator> AllOperators
        {
            get
            {
                return _allOperators ?? (_allOperators = Operators.OrEmptyIfNull().Union(LicensedOperators.OrEmptyIfNull()).ToDictionary(o => o.Id));
            }
        }
    }
}
