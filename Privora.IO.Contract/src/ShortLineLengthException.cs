/*
 * CIF import problem that records the expected and actual length, the line's type and its text.
 */
using System;

namespace Privora.IO.Contract
{
    public class ShortLineLengthException : CifImportException
    {
        public int ValidLength { get; set; }
        public int CurrentLength { get; set; }
        public CIFLineType Type { get; set; }
        public string Line { get; set; }

        public ShortLineLengthException()
        {
        }
    }
}
