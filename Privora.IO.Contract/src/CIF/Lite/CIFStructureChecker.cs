/*
 * Validates a single fixed-width CIF line before it is parsed, returning the first problem found
 * or NoProblem. The first two characters select the record kind. Each kind then has a minimum
 * length check and numeric or date fields that must be readable through the Extension extractors.
 * Lines of unlisted kinds pass unchecked.
 */
using System;

namespace Privora.IO.Contract.CIF.Lite
{
    public static class CIFStructureChecker
    {
        public static CIFProblem Check(this string line)
        {
            // Enum.Parse is case-insensitive here but throws when the two characters are not a
            // RecordIdentifier name. A line shorter than two characters throws in RecordIdentity.
            var identity = (RecordIdentifier) Enum.Parse(typeof(RecordIdentifier), line.RecordIdentity(), true);
            switch (identity)
            {
                // QS needs 65 characters. Columns 13–20 (start) and 21–28 (end) must both contain
                // something non-blank.
                case RecordIdentifier.QS:
                    if (line.Length < 65)
                    {
                        return CIFProblem.Length;
                    }
                    if (string.IsNullOrEmpty(line.Substring(13, 8).Trim()))
                    {
                        return CIFProblem.QSWorkingPeriodProblem;
                    }
                    if (string.IsNullOrEmpty(line.Substring(21, 8).Trim()))
                    {
                        return CIFProblem.QSWorkingPeriodProblem;
                    }
                    if (line.Length < 65)
                    {
                        return CIFProblem.Length;
                    }
                    break;
                // QO and QT read a four-digit time at columns 14–17. -1 from the extractor means
                // it did not parse.
                case RecordIdentifier.QO:
                    if (line.Length < 18)
                    {
                        return CIFProblem.Length;
                    }
                    if (line.QOArrivalTime() == -1)
                    {
                        return CIFProblem.WrongNumber;
                    }
                    break;
                case RecordIdentifier.QI:
                    if (line.Length < 22)
                    {
                        return CIFProblem.Length;
                    }
                    if (line.QIArrivalTime() == -1 || line.QIDepartureTime() == -1)
                    {
                        return CIFProblem.WrongNumber;
                    }
                    // A stop whose arrival is later than its departure is flagged only when the
                    // raw difference is under 720. For example, arrival 930 and departure 915
                    // differ by 15, so the result is TimeBackward. Arrival 2350 and departure 10
                    // differ by 2340, so the record is not flagged.
                    if (line.QIArrivalTime() > line.QIDepartureTime() && Math.Abs(line.QIArrivalTime() - line.QIDepartureTime()) < 720)
                    {
                        return CIFProblem.TimeBackward;
                    }
                    break;
                case RecordIdentifier.QT:
                    if (line.Length < 18)
                    {
                        return CIFProblem.Length;
                    }
                    if (line.QTDepartureTime() == -1)
                    {
                        return CIFProblem.WrongNumber;
                    }
                    break;
                // At 24 characters the Y coordinate extractor reads just one character, because it
                // takes at most the remaining length after column 23.
                case RecordIdentifier.QB:
                    if (line.Length < 24)
                    {
                        return CIFProblem.Length;
                    }
                    if (line.QBStopXcoord() == -1 || line.QBStopYcoord() == -1)
                    {
                        return CIFProblem.WrongNumber;
                    }
                    break;
                // QL records are only length-checked. The stop name extractor copes with shorter
                // tails.
                case RecordIdentifier.QL:
                    if (line.Length < 16)
                    {
                        return CIFProblem.Length;
                    }
                    break;
                case RecordIdentifier.Default:
                    return CIFProblem.NoProblem;
                default:
                    return CIFProblem.NoProblem;
            }
            return CIFProblem.NoProblem;
        }
    }
}
