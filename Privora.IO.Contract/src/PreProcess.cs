using System.Collections.Generic;

namespace Privora.IO.Contract
{
    /// <summary>
    /// Root of a pre-process XML file: &lt;PreProcess&gt;&lt;Steps&gt;&lt;Step&gt;&lt;Type&gt;DropRoutes&lt;/Type&gt;
    /// &lt;Value&gt;X1,X2&lt;/Value&gt;&lt;/Step&gt;&lt;/Steps&gt;&lt;/PreProcess&gt;, read by PreProcessImporter.
    /// </summary>
    public class PreProcess
    {
        public List<Step> Steps { get; set; } = new List<Step>();
    }

    public class Step
    {
        public PreProcessCommadType Type { get; set; }

        /// <summary>
        /// Comma-separated fields, picked by position for each step type.
        /// </summary>
        public string Value { get; set; }
    }
}
