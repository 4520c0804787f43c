/*
 * Gives a read-only view of a ZS line with a service reference, a service number and a description
 * of up to 50 characters.
 */
using System;
using System.Linq;

namespace Privora.IO.Contract
{
    [Serializable]
    public class ZSLine : BaseLine
    {
        public override int ValidLength { get { return 65; } }        
        public override CIFLineTypeFamily TypeFamily { get { return CIFLineTypeFamily.ZS; } }
        public string ServiceRefrence { get { return Line.Substring(2, 8).Trim(); } }
        public string ServiceNumber { get { return Line.Substring(10, 4).Trim(); } }
        /// <summary>
        /// Math.Min lets a line shorter than 64 characters give a shorter description instead of
        /// throwing, as long as it reaches offset 14.
        /// </summary>
        public string Description { get { return Line.Substring(14, Math.Min(50, Line.Length - 14)).Trim(); } }

        public ZSLine() : base() { }

        public ZSLine(String line) : base(line) { }
    }
}
