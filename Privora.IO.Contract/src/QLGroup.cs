/*
 * Holds one stop as a pair of CIF lines: a QL line carrying the stop's name and a QB line carrying
 * its coordinates and town. The lines come either from raw text passed one at a time to AddLine,
 * or from the field constructor, which composes a name from locality, common name and identifier,
 * shortens it toward 48 characters and builds both lines itself. ToStringList writes them back in
 * QL, QB order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Contract
{
    /// <summary>
    /// qlGroup represents stops. There are 2 lines in 1 stop. Bus and Locality lines.
    /// Bus line - CIFBusPointAndLocality[0]
    /// Locality line - CIFBusPointAndLocality[1]
    /// </summary>
    [System.Serializable]
    public class QLGroup : Group
    {
        #region Variable

        public QBLine BLine { get; set; }
        public QLLine LLine { get; set; }

        /// <summary>
        /// Lower-case identifiers that read as position words; when the whole identifier matches
        /// one, it is placed before the common name instead of after it.
        /// </summary>
        private readonly List<string> _prefix = new List<string>
        {
            "opposite",
            "opp",
            "outside",
            "o/s",
            "adjacent",
            "adj",
            "near",
            "nr",
            "behind",
            "inside",
            "by",
            "in",
            "at",
            "on",
            "before",
            "justbefore",
            "after",
            "justafter",
            "cornerof"
        };

        /// <summary>
        /// Long-to-short forms, used only when the composed name exceeds 48 characters and the
        /// whole identifier, lower-cased, is a key.
        /// </summary>
        private readonly Dictionary<string, string> _shorteningDic = new Dictionary<string, string>();

        #endregion

        #region Constructors

        /// <summary>
        /// Every instance fills its own table; the field constructor chains here so the table is
        /// ready before it is read.
        /// </summary>
        public QLGroup()
        {
            _shorteningDic.Add("opposite", "opp");
            _shorteningDic.Add("outside", "o/s");
            _shorteningDic.Add("adjacent", "adj");
            _shorteningDic.Add("near", "nr");

            _shorteningDic.Add("north east entrance", "NE entrance");
            _shorteningDic.Add("north west entrance", "NW entrance");
            _shorteningDic.Add("south east entrance", "SE entrance");
            _shorteningDic.Add("south west entrance", "SW entrance");

            _shorteningDic.Add("northbound", "N-bound");
            _shorteningDic.Add("southbound", "S-bound");
            _shorteningDic.Add("eastbound", "E-bound");
            _shorteningDic.Add("westbound", "W-bound");

            _shorteningDic.Add("n bound", "N-bound");
            _shorteningDic.Add("e bound", "E-bound");
            _shorteningDic.Add("s bound", "S-bound");
            _shorteningDic.Add("w bound", "W-bound");

            _shorteningDic.Add("ne bound", "NE-bound");
            _shorteningDic.Add("se bound", "SE-bound");
            _shorteningDic.Add("sw bound", "SW-bound");
            _shorteningDic.Add("nw bound", "NW-bound");
        }

        public QLGroup(string atcoCode, string parentLocality, string natGazLocality, string commonName,
            string identifier, double easting, double northing, string natGazID, string townName) : this()
        {
            // Each part becomes empty when null or empty; non-empty parts gain their separator ("
            // - " after the parent, " : " after the locality, ", " after the common name) so they
            // can be joined directly.
            atcoCode = string.IsNullOrEmpty(atcoCode) ? string.Empty : atcoCode;
            parentLocality = string.IsNullOrEmpty(parentLocality)
                ? string.Empty
                : RemoveBracket(parentLocality).Trim() + " - ";
            natGazLocality =
                string.IsNullOrEmpty(natGazLocality) ? string.Empty : RemoveBracket(natGazLocality).Trim() + " : ";
            commonName = string.IsNullOrEmpty(commonName) ? string.Empty : (commonName.Trim() + ", ");
            identifier = string.IsNullOrEmpty(identifier) ? string.Empty : identifier.Trim();
            natGazID = string.IsNullOrEmpty(natGazID) ? string.Empty : natGazID.Trim();
            townName = string.IsNullOrEmpty(townName) ? string.Empty : townName.Trim();

            // Example: locality "Town", common name "Church" and identifier "Opp" give "Town : Opp
            // Church " (all commas removed); identifier "Stand A" gives "Town : Church, Stand A".
            string commonNameWithIden = _prefix.Contains(identifier.ToLower())
                ? $"{parentLocality}{natGazLocality}{identifier} {commonName.Replace(",", "")}"
                : $"{parentLocality}{natGazLocality}{commonName}{identifier}";
            // Over 48 characters, a name whose identifier is not a key is cut to 48; otherwise it
            // is rebuilt with the short form (e.g. "northbound" to "N-bound"), and that rebuilt
            // name is not cut again.
            commonNameWithIden = commonNameWithIden.Length <= 48
                ? commonNameWithIden
                : !_shorteningDic.Keys.Contains(identifier.ToLower())
                    ? commonNameWithIden.Substring(0, 48)
                    : _prefix.Contains(identifier.ToLower())
                        ? $"{parentLocality}{natGazLocality}{_shorteningDic[identifier.ToLower()]} {commonName.Replace(",", "")}"
                        : $"{parentLocality}{natGazLocality}{commonName}{_shorteningDic[identifier.ToLower()]}";
            LLine = new QLLine("N", atcoCode, commonNameWithIden, "B", natGazID);
            BLine = new QBLine("N", atcoCode, easting, northing, string.Empty, townName);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Raw text is parsed without checks and kept by type; a later line of the same type
        /// replaces the earlier one, and other types are ignored.
        /// </summary>
        public override void AddLine(string line)
        {
            BaseLine tline = PTNetwork.CreateLineWithNoCheck(line);
            switch (tline.Type)
            {
                case CIFLineType.QL:
                    LLine = tline as QLLine;
                    break;
                case CIFLineType.QB:
                    BLine = tline as QBLine;
                    break;
            }
        }

        /// <summary>
        /// Both lines must be set first, since each one's Line is read.
        /// </summary>
        public IEnumerable<string> ToStringList()
        {
            return new List<string>
            {
                LLine.Line,
                BLine.Line
            };
        }

        /// <summary>
        /// Removes the text from the first '(' to the first ')' and every other occurrence of that
        /// text, e.g. "Bristol (City)" becomes "Bristol ", which callers trim; nothing changes when
        /// '(' is at index 0 or either bracket is absent.
        /// </summary>
        private static string RemoveBracket(string str)
        {
            int it = str.IndexOf('(');
            int ti = str.IndexOf(')');
            if (it <= 0 || ti <= 0)
            {
                return str;
            }

            return str.Replace(str.Substring(it, ti - it + 1), string.Empty);
        }

        #endregion
    }
}
