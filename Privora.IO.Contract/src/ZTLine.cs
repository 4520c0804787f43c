/*
 * Wraps a ZT term line with a term code, start and end dates and a description. It also defines
 * MasterRoute, a plain holder that pairs an id with a list of stop strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Contract
{
    [Serializable]
    public class ZTLine : BaseLine
    {
        public override int ValidLength { get { return 75; } }
        public override CIFLineTypeFamily TypeFamily { get { return CIFLineTypeFamily.ZT; } }
        public string TermCode { get { return Line.Substring(2, 6).Trim(); } }
        public DateTime StartDate { get { return CIFLine.StringToDateTime(Line.Substring(8, 8)); } set { ChangeLineByIndex(8, CIFLine.DateTimeToString(value, false), 8); } }
        public DateTime EndDate { get { return CIFLine.StringToDateTime(Line.Substring(16, 8)); } set { ChangeLineByIndex(16, CIFLine.DateTimeToString(value, false), 8); } }
        /// <summary>
        /// A short line gives a shorter description, as in ZS lines.
        /// </summary>
        public string Description { get { return Line.Substring(24, Math.Min(50, Line.Length - 24)).Trim(); } }

        public ZTLine() : base() { }

        public ZTLine(String line) : base(line) { }
    }

    public class MasterRoute
    {
        public int Id{ get; set; }
        /// <summary>
        /// Stays null until a list is assigned, so callers must set it before adding stops.
        /// </summary>
        public List<string> Stops { get; set; }

        public MasterRoute() : base()
        {
        }

    }

}
