/*
 * Carries a single settable Name string in a class marked serializable, with no logic or
 * validation.
 */
using System.CodeDom.Compiler;
using System.Xml.Serialization;
using System;
using Privora.IO.Contract.Extensions;

namespace Privora.IO.Contract
{
    /// <remarks/>
    [System.SerializableAttribute()]
    public class Organisation {
        
        /// <remarks/>
        public string Name {
            // Name starts as null, since nothing here supplies a default.
            get;
            set;
        }
    }
}
