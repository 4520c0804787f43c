/*
 * Base for a CIF journey that gathers a QS header, an optional ZJ line, QN notes, QE exceptions
 * and QO/QI/QT stop lines, fed one at a time through AddLine. Merge folds a second journey into
 * this one by widening its week days and date range and taking over its notes and exceptions.
 * HasExactSamePattern decides whether two journeys are alike enough for that. StopsCount and
 * StopsString are cached on first read, so all stops need to be added before either is read.
 */
using System.Collections.Generic;
using System.Linq;

namespace Privora.IO.Contract
{
    /// <summary>
    /// represents a sets of Schedule in TransXChange file
    /// </summary>
    [System.Serializable]
    public abstract class QSGroup : Group
    {
        /// <summary>
        /// total stop point on the journey
        /// </summary>
        private int _stopsCount;

        /// <summary>
        /// Cached string of all stops declarations. Created only once (on the fist call of the StopsString property)
        /// </summary>
        private string _stopsString;

        public QSLine Header { get; set; }

        public ZJLine ZjLine { get; set; }

        public List<QNLine> Notes { get; set; }

        public List<QELine> ExceptionLines { get; set; }

        /// <summary>
        /// Kept in the order added; HasExactSamePattern compares stops by position.
        /// </summary>
        public List<BaseQSStop> Stops { get; set; }

        /// <summary>
        /// number of stops on the journey
        /// </summary>
        public int StopsCount
        {
            // A count of zero is never cached, so an empty list is recounted on each read; once
            // non-zero, later additions are not reflected.
            get
            {
                if (_stopsCount == 0)
                {
                    _stopsCount = Stops.Count;
                }

                return _stopsCount;
            }
        }

        /// <summary>
        /// Stops declarations as one string. Created only once (on the fist call of the StopsString property)
        /// </summary>
        public string StopsString
        {
            // Every stop's Line is joined with no separator; an empty result, as from no stops, is
            // rebuilt on each read.
            get
            {
                if (string.IsNullOrEmpty(_stopsString))
                {
                    _stopsString = string.Join("", Stops.Select(s => s.Line));
                }

                return _stopsString;
            }
        }

        /// <summary>
        /// initialization
        /// </summary>
        protected QSGroup()
        {
            // The lists start empty so AddLine and Merge can append at once; Header and ZjLine
            // stay null until such lines arrive.
            Stops = new List<BaseQSStop>();
            Notes = new List<QNLine>();
            ExceptionLines = new List<QELine>();
        }

        /// <summary>
        /// add journey line to object
        /// </summary>
        public override void AddLine(BaseLine line)
        {
            // A later QS or ZJ line replaces the earlier one, ZN notes are turned into QN lines so
            // Notes holds one type, and unlisted types are dropped.
            switch (line.Type)
            {
                case CIFLineType.QS:
                    Header = line as QSLine;
                    break;
                case CIFLineType.ZJ:
                    ZjLine = line as ZJLine;
                    break;
                case CIFLineType.QE:
                    ExceptionLines.Add(line as QELine);
                    break;
                case CIFLineType.QN:
                    Notes.Add(line as QNLine);
                    break;
                case CIFLineType.ZN:
                    ZNLine zNLine = line as ZNLine;
                    Notes.Add(new QNLine(zNLine.NoteCode, zNLine.NoteText));
                    break;
                case CIFLineType.QO:
                case CIFLineType.QI:
                case CIFLineType.QT:
                    Stops.Add(line as BaseQSStop);
                    break;
            }
        }

        public override void AddLine(string line)
        {
            // Parses without validation and routes the result through the typed overload.
            AddLine(PTNetwork.CreateLineWithNoCheck(line));
        }

