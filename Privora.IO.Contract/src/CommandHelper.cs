/*
 * Applies preprocessing commands to one PTNetwork held by the helper, editing its journeys, notes,
 * exceptions and description lines in place. Execute switches on the command's Type, casts the
 * command to the subclass that case expects, runs a private handler and then returns the same
 * network, so several Execute calls on one helper build on each other. The add and replace
 * handlers compare codes ignoring case through ToLower, while the drop handlers compare them
 * exactly. Route, operator and passed-journey drops assign a filtered copy to Journeys, while stop
 * and exception drops edit each journey's own lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privora.IO.Contract.Model;

namespace Privora.IO.Contract {
    public class CommandHelper
    {
        private readonly PTNetwork _ptNetwork;
        public CommandHelper(PTNetwork ptNetwork)
        {
            _ptNetwork = ptNetwork;
        }
        /// <summary>
        /// Each case casts with as, so a command whose class does not match its Type becomes null
        /// and throws NullReferenceException on member access. An AddExceptionsToSpecifiedServices
        /// command tagged AddExceptions still casts and applies its exceptions to every journey.
        /// </summary>
        public PTNetwork Execute(Command cmd)
        {
            switch (cmd.Type)
            {
                case PreProcessCommadType.AddRouteNote:
                    AddRouteNote((cmd as AddNoteCommand).Id, (cmd as AddNoteCommand).Note.Key, (cmd as AddNoteCommand).Note.Value);
                    break;
                case PreProcessCommadType.AddNote:
                    AddNote((cmd as AddNoteCommand).Note.Key, (cmd as AddNoteCommand).Note.Value);
                    break;
                case PreProcessCommadType.AddOperatorNote:
                    AddOperatorNote((cmd as AddNoteCommand).Id, (cmd as AddNoteCommand).Note.Key, (cmd as AddNoteCommand).Note.Value);
                    break;
                case PreProcessCommadType.AddExceptions:
                    AddException((cmd as AddExceptionsCommand).Exceptions);
                    break;
                case PreProcessCommadType.AddExceptionsToSpecifiedServices:
                    AddExceptionsToSpecifiedServices((cmd as AddExceptionsToSpecifiedServices).OperatorCode,
                        (cmd as AddExceptionsToSpecifiedServices).RouteNumberId, 
                        (cmd as AddExceptionsToSpecifiedServices).Exceptions);
                    break;
                case PreProcessCommadType.RemoveUnknownLines:
                    RemoveUnknownLines();
                    break;
                case PreProcessCommadType.DropStops:
                    // The list-based drops expect DropCommand<List<string>>, while
                    // DropOperatorRoute expects a single operator and route pair in Ids.
                    DropStops((cmd as DropCommand<List<string>>).Ids);
                    break;
                case PreProcessCommadType.DropRoutes:
                    DropRoutes((cmd as DropCommand<List<string>>).Ids);
                    break;
                case PreProcessCommadType.DropOperator:
                    DropOperator((cmd as DropCommand<List<string>>).Ids);
                    break;
                case PreProcessCommadType.DropOperatorRoute:
                    DropOperatorRoute((cmd as DropCommand<KeyValuePair<string,string>>).Ids);
                    break;
                case PreProcessCommadType.DropPassedJourneys:
                    DropPassedJourneys();
                    break;
                case PreProcessCommadType.DropExceptOperators:
                    DropExceptOperators((cmd as DropCommand<List<string>>).Ids);
                    break;
                case PreProcessCommadType.DropPassedExceptions:
                    DropPassedExceptions();
                    break;
                case PreProcessCommadType.DropRouteDescription:
                    DropRouteDescription();
                    break;
                // Lookup.Key holds the value to find and Lookup.Value holds its replacement.
                case PreProcessCommadType.ReplaceStop:
                    ReplaceStop((cmd as ReplaceCommand<string>).Lookup);
                    break;
                case PreProcessCommadType.ReplaceOperator:
                    ReplaceOperator((cmd as ReplaceCommand<string>).Lookup);
                    break;
                case PreProcessCommadType.ReplaceVehicleType:
                    ReplaceVehicleType((cmd as ReplaceCommand<string>).Lookup);
                    break;
                case PreProcessCommadType.ReplaceUnknownLineTo:
                    ReplaceUnknownLineTo((cmd as ReplaceCommand<string>).Lookup);
                    break;
                case PreProcessCommadType.ReplaceDirectionFlag:
                    ReplaceDirectionFlag((cmd as ReplaceCommand<string>).Lookup);
                    break;
                case PreProcessCommadType.ReplaceJourneyEndDate:
                    // Here Key is a pair of strings for the start and end of the range, and Value
                    // is the new end date as a string.
                    ReplaceJourneyEndDate((cmd as ReplaceCommand<KeyValuePair<string, string>>).Lookup);
                    break;
                case PreProcessCommadType.ReplaceJourneyEndDateByOperator:                    
                    ReplaceJourneyEndDateByOperator((cmd as ReplaceCommand<Tuple<string,DateTime,DateTime>>).Lookup);
                    break;
                case PreProcessCommadType.ReplaceJourneyEndDateByOperatorAndServiceId:
                // Both types run the same handler; the period variant adds nothing further here.
                case PreProcessCommadType.ReplaceJourneyEndDateByOperatorAndServiceIdWithinPeriod:
                    ReplaceJourneyEndDateByOperatorAndServiceId((cmd as ReplaceCommand<Tuple<string,string, DateTime, DateTime>>).Lookup);
                    break;
                case PreProcessCommadType.ReplaceOperatorByRoute:
                    ReplaceOperatorByRoute((cmd as ReplaceCommand<string>).Lookup);
                    break;
                case PreProcessCommadType.ReplaceVehicleTypeByRouteNumber:
                    ReplaceVehicleTypeByRouteNumber((cmd as ReplaceCommand<string>).Lookup);
                    break;
                // These types, like any unlisted type under default, leave the network unchanged.
                case PreProcessCommadType.SetVehicleTypeExcept:
                    break;
                case PreProcessCommadType.NormaliseTimes:
                    break;
                case PreProcessCommadType.NormaliseOriginDestinationRecords:
                    break;
                case PreProcessCommadType.RemoveStartsWith:
                    break;
                case PreProcessCommadType.RemoveExceptStartsWith:
                    break;
                case PreProcessCommadType.RemoveDuplicatesStartsWith:
                    break;
                default:
                    Unknown();
                    break;
            }
            return _ptNetwork;
        }
        #region General
        private void AddNote(string noteCode, string noteText)
        {
            foreach (var j in _ptNetwork.Journeys)
            { 
                j.Notes.Add(new QNLine(noteCode, noteText));
            }
        }
        private void AddRouteNote(string id, string noteCode, string noteText)
        {
            // The route id is compared ignoring case, so id "x1" also matches "X1".
            foreach (var j in _ptNetwork.Journeys.Where(j=>j.Header.RouteNumberId.ToLower()==id.ToLower()))
            {
                j.Notes.Add(new QNLine(noteCode, noteText));
            }
        }
        private void AddOperatorNote(string id, string noteCode, string noteText)
        {
            foreach (var j in _ptNetwork.Journeys.Where(j=>j.Header.Operator.ToLower() == id.ToLower()))
            {
                j.Notes.Add(new QNLine(noteCode, noteText));
            }
        }
        /// <summary>
        /// Builds the QELine list once; AcceptableExceptions then filters it for each journey, so a
        /// journey gets only those inside its operating period and not already present.
        /// </summary>
        private void AddException(IEnumerable<KeyValuePair<DateRange, CIFQEOperationCode>> exceptions)
        {
            var newExceptions = exceptions.Select(e => new QELine(e.Key.StartDate, e.Key.EndDate, e.Value)).ToList();
            foreach (var j in _ptNetwork.Journeys)
            {
                j.ExceptionLines.AddRange(AcceptableExceptions(j, newExceptions));
            }
        }
        private void AddExceptionsToSpecifiedServices(string operatorCode, string routeNumberId, IEnumerable<KeyValuePair<DateRange, CIFQEOperationCode>> exceptions)
        {
            var newExceptions = exceptions.Select(e => new QELine(e.Key.StartDate, e.Key.EndDate, e.Value)).ToList();
            foreach (var j in _ptNetwork.Journeys.Where(j=>j.Header.Operator .ToLower() == operatorCode.ToLower() && j.Header.RouteNumberId.ToLower() == routeNumberId.ToLower()))
            {
                j.ExceptionLines.AddRange(AcceptableExceptions(j, newExceptions));
            }
        }
        /// <summary>
        /// Keeps an exception only if it starts on or after the journey's start of operation, ends
        /// on or before its end, and its Line text matches no exception already on the journey. An
        /// exception that begins one day before the journey starts is dropped whole, not clipped.
        /// Two identical entries in qeLines both pass, because only the journey's existing lines
        /// are checked.
        /// </summary>
        private static IEnumerable<QELine> AcceptableExceptions(QsVehicleJourney journey,IEnumerable<QELine> qeLines)
        {
            // ToList fixes the result before the caller's AddRange changes ExceptionLines, so the
            // duplicate check sees only the exceptions present beforehand.
            return qeLines
                .Where(qeLine =>
                    qeLine.StartOfExceptionalPeriod >= journey.Header.StartDateOfOperation
                    && qeLine.EndOfExceptionalPeriod <= journey.Header.EndDateOfOperation
                    && !journey.ExceptionLines.Select(e=>e.Line)
                    .Contains(qeLine.Line)
                    ).ToList();
        }
        /// <summary>
        /// Clears every unknown line, so a later ReplaceUnknownLineTo finds nothing to convert.
        /// </summary>
        private void RemoveUnknownLines()
        {
            _ptNetwork.UnknownLines.Clear();
        }
        /// <summary>
        /// Removes stops whose Location is listed, compared exactly, and keeps the journey even if
        /// none of its stops remain.
        /// </summary>
        private void DropStops(ICollection<string> ids)
        {
            foreach (var j in _ptNetwork.Journeys.Where(j => j.Stops.Any(s=>ids.Contains(s.Location))))
                j.Stops.RemoveAll(s => ids.Contains(s.Location));
        }
        /// <summary>
        /// Removes journeys whose route id is listed, compared exactly, by assigning a filtered
        /// copy.
        /// </summary>
        private void DropRoutes(ICollection<string> ids)
        {
            _ptNetwork.Journeys = _ptNetwork.Journeys.Where(j => !ids.Contains(j.Header.RouteNumberId)).ToList();
        }
        private void DropOperator(ICollection<string> ids)
        {
            _ptNetwork.Journeys = _ptNetwork.Journeys.Where(j => !ids.Contains(j.Header.Operator)).ToList();
        }
        /// <summary>
        /// Removes only journeys that match both operator and route; the same operator on another
        /// route stays.
        /// </summary>
        private void DropOperatorRoute(KeyValuePair<string,string> id)
        {
            _ptNetwork.Journeys = _ptNetwork.Journeys.Where(j => j.Header.Operator != id.Key || j.Header.RouteNumberId != id.Value).ToList();
        }
        /// <summary>
        /// Acts only when PassedJourneysHeader has any entry, and then drops journeys whose end of
        /// operation is earlier than the current local time. With an end date at midnight, as
        /// StringToDateTime produces, a journey ending today is dropped as soon as today begins.
        /// </summary>
        private void DropPassedJourneys()
        {
            if (_ptNetwork.PassedJourneysHeader.Any())
            {
                _ptNetwork.Journeys = _ptNetwork.Journeys.Where(j => DateTime.Now <= j.Header.EndDateOfOperation).ToList();
            }
        }
        /// <summary>
        /// Keeps only the listed operators; an empty list removes every journey.
        /// </summary>
        private void DropExceptOperators(ICollection<string> ids)
        {
            _ptNetwork.Journeys = _ptNetwork.Journeys.Where(j => ids.Contains(j.Header.Operator)).ToList();
        }
        /// <summary>
        /// Removes exceptions whose end is earlier than now, with the same midnight effect as
        /// DropPassedJourneys.
        /// </summary>
        private void DropPassedExceptions()
        {
            foreach (var j in _ptNetwork.Journeys.Where(j => j.ExceptionLines.Any(e=> DateTime.Now> e.EndOfExceptionalPeriod)))
                j.ExceptionLines.RemoveAll(e => DateTime.Now > e.EndOfExceptionalPeriod);
        }
        /// <summary>
        /// This also clears any QDLines that ReplaceUnknownLineTo added earlier.
        /// </summary>
        private void DropRouteDescription()
        {
            _ptNetwork.QDLines.Clear();
        }
        /// <summary>
        /// Matches Location ignoring case and writes Value exactly as given.
        /// </summary>
        private void ReplaceStop(KeyValuePair<string, string> pair)
        {
            foreach (var j in _ptNetwork.Journeys.Where(j => j.Stops.Any(s => s.Location.ToLower() == pair.Key.ToLower())))
                foreach (var s in j.Stops.Where(s => s.Location.ToLower() == pair.Key.ToLower()))
                    s.Location = pair.Value;
        }
        private void ReplaceOperator(KeyValuePair<string, string> pair)
        {
            foreach (var j in _ptNetwork.Journeys.Where(j => j.Header.Operator.ToLower() == pair.Key.ToLower()))
                j.Header.Operator = pair.Value;
        }
        private void ReplaceVehicleType(KeyValuePair<string, string> pair)
        {
            foreach (var j in _ptNetwork.Journeys.Where(j => j.Header.VehicleType.ToLower() == pair.Key.ToLower()))
                j.Header.VehicleType = pair.Value;
        }
        /// <summary>
        /// Compares the character at offset 64 of the header line with Key's first character,
        /// ignoring case, then sets RouteDirection by parsing Value as a CIFDirection name, also
        /// ignoring case. An empty Key throws on indexing once any journey is checked. A Value that
        /// names no member throws only when some journey matches, because the parse runs per
        /// journey.
        /// </summary>
        private void ReplaceDirectionFlag(KeyValuePair<string, string> pair)
        {
            foreach (var j in _ptNetwork.Journeys.Where(j => j.Header.Line.Substring(64,1).ToLower()[0] == pair.Key.ToLower()[0]))
                j.Header.RouteDirection = (CIFDirection)Enum.Parse(typeof(CIFDirection),pair.Value,true);
        }
        /// <summary>
        /// For each unknown line whose first two characters equal Key ignoring case, adds a QDLine
        /// whose text has every case-sensitive occurrence of Key replaced by Value; the unknown
        /// line itself stays. For example, Key "ab" matched against a line starting "AB" adds that
        /// line unchanged.
        /// </summary>
        private void ReplaceUnknownLineTo(KeyValuePair<string, string> pair)
        {
            foreach (var l in _ptNetwork.UnknownLines.Where(l=>l.Line.Substring(0, 2).ToLower() == pair.Key.ToLower()))
                _ptNetwork.QDLines.Add(new QDLine(l.Line.Replace(pair.Key, pair.Value)));
        }
        /// <summary>
        /// Moves end dates that fall in a half-open range, from start inclusive to end exclusive,
        /// so a journey ending exactly on the range end is untouched. All three strings go through
        /// DateTime.Parse under the current culture, while the operator variants read the new date
        /// with ToDateTime.
        /// </summary>
        private void ReplaceJourneyEndDate(KeyValuePair<KeyValuePair<string, string>, string> pair)
        {
            var startOfRange = DateTime.Parse(pair.Key.Key);
            var endOfRange = DateTime.Parse(pair.Key.Value);
            var endOfJourney = DateTime.Parse(pair.Value);
            foreach (var j in _ptNetwork.Journeys.Where(j => j.Header.EndDateOfOperation >= startOfRange && j.Header.EndDateOfOperation < endOfRange))
            {
                j.Header.EndDateOfOperation = endOfJourney;
            }  
        }        
        /// <summary>
        /// Same half-open range, limited to journeys of one operator, compared ignoring case.
        /// </summary>
        private void ReplaceJourneyEndDateByOperator(KeyValuePair<Tuple<string, DateTime, DateTime>, string> pair)
        {
            var opr = pair.Key.Item1;
            var startOfRange = pair.Key.Item2;
            var endOfRange = pair.Key.Item3;
            var endOfJourney = pair.Value.ToDateTime();
            foreach (var j in _ptNetwork.Journeys.Where(j => j.Header.EndDateOfOperation >= startOfRange && j.Header.EndDateOfOperation < endOfRange && j.Header.Operator.ToLower() == opr.ToLower()))
            {
                j.Header.EndDateOfOperation = endOfJourney;
            }  
        }
        
        /// <summary>
        /// Adds a route id filter, ignoring case, to the operator variant.
        /// </summary>
        private void ReplaceJourneyEndDateByOperatorAndServiceId(KeyValuePair<Tuple<string,string, DateTime, DateTime>, string> pair)
        {
            var opr = pair.Key.Item1;
            var serviceId = pair.Key.Item2;
            var startOfRange = pair.Key.Item3;
            var endOfRange = pair.Key.Item4;
            var endOfJourney = pair.Value.ToDateTime();
            foreach (var j in _ptNetwork.Journeys.Where(j => j.Header.EndDateOfOperation >= startOfRange
             && j.Header.EndDateOfOperation < endOfRange
             && j.Header.Operator.ToLower() == opr.ToLower()
             && j.Header.RouteNumberId.ToLower()==serviceId.ToLower()))
            {
                j.Header.EndDateOfOperation = endOfJourney;
            }
        }


        /// <summary>
        /// Matches on the header's JourneyIdentifier rather than its RouteNumberId, ignoring case,
        /// then sets the operator.
        /// </summary>
        private void ReplaceOperatorByRoute(KeyValuePair<string,string> pair)
        {
            foreach (var j in _ptNetwork.Journeys.Where(j => j.Header.JourneyIdentifier.ToLower() == pair.Key.ToLower()))
                j.Header.Operator = pair.Value;
        }
        private void ReplaceVehicleTypeByRouteNumber(KeyValuePair<string, string> pair)
        {
            foreach (var j in _ptNetwork.Journeys.Where(j => j.Header.RouteNumberId.ToLower() == pair.Key.ToLower()))
                j.Header.VehicleType = pair.Value;
        }
        private void Unknown()
        {
            //do nothing here, removing/altering the qsconversion settings wont remove the stuff below
        }
        #endregion
    }
}
