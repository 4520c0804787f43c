using System;
using System.Xml.Serialization;

namespace Privora.IO.Contract
{
    /// <summary>A stop of an Area in the old NaPTAN v2 area file; the code reads none of its fields.</summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public class AreaNaPTANStop
    {
    }
}
