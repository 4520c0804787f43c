/*
 * Adds a CIFLineType and a line string to CifImportException. Both are set through properties
 * after construction.
 */
using System;

namespace Privora.IO.Contract.Exceptions
{
    public class QsIncompleteProblem : CifImportException
    {
        public CIFLineType Type { get; set; }
        public string Line { get; set; }
    }
}