        /// <summary>
        /// merge 2 journeys into one
        /// </summary>
        public void Merge(QSGroup secondJourney)
        {
            #region operating days in the week

            // merge week days of operation to cover full week. It doesn't matter current journey operates on weekend or not
            Header.IsOperatesOnMonday = secondJourney.Header.IsOperatesOnMonday || Header.IsOperatesOnMonday;
            Header.IsOperatesOnTuesday = secondJourney.Header.IsOperatesOnTuesday || Header.IsOperatesOnTuesday;
            Header.IsOperatesOnWednesday = secondJourney.Header.IsOperatesOnWednesday || Header.IsOperatesOnWednesday;
            Header.IsOperatesOnThursday = secondJourney.Header.IsOperatesOnThursday || Header.IsOperatesOnThursday;
            Header.IsOperatesOnFriday = secondJourney.Header.IsOperatesOnFriday || Header.IsOperatesOnFriday;
            Header.IsOperatesOnSaturday = secondJourney.Header.IsOperatesOnSaturday || Header.IsOperatesOnSaturday;
            Header.IsOperatesOnSunday = secondJourney.Header.IsOperatesOnSunday || Header.IsOperatesOnSunday;

            #endregion

            #region operating days

            // When one range ends before the other starts, a not-operate exception covers the days
            // between; e.g. this ends 10 March and the other starts 15 March, giving 11 to 14
            // March. Overlapping ranges add nothing.
            if (Header.EndDateOfOperation < secondJourney.Header.StartDateOfOperation)
            {
                ExceptionLines.Add(new QELine(
                    Header.EndDateOfOperation.AddDays(1),
                    secondJourney.Header.StartDateOfOperation.AddDays(-1),
                    CIFQEOperationCode.NotOperate));
            }
            else if (secondJourney.Header.EndDateOfOperation < Header.StartDateOfOperation)
            {
                ExceptionLines.Add(new QELine(
                    secondJourney.Header.EndDateOfOperation.AddDays(1),
                    Header.StartDateOfOperation.AddDays(-1),
                    CIFQEOperationCode.NotOperate));
            }

            // The merged range runs from the earlier start to the later end; it is set after the
            // gap check, which needs the original dates.
            Header.StartDateOfOperation = Header.StartDateOfOperation < secondJourney.Header.StartDateOfOperation
                ? Header.StartDateOfOperation
                : secondJourney.Header.StartDateOfOperation;
            Header.EndDateOfOperation = Header.EndDateOfOperation > secondJourney.Header.EndDateOfOperation
                ? Header.EndDateOfOperation
                : secondJourney.Header.EndDateOfOperation;
            // The second journey's bank holiday value is passed in and merged into the header's.
            Header.MergeBankHoldays(secondJourney.Header.BankHoliday);

            #endregion

            #region Jounrey status

            // The second journey's notes and exceptions are appended as they are; its stops are
            // not merged.
            Notes.AddRange(secondJourney.Notes);
            ExceptionLines.AddRange(secondJourney.ExceptionLines);

            #endregion
        }

        public bool HasExactSamePattern(QSGroup secondQsGroup, bool withConsideringDeparturTime)
        {
            // Journeys whose headers cannot merge their operating days and week days never match.
            if (!Header.CanMergeOperationDaysAndWeekDays(secondQsGroup.Header))
            {
                return false;
            }

            // With departure time considered, the cached stop strings must be equal, so every
            // field inside each stop line must match.
            if (withConsideringDeparturTime)
            {
                return StopsString == secondQsGroup.StopsString;
            }

            // Otherwise the count check comes first, which keeps the positional indexing below
            // within the second list.
            if (StopsCount != secondQsGroup.StopsCount)
            {
                return false;
            }

            // Stops at the same position must agree on location, run time and wait time; other
            // fields are ignored.
            if (Stops.Where((t, i) => t.Location != secondQsGroup.Stops[i].Location ||
                                      t.RunTime != secondQsGroup.Stops[i].RunTime ||
                                      t.WaitTime != secondQsGroup.Stops[i].WaitTime).Any())
            {
                return false;
            }

            return true;
        }
    }
}
