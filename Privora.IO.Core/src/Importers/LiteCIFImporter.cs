/*
 * Turns a CIF timetable file into a PTNetwork. Records are filtered by their two-letter identity,
 * and each QS block (header, one QO, any QIs, one QT) is checked, with bad blocks logged and
 * dropped. Blocks with an equal header key and an identical body are merged by OR-ing their day
 * flags, and the survivors become directions, stops, services, route patterns, trips and trip
 * times. ImportSync runs these stages on the calling thread, and the obsolete Import runs them on
 * a BackgroundWorker with progress events. The stages share _lines, _linesQs, _linesQL_QB and
 * _network and read what earlier stages left there, so their order matters. Lines to be dropped
 * are overwritten with "Ignore" or "go" and then filtered out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Privora.IO.Contract.CIF.Lite;
using PointMap;
using Privora.IO.Contract;
using PTNetwork = Privora.IO.Contract.CIF.Lite.PTNetwork;
using Log = Privora.IO.Contract.CIF.Lite.Log;
using PointMap.Geometry;
using PointMap.PatternFinder;
using PointMap.Service;
using PointMap.Service.PatternFinder;

namespace Privora.IO.Core.Importers
{
    /// <summary>
    /// Each instance is bound to one file path and fills one PTNetwork; _lines is only ever
    /// appended to and _network is created once, in the constructor.
    /// </summary>
    [Serializable]
    public class LiteCIFImporter
    {
        /// <summary>
        /// Only the obsolete Import path starts this worker. Its DoWork, ProgressChanged and
        /// RunWorkerCompleted handlers are wired in the constructor, and NotifiyProgress reports
        /// through it from every stage.
        /// </summary>
        private readonly BackgroundWorker _worker = new BackgroundWorker();

        /// <summary>
        /// Chooses Exact or UseMembersAsPattern when FindJourneysInEachService groups the blocks of
        /// one service and direction into route patterns.
        /// </summary>
        private readonly bool _exactRouteMatching;
        private readonly string _filePath;
        /// <summary>
        /// Every record whose identity is QS, QO, QI, QT, QL, QB, AT or QP, in file order. ReadFile
        /// fills it, and later stages read it again for the QP records, the QL/QB records and the
        /// file header in _lines[0].
        /// </summary>
        private readonly List<string> _lines;
        private readonly PTNetwork _network;
        /// <summary>
        /// QL and QB records taken from _lines. FillStops removes malformed ones and pairs each QL
        /// with the QB directly after it.
        /// </summary>
        private List<string> _linesQL_QB;
        /// <summary>
        /// QS-family lines, rewritten in place. InitiateQsLines drops bad blocks and appends a
        /// three-digit line count to each kept header, and the merge stage then replaces the list
        /// with the survivors. Later stages index into it by row.
        /// </summary>
        private List<string> _linesQs;

        /// <summary>
        /// Optional stops supplied by the caller. They seed the network's stop lookup and, in
        /// ValidityCheck, fill in stop ids that the network itself lacks.
        /// </summary>
        private readonly List<Stop> _existingStops;

        public LiteCIFImporter(string path, bool exactRouteMatching = false, List<Stop> existingStops = null)
        {
            _existingStops = existingStops;
            _filePath = path;
            _exactRouteMatching = exactRouteMatching;
            _lines = new List<string>();
            _worker.DoWork += DoWork;
            _worker.ProgressChanged += OnWorkerOnProgressChanged;
            _worker.WorkerSupportsCancellation = false;
            _worker.WorkerReportsProgress = true;
            _worker.RunWorkerCompleted += WorkerRunWorkerCompleted;
            _network = new PTNetwork();
            if (_existingStops != null)
            {
                // With null, no lookup is set up, and ValidityCheck uses only the network's own
                // stops.
                _network.InitiateStopLookup(_existingStops);
            }
        }

        /// <summary>
        /// Maps a numeric direction code in column 64 of a QS header to a letter. Digits without a
        /// key here, such as 0 or 9, fall through to the letter check in ValidateDirections. The
        /// property builds a new dictionary on each read.
        /// </summary>
        private static Dictionary<string, string> NumericDirectionMapper => new Dictionary<string, string>
        {
            {"1", "I"},
            {"3", "I"},
            {"4", "I"},
            {"5", "O"},
            {"6", "O"},
            {"8", "O"},
            {"2", "C"},
            {"7", "A"}
        };

        /// <summary>
        /// Holds the last value passed to NotifiyProgress and is set to 100 when the worker
        /// completes. ProgressChanged carries no value, so handlers read it here.
        /// </summary>
        public int Progress { get; set; }

        [Obsolete("Please use the sync version of this method (ImportSync)")]
        public void Import()
        {
            // Returns at once; the network arrives through Completed. BackgroundWorker throws
            // InvalidOperationException if this is called while the worker is still busy.
            _worker.RunWorkerAsync();
        }

        /// <summary>
        /// Imports a ptn from a Cif file, blocks the current thread until the import process is completed
        /// </summary>
        public PTNetwork ImportSync(CancellationToken cancellationToken = default)
        {
            ReadFile();

            // Cancellation is checked only between stages, so a stage that is already running
            // finishes before the token is honoured.
            cancellationToken.ThrowIfCancellationRequested();

            // Must run before the merge, because it appends the line count that the merge and
            // journey stages read from columns 65 to 67 of each header.
            InitiateQsLines();

            cancellationToken.ThrowIfCancellationRequested();

            PointMap.Memory.Memory.ReEvaluateWorkingSet();
            // From here on, _linesQs holds only kept, unmerged blocks, and later stages index into
            // this list.
            _linesQs = MergeJourneysByServiceNumberOperatorCodeAndStops();
            // Taken from _lines rather than _linesQs, so stop records are not affected by the
            // QS-block checks.
            _linesQL_QB = _lines.Where(l => l.IsInQLFamily()).ToList();
            // The network header is set up only when the first kept line's version fields read
            // "05" and "10"; other files import without it.
            if (_lines.Any() && _lines[0].FileHeaderVersionMajor() == "05" && _lines[0].FileHeaderVersionMinor() == "10")
            {
                _network.InitiatePTNetwork(_lines[0]);
            }

            // Normalising directions first means FillDirections and FindJourneysInEachService see
            // only Direction letters in header column 64.
            ValidateDirections();

            FillDirections();
            FillStops();
            // Services must exist before FindJourneysInEachService, whose map is keyed by each
            // service's OperatorId plus Number.
            FillServices();

            cancellationToken.ThrowIfCancellationRequested();

            FindJourneysInEachService();

            cancellationToken.ThrowIfCancellationRequested();

            // Needs the next-stop links that FindJourneysInEachService sets on the trip times.
            ValidityCheck();

            return _network;
        }

        /// <summary>
        /// Runs the same stages as ImportSync on the worker thread, reporting progress between them
        /// and never checking for cancellation.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            ReadFile();
            NotifiyProgress(7);
            InitiateQsLines();
            NotifiyProgress(28);
            PointMap.Memory.Memory.ReEvaluateWorkingSet();
            _linesQs = MergeJourneysByServiceNumberOperatorCodeAndStops();
            _linesQL_QB = _lines.Where(l => l.IsInQLFamily()).ToList();
            if (_lines.Any() && _lines[0].FileHeaderVersionMajor() == "05" && _lines[0].FileHeaderVersionMinor() == "10")
            {
                _network.InitiatePTNetwork(_lines[0]);
            }

            ValidateDirections();

            FillDirections();

            FillStops();
            NotifiyProgress(40);
            FillServices();
            NotifiyProgress(45);

            FindJourneysInEachService();
            ValidityCheck();

            NotifiyProgress(100);

            // Completed handlers receive the network from _network in WorkerRunWorkerCompleted,
            // not from this result.
            e.Result = _network;
        }

        private void ReadFile()
        {
            try
            {
                // Lines of two characters or fewer are dropped before the identity test. Splitting
                // on '\n' alone leaves a trailing '\r' on lines from CRLF files, which
                // InitiateQsLines trims where it appends the count to a header.
                foreach (var line in File.ReadAllText(_filePath)
                    .Split('\n')
                    .Where(l => l.Length > 2)
                    .Select(line => new { line, identifier = line.RecordIdentity() })
                    .Where(a => a.identifier.IsIn(new List<string> { "QS", "QO", "QI", "QT", "QL", "QB", "AT", "QP" }))
                    .Select(a => a.line))
                {
                    _lines.Add(line);
                }
            }
            catch (OutOfMemoryException)
            {
                // If reading the whole text at once runs out of memory, the file is streamed with
                // the same filters instead. File.ReadLines strips line endings itself.
                PointMap.Memory.Memory.ReEvaluateWorkingSet();
                foreach (var line in File.ReadLines(_filePath)
                    .Where(line => line.Length > 2)
                    .Where(line => line.RecordIdentity().IsIn(new List<string> { "QS", "QO", "QI", "QT", "QL", "QB", "AT", "QP" })))
                {
                    _lines.Add(line);
                }
            }
            finally
            {
                PointMap.Memory.Memory.ReEvaluateWorkingSet();
            }
        }

        /// <summary>
        /// Runs a state machine over the QS-family lines. previousRecordIdentifier tracks the last
        /// accepted record, and qSStartRow is the row of the current block's header. Once
        /// ignoreRest is set, every line up to the next QS is overwritten with "Ignore".
        /// </summary>
        private void InitiateQsLines()
        {
            // QP stands for "no open block", the same state as after a QT, so the first QS needs
            // no record before it.
            var previousRecordIdentifier = RecordIdentifier.QP;
            var ignoreRest = false;
            _linesQs = _lines.Where(l => l.IsInQSFamily()).ToList();
            var qSStartRow = 0;
            // Stop location of the block's QO, compared later with the QT's location to detect
            // blocks that end where they start.
            var qoQiLocation = string.Empty;
            for (int i = 0; i < _linesQs.Count; i++)
            {
                // Spreads this loop over progress 7 to 28: row 50 of 100 gives 7 + 1050 / 100 =
                // 17.
                NotifiyProgress(7 + i * 21 / _linesQs.Count);
                var recordIdentifier = (RecordIdentifier)Enum.Parse(typeof(RecordIdentifier), _linesQs[i].RecordIdentity(), true);
                // While skipping, each line is dropped and the state is reset to "outside a block"
                // until a new QS ends the skip.
                if (ignoreRest && recordIdentifier != RecordIdentifier.QS)
                {
                    _linesQs[i] = "Ignore";
                    previousRecordIdentifier = RecordIdentifier.QP;
                    continue;
                }
                ignoreRest = false;
                switch (recordIdentifier)
                {
                    case RecordIdentifier.QS:
                        var structureResult = _linesQs[i].Check();
                        // A QS of wrong length is dropped on its own and starts a skip. qSStartRow
                        // is not moved, so the log quotes the previous header.
                        if (structureResult == CIFProblem.Length)
                        {
                            ignoreRest = true;
                            _network.AddLog(LogType.QSGroupStructureException, $"QS Length is not 65, QS Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}");
                            _linesQs[i] = "Ignore";
                            continue;
                        }
                        // A working-period problem is only logged; the header is still accepted.
                        if (structureResult == CIFProblem.QSWorkingPeriodProblem)
                        {
                            _network.AddLog(LogType.QSGroupStructureException, $"QS period of working is not right, QS Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}");
                        }
                        // A new QS arriving while the previous block has not reached its QT drops
                        // that whole block, from its header to the line before this one.
                        switch (previousRecordIdentifier)
                        {
                            case RecordIdentifier.QT:
                            case RecordIdentifier.QP:
                                break;
                            default:
                                _network.AddLog(LogType.QSGroupStructureException, $"Unclosed QS Group, QS Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}");
                                for (int j = qSStartRow; j < i; j++)
                                {
                                    _linesQs[j] = "Ignore";
                                }
                                break;
                        }
                        previousRecordIdentifier = RecordIdentifier.QS;
                        qSStartRow = i;
                        break;

                    case RecordIdentifier.QO:
                        // A QO must follow the header directly and pass its own check.
                        if (_linesQs[i].Check() != CIFProblem.NoProblem || previousRecordIdentifier != RecordIdentifier.QS)
                        {
                            ignoreRest = true;
                            _network.AddLog(LogType.QSGroupStructureException,
                                previousRecordIdentifier != RecordIdentifier.QS
                                    ? $"QO Line without QS header. QO Line: {_linesQs[i].Substring(0, Math.Min(65, _linesQs[i].Length))}"
                                    : $"QO Length is not right. QS Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}, QO line:{_linesQs[i].Substring(0, Math.Min(65, _linesQs[i].Length))}");
                            // A stray record after a closed block goes alone; the block stays.
                            for (int j = previousRecordIdentifier == RecordIdentifier.QT ? i : qSStartRow; j <= i; j++)
                            {
                                _linesQs[j] = "Ignore";
                            }
                        }
                        // A stray record leaves the block before it closed.
                        previousRecordIdentifier = previousRecordIdentifier == RecordIdentifier.QT ? RecordIdentifier.QT : RecordIdentifier.QO;
                        // An empty string is stored when the QO was dropped.
                        qoQiLocation = _linesQs[i] != "Ignore" ? _linesQs[i].QSStopLocation() : string.Empty;
                        break;

                    case RecordIdentifier.QI:
                        var qiResult = _linesQs[i].Check();
                        // A QI must follow the QO or another QI. Its arrival is compared with the
                        // previous QI's departure field, or with the QO's arrival field.
                        if (qiResult == CIFProblem.NoProblem && (previousRecordIdentifier == RecordIdentifier.QO || previousRecordIdentifier == RecordIdentifier.QI))
                        {
                            var departureArrivalDiff = previousRecordIdentifier == RecordIdentifier.QI
                             ? _linesQs[i].QIArrivalTime() - _linesQs[i - 1].QIDepartureTime()
                             : _linesQs[i].QIArrivalTime() - _linesQs[i - 1].QOArrivalTime();
                            // Only a drop smaller than 720 counts as going backward: a difference
                            // of -30 drops the whole block, while -800 is let through.
                            if (departureArrivalDiff < 0 && Math.Abs(departureArrivalDiff) < 720)
                            {
                                ignoreRest = true;
                                _network.AddLog(LogType.QSGroupStructureException,
                                    $"Arrival time is less than Departure time of previous row. QS Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}, QI line: {_linesQs[i].Substring(0, Math.Min(65, _linesQs[i].Length))}, Previous Line: {_linesQs[i - 1].Substring(0, Math.Min(65, _linesQs[i - 1].Length))}:");
                                for (int j = qSStartRow; j <= i; j++)
                                {
                                    _linesQs[j] = "Ignore";
                                }
                            }

                        }
                        else
                        {
                            // Failing the check or following the wrong record starts a skip. Only
                            // the three check results listed below write a log entry.
                            ignoreRest = true;
                            switch (qiResult)
                            {
                                case CIFProblem.Length:
                                    _network.AddLog(LogType.QSGroupStructureException, $"QI Length is not right. QS Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}, QI line:{_linesQs[i].Substring(0, Math.Min(65, _linesQs[i].Length))}");
                                    break;
                                case CIFProblem.TimeBackward:
                                    _network.AddLog(LogType.QSGroupStructureException, $"Departure time is less than Arrival time. QS Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}, QI line:{_linesQs[i].Substring(0, Math.Min(65, _linesQs[i].Length))}");
                                    break;
                                case CIFProblem.WrongNumber:
                                    _network.AddLog(LogType.QSGroupStructureException, $"QI times aren't not right. QS Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}, QI line:{_linesQs[i].Substring(0, Math.Min(65, _linesQs[i].Length))}");
                                    break;
                            }
                            for (int j = previousRecordIdentifier == RecordIdentifier.QT ? i : qSStartRow; j <= i; j++)
                            {
                                _linesQs[j] = "Ignore";
                            }
                        }
                        // After a stray record past a closed block, the state stays QT, so the
                        // earlier block remains closed.
                        previousRecordIdentifier = previousRecordIdentifier == RecordIdentifier.QT ? RecordIdentifier.QT : RecordIdentifier.QI;
                        continue;
                    case RecordIdentifier.QT:
                        var qtResult = _linesQs[i].Check();
                        // A QT must follow a QO or QI and pass its check. A failure drops the
                        // block, or only this line when it comes after a closed block.
                        if (qtResult != CIFProblem.NoProblem || (previousRecordIdentifier != RecordIdentifier.QI && previousRecordIdentifier != RecordIdentifier.QO))
                        {
                            ignoreRest = true;
                            _network.AddLog(LogType.QSGroupStructureException, previousRecordIdentifier != RecordIdentifier.QI && previousRecordIdentifier != RecordIdentifier.QO
                                 ? $"QT Line should come after QO/QI Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}, QT line:{_linesQs[i].Substring(0, Math.Min(65, _linesQs[i].Length))}"
                                 : $"QT Length is not right. QS Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}, QT line:{_linesQs[i].Substring(0, Math.Min(65, _linesQs[i].Length))}");
                            for (int j = previousRecordIdentifier == RecordIdentifier.QT ? i : qSStartRow; j <= i; j++)
                            {
                                _linesQs[j] = "Ignore";
                            }
                        }
                        else
                        {
                            // Same backward-time rule as for QI, using this QT's departure field.
                            var departureArrivalDiff = previousRecordIdentifier == RecordIdentifier.QI
                            ? _linesQs[i].QTDepartureTime() - _linesQs[i - 1].QIDepartureTime()
                            : _linesQs[i].QTDepartureTime() - _linesQs[i - 1].QOArrivalTime();
                            if (departureArrivalDiff < 0 && Math.Abs(departureArrivalDiff) < 720)
                            {
                                ignoreRest = true;
                                _network.AddLog(LogType.QSGroupStructureException, $@"Arrival time is less than Departure time of previous row. QS Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}, QT line: {_linesQs[i].Substring(0, Math.Min(65, _linesQs[i].Length))}, Previous Line: {_linesQs[i - 1].Substring(0, Math.Min(65, _linesQs[i - 1].Length))}");
                                for (int j = qSStartRow; j <= i; j++)
                                {
                                    _linesQs[j] = "Ignore";
                                }
                            }
                        }
                        // The block counts as closed here whether or not it was dropped.
                        previousRecordIdentifier = RecordIdentifier.QT;
                        var qTStopLocation = _linesQs[i] != "Ignore" ? _linesQs[i].QSStopLocation() : string.Empty;
                        // A kept block whose QT stop equals its QO stop gets 'C' written into
                        // header column 64, the direction field that ValidateDirections reads.
                        if (qoQiLocation == qTStopLocation && _linesQs[qSStartRow] != "Ignore")
                        {
                            _linesQs[qSStartRow] = _linesQs[qSStartRow].ReplaceAtChars(64, 'C');
                        }
                        // Appends the block's line count as three digits to the trimmed header of
                        // a kept block. For example, a QS at row 10 and a QT at row 14 give "005".
                        _linesQs[qSStartRow] = (_linesQs[qSStartRow] == "Ignore" || _linesQs[i] == "Ignore" ? _linesQs[qSStartRow] : _linesQs[qSStartRow].TrimEnd().TrimEnd('\r', '\n') + $"{i - qSStartRow + 1:000}");
                        break;
                }
            }
            // A last block that never reached its QT is unclosed too, and is dropped like one
            // that a new QS cuts short.
            if (!ignoreRest && previousRecordIdentifier != RecordIdentifier.QT && previousRecordIdentifier != RecordIdentifier.QP)
            {
                _network.AddLog(LogType.QSGroupStructureException, $"Unclosed QS Group, QS Header: {_linesQs[qSStartRow].Substring(0, Math.Min(65, _linesQs[qSStartRow].Length))}");
                for (int j = qSStartRow; j < _linesQs.Count; j++)
                {
                    _linesQs[j] = "Ignore";
                }
            }
            // Removes every line marked "Ignore" by comparing its first two characters,
            // case-insensitively, with "ig".
            _linesQs = _linesQs.Where(l => l.Substring(0, 2).ToLower() != "Ignore".Substring(0, 2).ToLower()).ToList();
        }

        /// <summary>
        /// Collapses QS blocks that share a header key and have an identical body into the earliest
        /// of them, OR-ing the later headers' day flags into it. It returns _linesQs without the
        /// absorbed lines.
        /// </summary>
        private List<string> MergeJourneysByServiceNumberOperatorCodeAndStops()
        {
            var mergeResult = new SortedDictionary<int, List<int>>();
            var row = 0;
            // The key is characters 3 to 6 of a line, plus characters 38 to 41 and the appended
            // count when the line is 68 long. Only those 68-long lines get a key longer than 4,
            // and each is paired with its index in _linesQs.
            var stopSets = _linesQs.Select(l => new[] { l.Substring(3, 4) + (l.Length == 68 ? l.Substring(38, 4) : string.Empty) + (l.Length == 68 ? l.Substring(65, 3) : string.Empty), (row++).ToString() })
                        .Where(r => r[0].Length > 4).ToArray();

            var index = new Dictionary<string, List<int>>();
            // Rows are added in ascending order, so within each group a larger j always means a
            // later block.
            stopSets.ToList().ForEach(ji =>
            {
                if (index.ContainsKey(ji[0]))
                {
                    index[ji[0]].Add(Convert.ToInt32(ji[1]));
                }
                else
                {
                    index.Add(ji[0], new List<int> { Convert.ToInt32(ji[1]) });
                }
                row++;
            });
            foreach (var stops in index)
            {
                NotifiyProgress(28 + index.ToList().IndexOf(stops) * 9 / index.Count);
                for (int i = 0; i < stops.Value.Count; i++)
                {
                    // "go" marks a header that has already been merged into an earlier one.
                    if (_linesQs[stops.Value[i]] == "go")
                    {
                        continue;
                    }

                    for (int j = i + 1; j < stops.Value.Count; j++)
                    {
                        var qs = _linesQs[stops.Value[j]];
                        if (_linesQs[stops.Value[j]] == "go")
                        {
                            continue;
                        }

                        // qsiCount counts the header plus each following body line that is equal
                        // in both blocks, stopping at a QS line or the end of the list. Bounding
                        // the later block's index is enough, because it lies further down the
                        // list.
                        var qsiCount = 1;
                        if (_linesQs[stops.Value[i] + 1] == _linesQs[stops.Value[j] + 1])
                        {
                            qsiCount = 1;
                            while ((stops.Value[j] + qsiCount < _linesQs.Count) &&
                                    _linesQs[stops.Value[i] + qsiCount] == _linesQs[stops.Value[j] + qsiCount] && (_linesQs[stops.Value[i] + qsiCount].Substring(0, 2) != "QS"))
                            {
                                qsiCount++;
                            }
                        }

                        // Blocks merge only when every body line matches. A header with count 005
                        // needs the four lines after it to be equal in both blocks, which gives
                        // qsiCount 5.
                        if (qsiCount < Convert.ToInt16(_linesQs[stops.Value[i]].Substring(65, 3)))
                        {
                            continue;
                        }

                        if (mergeResult.ContainsKey(stops.Value[i]))
                        {
                            mergeResult[stops.Value[i]].Add(stops.Value[j]);
                        }
                        else
                        {
                            mergeResult.Add(stops.Value[i], new List<int> { stops.Value[j] });
                        }

                        // Each day flag read from the later header (QSMonday to QSSunday and
                        // QSBankHoliday) that is '1' is set to '1' in the kept header at columns
                        // 29 to 35 and 37. Flags are only ever added, never cleared.
                        var newQsLine = new StringBuilder(_linesQs[stops.Value[i]]);
                        if (qs.QSMonday() == "1") { newQsLine[29] = '1'; }
                        if (qs.QSTuesday() == "1") { newQsLine[30] = '1'; }
                        if (qs.QSWednesday() == "1") { newQsLine[31] = '1'; }
                        if (qs.QSThursday() == "1") { newQsLine[32] = '1'; }
                        if (qs.QSFriday() == "1") { newQsLine[33] = '1'; }
                        if (qs.QSSaturday() == "1") { newQsLine[34] = '1'; }
                        if (qs.QSSunday() == "1") { newQsLine[35] = '1'; }
                        if (qs.QSBankHoliday() == "1") { newQsLine[37] = '1'; }
                        _linesQs[stops.Value[i]] = newQsLine.ToString();
                        // The absorbed header and its body lines are marked "go", so this loop
                        // skips them and the return filter drops them.
                        _linesQs[stops.Value[j]] = "go";

                        for (int k = 1; k < qsiCount; k++)
                        {
                            _linesQs[stops.Value[j] + k] = "go";
                        }
                    }
                }
            }

            return _linesQs.Where(ll => ll.RecordIdentity() != "go").ToList();
        }

        /// <summary>
        /// Normalises column 64 of every QS header to the first letter of a Direction name. Digits
        /// are mapped through NumericDirectionMapper, and anything still unmatched becomes the
        /// first letter of Unknown and is logged.
        /// </summary>
        private void ValidateDirections()
        {
            // patterns holds the upper-cased first letter of each Direction member name.
            var patterns = Enum.GetValues(typeof(Direction)).Cast<Direction>().Select(d => d.ToString().Substring(0, 1).ToUpper()).ToArray();
            for (int i = 0; i < _linesQs.Count; i++)
            {
                // Headers shorter than 65 characters have no direction column and are left
                // unchanged.
                if ((RecordIdentifier)Enum.Parse(typeof(RecordIdentifier), _linesQs[i].RecordIdentity(), true) != RecordIdentifier.QS ||
                    _linesQs[i].Length < 65)
                {
                    continue;
                }
                var direction = _linesQs[i].Substring(64, 1).ToUpper();

                if (NumericDirectionMapper.ContainsKey(direction.ToUpper()))
                {
                    _linesQs[i] = _linesQs[i].ReplaceAtChars(64, NumericDirectionMapper[_linesQs[i].Substring(64, 1)][0]);
                    direction = _linesQs[i].Substring(64, 1).ToUpper();
                }

                if (patterns.Contains(direction))
                {
                    continue;
                }

                // A character that is neither a mapped digit nor the first letter of a Direction
                // name is replaced here.
                _linesQs[i] = _linesQs[i].ReplaceAtChars(64, Enum.GetName(typeof(Direction), Direction.Unknown)[0]);
                _network.AddLog(LogType.RouteDirectionException, "Could not find direction name:" + direction + " ,we map it to unknown direction.");
            }
        }

        /// <summary>
        /// Adds one route direction for each distinct column-64 character across all lines at least
        /// 65 long, whatever their record type. Characters that are not a Direction letter are
        /// added as Unknown's letter.
        /// </summary>
        private void FillDirections()
        {
            var patterns = Enum.GetValues(typeof(Direction)).Cast<Direction>().Select(d => d.ToString().Substring(0, 1).ToUpper()).ToArray();
            var directions = _linesQs.Where(l => l.Length >= 65).Select(l => l.Substring(64, 1)).Distinct().ToList();
            foreach (var direction in directions)
            {
                _network.AddRouteDirection(patterns.Contains(direction.ToUpper()) ? direction.ToUpper() : Enum.GetName(typeof(Direction), Direction.Unknown).Substring(0, 1));
            }
        }

        /// <summary>
        /// Drops QL/QB lines that fail their check, logging each one, then adds a stop for each QL,
        /// passing the QB directly after it or an empty string.
        /// </summary>
        private void FillStops()
        {
            for (int i = 0; i < _linesQL_QB.Count; i++)
            {
                if (_linesQL_QB[i].Check() != CIFProblem.NoProblem)
                {
                    _network.AddLog(LogType.QLGroupStructureException, "The structure of line is not right. Line: " + _linesQL_QB[i]);
                    _linesQL_QB[i] = "Ignore";
                }
            }
            // Same "Ignore" removal as in InitiateQsLines, matching on the lowercase prefix "ig".
            _linesQL_QB = _linesQL_QB.Where(l => l.Substring(0, 2).ToLower() != "ig").ToList();
            for (int i = 0; i < _linesQL_QB.Count; i++)
            {
                if (_linesQL_QB[i].RecordIdentity() != RecordIdentifier.QL.ToString()) continue;
                if (i + 1 < _linesQL_QB.Count && _linesQL_QB[i + 1].RecordIdentity() == RecordIdentifier.QB.ToString())
                {
                    // ++i consumes the QB so it is not visited again. A QB with no QL before it is
                    // skipped by the identity test above.
                    _network.AddStop(_linesQL_QB[i], _linesQL_QB[++i]);
                }
                else
                {
                    _network.AddStop(_linesQL_QB[i], string.Empty);
                }
            }
        }

        /// <summary>
        /// Adds a service for each remaining QS header, named with the LegalName of the first valid
        /// QP whose Code equals the header's QSServiceOperatorId, or an empty name if none matches.
        /// </summary>
        private void FillServices()
        {
            var qps = _lines.Where(l => l.RecordIdentity() == "QP").Select(qp => new QPLine(qp)).Where(l => l.IsValid).ToList();
            foreach (var lineQs in _linesQs.Where(r => r.RecordIdentity() == RecordIdentifier.QS.ToString()))
            {
                var qP = qps.FirstOrDefault(q => q.Code == lineQs.QSServiceOperatorId());
                if (qP != null)
                {
                    _network.AddService(lineQs, qP.LegalName);
                }
                else
                {
                    _network.AddService(lineQs, "");
                }
            }
        }

        /// <summary>
        /// First builds, per service key, a map from header direction letter to header row to that
        /// block's ordered stop locations. A ListPatternFinder then groups the rows of each service
        /// and direction into patterns, and each pattern becomes a route header with numbered stops
        /// plus one trip header with trip times per block.
        /// </summary>
        private void FindJourneysInEachService()
        {
            if (!_network.Services.Any())
            {
                return;
            }
            // Each service's key is its OperatorId plus Number; headers below look up their entry
            // by QSServiceOperatorId plus QSServiceNumber.
            var tripMapper = _network.Services
                               .Select(s => s.OperatorId + s.Number).ToDictionary(id => id, id => new Dictionary<char, Dictionary<int, List<string>>>());
            string serviceKey = string.Empty;
            var patternKey = '1';
            int patternStartRowId = 0;
            for (int i = 0; i < _linesQs.Count; i++)
            {
                RecordIdentifier rT =
                    (RecordIdentifier)Enum.Parse(typeof(RecordIdentifier), _linesQs[i].RecordIdentity(), true);
                if (rT == RecordIdentifier.QS)
                {
                    serviceKey = _linesQs[i].QSServiceOperatorId() + _linesQs[i].QSServiceNumber();
                    patternKey = _linesQs[i].Substring(64, 1)[0];
                    // Creates the direction entry the first time it is seen and keeps the existing
                    // one for later headers.
                    tripMapper[serviceKey][patternKey] = tripMapper[serviceKey].ContainsKey(patternKey)
                        ? tripMapper[serviceKey][patternKey]
                        : new Dictionary<int, List<string>>();
                    patternStartRowId = i;
                    continue;
                }

                switch (rT)
                {
                    case RecordIdentifier.QO:
                        try
                        {
                            // A QO starts the stop list for the current header row. The catch logs
                            // the case where the current service key or direction has no entry.
                            tripMapper[serviceKey][patternKey].Add(patternStartRowId,
                                                                   new List<string>
                                                                   {
                                                                       _linesQs[i].QSStopLocation()
                                                                   });
                        }
                        catch (System.Collections.Generic.KeyNotFoundException ex)
                        {
                            _network.AddLog(LogType.QSGroupStructureException, "Found QO Stop without QS key (Original Exception " + ex.Message + "). Line: " + _linesQs[i]);
                        }
                        break;
                    case RecordIdentifier.QI:
                    case RecordIdentifier.QT:
                        try
                        {
                            // QI and QT lines append their stop to the list that the QO started.
                            tripMapper[serviceKey][patternKey][patternStartRowId].Add(_linesQs[i].QSStopLocation());
                        }
                        catch (System.Collections.Generic.KeyNotFoundException ex)
                        {
                            _network.AddLog(LogType.QSGroupStructureException, "Found QT Stop without QS key (Original Exception " + ex.Message + "). Line: " + _linesQs[i]);
                        }
                        break;
                }
            }

            var patternFinder = new ListPatternFinder();
            var tripMapperCount = tripMapper.Count;
            var tripMapperProgressCounter = 0;
            foreach (var rs in tripMapper)
            {
                // Spreads this loop over progress 45 to 100, one step per service key.
                NotifiyProgress(45 + tripMapperProgressCounter++ * 55 / tripMapperCount);
                foreach (var p in rs.Value)
                {
                    // p.Value maps header rows to stop lists. In the result, ListToPatternMapper
                    // maps each row to a pattern key and Patterns maps each key to its stop
                    // sequence.
                    var result = patternFinder.Find(p.Value, _exactRouteMatching ? TypeOfPatternFinder.Exact : TypeOfPatternFinder.UseMembersAsPattern);
                    foreach (var pattern in result.Patterns)
                    {
                        // The route header is built from the first header row mapped to this
                        // pattern.
                        var routeHeaderId = _network.AddRouteHeader(_linesQs[result.ListToPatternMapper.First(l => l.Value == pattern.Key).Key]);
                        // Route stops are numbered from 1 in pattern order.
                        int stopSequence = 1;
                        pattern.Value.ForEach(s => _network.AddRouteStop(routeHeaderId, s, stopSequence++));
                        foreach (var row in result.ListToPatternMapper.Where(l => l.Value == pattern.Key).Select(l => l.Key))
                        {
                            var tripHeaderId = 0;
                            // Takes the block's lines using the count appended to its header, so
                            // the QS comes first and sets tripHeaderId before any times are added.
                            foreach (var trip in _linesQs.Skip(row).Take(Convert.ToInt16(_linesQs[row].Substring(65, 3))))
                            {
                                RecordIdentifier tD = (RecordIdentifier)Enum.Parse(typeof(RecordIdentifier), trip.RecordIdentity(), true);
                                switch (tD)
                                {
                                    case RecordIdentifier.QS:
                                        // Vehicle type always comes from the block's header
                                        // through PTNetwork.VehicleTypeMapping.
                                        tripHeaderId = _network.AddTripHeader(routeHeaderId, _linesQs[row].QSServiceVehicleType(PTNetwork.VehicleTypeMapping), trip);
                                        break;
                                    case RecordIdentifier.QO:
                                    case RecordIdentifier.QI:
                                    case RecordIdentifier.QT:
                                        _network.AddTripTimes(tripHeaderId, _linesQs[row].QSServiceVehicleType(PTNetwork.VehicleTypeMapping), trip);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            // Links each trip time to the entry after it when both belong to the same trip header.
            // Only neighbouring entries in TripTimes are compared, and an entry with DepartureTime
            // 0 or less, or the last one of a trip, gets no link.
            for (int i = 0; i < _network.TripTimes.Count - 1; i++)
            {
                if (_network.TripTimes[i].DepartureTime <= 0 ||
                    _network.TripTimes[i].TripHeaderId !=
                    _network.TripTimes[i + 1].TripHeaderId) continue;
                _network.TripTimes[i].NextStopArrivalTime = _network.TripTimes[i + 1].ArrivalTime;
                _network.TripTimes[i].NextStopDepartureTime = _network.TripTimes[i + 1].DepartureTime;
                _network.TripTimes[i].NextStopId = _network.TripTimes[i + 1].StopId;
            }
        }

        /// <summary>
        /// Flags hops whose time and distance are implausible, logs each one, and suspends the trip
        /// headers they belong to.
        /// </summary>
        private void ValidityCheck()
        {
            // With no network stops, nothing is checked and no trip is suspended.
            if (!_network.Stops.Any())
            {
                return;
            }

            // Network stops take precedence; existing stops only fill in ids the network lacks.
            var stops = _network.Stops.ToDictionary(s => s.StopId, s => s);
            _existingStops?.ForEach(
                s =>
                {
                    if (!stops.ContainsKey(s.StopId))
                    {
                        stops.Add(s.StopId, s);
                    }
                });

            var toSuspendTripHeaders = new HashSet<int>();
            foreach (var tT in _network.TripTimes)
            {
                // Entries never linked to a next stop are skipped.
                if (tT.NextStopId == 0)
                {
                    continue;
                }
                // TimeHelper converts both times to seconds before they are subtracted.
                var durationInSec = TimeHelper.TimeNumberToSecond(tT.NextStopArrivalTime) - TimeHelper.TimeNumberToSecond(tT.DepartureTime);
                var ds = stops[tT.StopId];
                var de = stops[tT.NextStopId];
                // Hops where either stop lies at (0, 0) are skipped.
                if (ds.HasSameCoordinationWith(new PrivoraPoint(0, 0)) ||
                    de.HasSameCoordinationWith(new PrivoraPoint(0, 0)))
                {
                    continue;
                }

                var distance = Math.Round(de.Distance(ds), 0);
                // A zero-second hop is flagged only when the stops are 5000 or more apart, a
                // distance the log reports in metres.
                if (durationInSec.IsApproximatelyEquals(0))
                {
                    if (!(distance >= 5000))
                    {
                        continue;
                    }
                    if (!toSuspendTripHeaders.Contains(tT.TripHeaderId))
                    {
                        toSuspendTripHeaders.Add(tT.TripHeaderId);
                    }
                    _network.AddLog(LogType.ZeroTimeButLongDistanceException, string.Format("Leave {0} at {1}, arrive at the same time to {2} and distance is {3} meter.", ds.Code, tT.DepartureTime, de.Code, distance));
                }
                else
                {
                    // Distance over seconds, times 3.6, gives km/h when the distance is in metres.
                    // For example, 10000 over 120 s is 83.3 × 3.6 = 300, which is above 250, so
                    // the trip is suspended. A negative duration gives a negative speed and
                    // passes.
                    var speed = Math.Round(distance / durationInSec * 3.6, 0);
                    if (speed <= 250)
                    {
                        continue;
                    }
                    if (!toSuspendTripHeaders.Contains(tT.TripHeaderId))
                    {
                        toSuspendTripHeaders.Add(tT.TripHeaderId);
                    }
                    _network.AddLog(LogType.HighSpeedException, string.Format("Leave {0} at {1}, arrive to {2} at {3} and speed is {4} km/h.", ds.Code, tT.DepartureTime, de.Code, tT.NextStopArrivalTime, speed));
                }
            }

            // A trip header is suspended once, however many of its hops were flagged.
            _network.TripHeaders.Where(th => toSuspendTripHeaders.Contains(th.TripHeaderId))
                    .ToList()
                    .ForEach(th => th.Suspend = true);
        }

        /// <summary>
        /// Reports only when the value changes, keeping Progress and the worker in step.
        /// </summary>
        private void NotifiyProgress(int progress)
        {
            if (Progress == progress)
            {
                return;
            }
            Progress = progress;
            _worker.ReportProgress(progress);
        }

        /// <summary>
        /// Sets Progress to 100 even on failure, logs the message of the innermost exception, and
        /// raises Completed with the network in whatever state it reached.
        /// </summary>
        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            Progress = 100;
            if (args.Error != null)
            {
                Exception ex = args.Error;
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                _network.Logs.Add(new Log(LogType.Default, ex.Message));
            }
            Completed?.Invoke(this, new CIFImporterCompletedArgs(_network, _filePath));
        }

        /// <summary>
        /// Forwards worker progress as an event that carries only the file path; the value itself
        /// is read from Progress.
        /// </summary>
        private void OnWorkerOnProgressChanged(object o, ProgressChangedEventArgs eventArgs)
        {
            ProgressChanged?.Invoke(this, new CIFImporterProgressArgs(_filePath));
        }

        public event EventHandler<CIFImporterCompletedArgs> Completed;

        public event EventHandler<CIFImporterProgressArgs> ProgressChanged;
    }
}
