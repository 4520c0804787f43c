/*
 * Wraps a fixed-width 74-character header record and gives each field a property backed by a fixed
 * slice of Line. Getters read their slice with Substring. Setters cut or right-pad the value to
 * the field width and write it through ChangeLineByIndex. The production date is converted to and
 * from text through CIFLine.
 */
using System;

namespace Privora.IO.Contract
{
    [Serializable]
    public class ATCOLine : BaseLine
    {
        /// <summary>
        /// Length is checked first, so a short line returns false instead of throwing in the
        /// version getters.
        /// </summary>
        public override bool IsValid => this.Line.Length == ValidLength && VersionMajor == "05" && VersionMinor == "10";
        public override int ValidLength => 74;
        public string FileType
        {
            get => this.Line.Substring(0, 8);
            // For example, "AB" is written as "AB" plus six spaces, and a ten-character value
            // keeps only its first eight; a null value throws on Length.
            set => ChangeLineByIndex(0, $"{(value.Length>8 ? value.Substring(0,8) : value),-8}",8);
        }

        public string VersionMajor
        {
            get => this.Line.Substring(8, 2);
            set => ChangeLineByIndex(8, $"{(value.Length > 2 ? value.Substring(0, 2) : value),-2}", 2);
        }

        public string VersionMinor
        {
            get => this.Line.Substring(10, 2);
            set => ChangeLineByIndex(10, $"{(value.Length > 2 ? value.Substring(0, 2) : value),-2}", 2);
        }
        public string FileOriginator
        {
            get => this.Line.Substring(12, 32);
            set => ChangeLineByIndex(12, $"{(value.Length > 32 ? value.Substring(0, 32) : value),-32}", 32);
        }

        public string SourceProduct
        {
            get => this.Line.Substring(44, 16);
            set => ChangeLineByIndex(44, $"{(value.Length > 16 ? value.Substring(0, 16) : value),-16}", 16);
        }

        public DateTime ProductionDate
        {
            // Reads the eight characters at offset 60 as yyyyMMdd; text starting with 9999 gives
            // DateTime.MaxValue.
            get => CIFLine.StringToDateTime(this.Line.Substring(60, 8));
            set => ChangeLineByIndex(60, CIFLine.DateTimeToString(value), 8);
        }
        public string ProductionTime
        {
            get => this.Line.Substring(68, 6);
            set => ChangeLineByIndex(68, $"{(value.Length > 6 ? value.Substring(0, 6) : value),-6}", 6);
        }

        public ATCOLine()
        {
        }
        public ATCOLine(string line) : base(line)
        {
        }
        /// <summary>
        /// Assigns each field through its own setter, so every value is cut or padded to its width
        /// before it is written.
        /// </summary>
        public ATCOLine(string type, string versionMajor, string versionMinor, string originator, string sourceProduct, DateTime productionDate, string productionTime)
        {
            FileType = type;
            VersionMajor = versionMajor;
            VersionMinor = versionMinor;
            FileOriginator = originator;
            SourceProduct = sourceProduct;
            ProductionDate = productionDate;
            ProductionTime = productionTime;
        }
    }
}
