/*
 * Parses a CIF timetable text file line by line into a PTNetwork. Each QS header is grouped with
 * the stop lines after it into one journey, and every other record type goes into the network's
 * matching list. After reading, optional passes run in a fixed order: cleanup, master-route
 * search, journey merging, hexadecimal journey ids and QV updates. CalcRunTime links each stop to
 * the one before it and stores the minutes between them. Export hands a finished network to a
 * TransXChange converter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Privora.IO.Contract;
using Privora.IO.Core.Helper.CIFToTXC;
using PointMap.Memory;

namespace Privora.IO.Core.Importers
{
    public class CIFImporter
    {

        private readonly string _path;
        /// <summary>
        /// These commands are handed to the network unchanged after parsing, and the importer
        /// itself never runs them.
        /// </summary>
        private readonly List<Command> _preprocessCommands;

        public CIFImporter(string path, List<Command> preprocessCommands)
        {
            this._path = path;
            this._preprocessCommands = preprocessCommands;
        }

        #region import
        /// <summary>
        /// Opens the file at the stored path and delegates to the reader overload with no date
        /// window. The reader is disposed once parsing and all post-processing passes have
        /// finished.
        /// </summary>
        public PTNetwork Import(string defaultVehicleType = "Coach",
            List<string> operators = null, bool withCleaning = true, bool mergeJourneys = false,
            bool findMasterRoute = false, bool makeJIdUnique = false, bool ignoreBankHolidayOnlyServices = false, bool updateQvs = false, bool cleanQy = true, bool applyPrecendenceRules = true)
        {
            using (StreamReader sr = new StreamReader(_path))
            {
                return Import(sr, defaultVehicleType,
                     operators, withCleaning, mergeJourneys,
                     findMasterRoute, null, null, makeJIdUnique, ignoreBankHolidayOnlyServices, updateQvs, cleanQy, applyPrecendenceRules);
            }
        }

        /// <summary>
        /// Date-window variant that keeps only journeys whose operating period overlaps the window.
        /// It uses cleaning on, Coach as the default vehicle type and no operator list, with
        /// merging and master-route search off.
        /// </summary>
        public PTNetwork Import(DateTime journeyStartDate, DateTime journeyEndDate, bool makeJIdUnique = false, bool ignoreBankHolidayOnlyServices = false, bool updateQvs = false, bool cleanQy = true)
        {
            using (StreamReader sr = new StreamReader(_path))
            {
                return Import(sr, "Coach",
                    null, true, false,
                    false, journeyStartDate, journeyEndDate, makeJIdUnique, ignoreBankHolidayOnlyServices, updateQvs, cleanQy);
            }
        }

        /// <summary>
        /// Reads the stream to its end and returns the filled network. The flags choose which
        /// post-processing passes run after parsing.
        /// </summary>
        public PTNetwork Import(StreamReader reader, string defaultVehicleType = "Coach",
            List<string> operators = null, bool withCleaning = true, bool mergeJourneys = false,
            bool findMasterRoute = false, DateTime? journeyStartDate = null, DateTime? journeyEndDate = null, bool makeJIdUnique = false,
            bool ignoreBankHolidayOnlyServices = false, bool updateQvs = false, bool cleanQy = true, bool applyPrecendenceRules = true)
        {
            // The network is created through the virtual factory so a subclass can supply its own
            // PTNetwork type.
            PTNetwork network = CreatePTNetwork();
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                try
                {
                    var baseLine = new BaseLine(line);
                    // Lines the network flags for a length problem are skipped entirely and never
                    // reach the switch.
                    if (network.ReportLengthProblems(baseLine.Type, line))
                    {
                        continue;
                    }
                    switch (baseLine.Type)
                    {
                        case CIFLineType.QS:

                            // The id is one more than the number of journeys already kept. A
                            // journey dropped by the date window therefore leaves its id free for
                            // the next one.
                            var qsVehicle = new QsVehicleJourney { Id = network.Journeys.Count + 1 };

                            qsVehicle.AddLine(line);

                            BaseQSStop privStop = null;

                            // Consumes stop lines until a QT closes the journey or the stream
                            // ends. Lines outside the QS family are read and dropped here, so they
                            // never reach the top-level switch.
                            while ((line = reader.ReadLine()) != null)
                            {
                                var stop = network.CreateLine(line);

                                if (stop.TypeFamily == CIFLineTypeFamily.QS)
                                {
                                    // A second QS before any QT means the current journey was
                                    // incomplete. That journey is reported and discarded, and a
                                    // fresh journey starts from this header.
                                    if (stop.Type == CIFLineType.QS)
                                    {
                                        // Report error for new qs line
                                        network.ReportIncompleteQsProblems(stop.Type, line);

                                        qsVehicle = new QsVehicleJourney { Id = network.Journeys.Count + 1 };
                                        privStop = null;

                                        qsVehicle.AddLine(line);

                                        // The line after the new header becomes the journey's
                                        // first stop.
                                        if ((line = reader.ReadLine()) != null)
                                        {
                                            stop = network.CreateLine(line);
                                        }
                                    }
                                    qsVehicle.AddLine(stop);
                                    // Run time is computed only from the second stop on, pairing
                                    // each stop with the one added just before it.
                                    if (privStop != null)
                                    {
                                        CalcRunTime(privStop, qsVehicle.Stops.LastOrDefault());
                                    }

                                    privStop = qsVehicle.Stops.LastOrDefault();

                                    // QT is the terminating record. A stream that ends without one
                                    // still keeps the partial journey, which then goes through the
                                    // date check below.
                                    if (stop.Type == CIFLineType.QT)
                                    {
                                        break;
                                    }
                                }
                            }

                            // Overlap test between the journey's operating period and the window.
                            // A journey is kept when it starts on or before the window's end and
                            // ends on or after its start, so one running weeks 1 to 10 is kept for
                            // a window of weeks 8 to 12. Both bounds must be given; with only one,
                            // no filter applies.
                            if (journeyStartDate.HasValue && journeyEndDate.HasValue)
                            {
                                var queryMet = qsVehicle.Header.StartDateOfOperation <= journeyEndDate;
                                if (queryMet)
                                {
                                    queryMet = qsVehicle.Header.EndDateOfOperation >= journeyStartDate;
                                    if (queryMet)
                                    {
                                        network.Journeys.Add(qsVehicle);
                                    }
                                }
                            }
                            else
                            {
                                network.Journeys.Add(qsVehicle);
                            }

                            break;

                        case CIFLineType.QD:
                            // Record types are converted by the network's factory and cast with
                            // as, so a line whose object is not the expected class is added as
                            // null.
                            network.QDLines.Add(network.CreateLine(line) as QDLine);
                            break;

                        case CIFLineType.QY:
                            network.QYLines.Add(network.CreateLine(line) as QYLine);
                            break;

                        case CIFLineType.QX:
                            network.QXLines.Add(network.CreateLine(line) as QXLine);
                            break;

                        case CIFLineType.QG:
                            network.QGLines.Add(network.CreateLine(line) as QGLine);
                            break;

                        case CIFLineType.QJ:
                            network.QJLines.Add(network.CreateLine(line) as QJLine);
                            break;

                        case CIFLineType.QW:
                            network.QWLines.Add(network.CreateLine(line) as QWLine);
                            break;

                        case CIFLineType.QC:
                            network.QCLines.Add(network.CreateLine(line) as QCLine);
                            break;

                        case CIFLineType.QL:
                            // A QL record spans two physical lines, so the next line is read here
                            // and grouped with it.
                            var newqlg = new QLGroup();
                            newqlg.AddLine(line);
                            newqlg.AddLine(reader.ReadLine());
                            network.QLGroups.Add(newqlg);
                            break;

                        case CIFLineType.QV:
                            network.QVLines.Add(network.CreateLine(line) as QVLine);
                            break;

                        case CIFLineType.AT:
                            // Only one AT line is kept, and a later one replaces the earlier.
                            network.ATCOLine = new ATCOLine(line);
                            break;

                        case CIFLineType.QP:
                            network.QPLines.Add(network.CreateLine(line) as QPLine);
                            break;

                        case CIFLineType.ZS:
                            network.ZSLines.Add(network.CreateLine(line) as ZSLine);
                            break;

                        case CIFLineType.ZT:
                            network.ZTLines.Add(network.CreateLine(line) as ZTLine);
                            break;

                        default:
                            network.UnknownLines.Add(network.CreateLine(line));
                            break;

                    }
                }
                catch
                {
                    // Any parsing failure is rethrown as a plain Exception whose message is the
                    // line most recently read. Inside a QS block that may be a stop line rather
                    // than the header.
                    throw new Exception(line);
                }

                // Trims the process working set every 10,000 kept journeys. The check runs after
                // each top-level record, so it repeats while the count stays at such a multiple.
                if (network.Journeys.Any() && network.Journeys.Count % 10000 == 0)
                {
                    Memory.ReEvaluateWorkingSet();
                }
            }

            network.PreprocessCommands = this._preprocessCommands;

            if (withCleaning)
            {
                network.CleanUp(defaultVehicleType, operators, false, ignoreBankHolidayOnlyServices, cleanQy, applyPrecendenceRules);
            }

            if (findMasterRoute)
            {
                network.FindMasterRoute();
            }

            if (mergeJourneys)
            {
                network.MergeJourneys();
            }

            if (makeJIdUnique)
            {
                // Journey ids become the Item1 value in upper-case hexadecimal, so 255 becomes FF.
                network.MakeUniqueIds(s => s.Item1.ToString("X"), false);
            }

            if (updateQvs)
            {
                network.UpdateByQvLines(defaultVehicleType);
            }

            return network;
        }
        #endregion

        /// <summary>
        /// Returns an empty TransXChange rather than null when the converter reports that the
        /// network cannot be converted.
        /// </summary>
        public TransXChange Export(PTNetwork ptNetwork)
        {
            var converter = new Converter(ptNetwork);
            if (!converter.CanConvert())
            {
                return new TransXChange();
            }
            return converter.Convert();
        }
        public virtual PTNetwork CreatePTNetwork()
        {
            return new PTNetwork();
        }

        #region Protected Methods1

        /// <summary>
        /// Fills currStop's previous-stop fields from privStop and sets its RunTime in whole
        /// minutes from privStop's time to currStop's. Only QO or QI as the previous stop, with QI
        /// or QT as the current stop, set a run time. Other pairs leave RunTime as it was, apart
        /// from the wrap at the end.
        /// </summary>
        public static void CalcRunTime(BaseQSStop privStop, BaseQSStop currStop)
        {
            currStop.PrivStopLocation = privStop.Location;
            // A QO origin counts as pick-up and any other non-QI stop as set-down; a QI stop keeps
            // its own flag.
            currStop.PrivStopActivityFlag = privStop is QILine ? (privStop as QILine).ActivityFlag : privStop is QOLine ? CIFActivity.P : CIFActivity.S;
            currStop.PrivStopTimingPointIndicator = privStop.TimingPointIndicator;
            switch (privStop.Type)
            {

                case CIFLineType.QO:
                    switch (currStop.Type)
                    {

                        case CIFLineType.QI:

                            var qi = (QILine)currStop;
                            var activeTime = qi.PublishedArrivalTime;

                            // A set-down-only stop whose arrival is 00:00 is timed by its
                            // departure time instead.
                            if (qi.ActivityFlag == CIFActivity.S)
                            {
                                if (qi.PublishedArrivalTime.Hour == 0 && qi.PublishedArrivalTime.Minute == 0)
                                {
                                    activeTime = qi.PublishedDepartureTime;
                                }
                            }
                            // Minutes come from the hour and minute parts of the difference, so
                            // seconds are dropped. For 08:15 to 09:40 that is 1*60 + 25 = 85.
                            currStop.RunTime = activeTime.Subtract((privStop as QOLine).PublishedDepartureTime).Hours * 60;
                            currStop.RunTime += (activeTime.Subtract((privStop as QOLine).PublishedDepartureTime).Minutes);

                            break;

                        case CIFLineType.QT:
                            currStop.RunTime = (currStop as QTLine).PublishedArrivalTime.Subtract((privStop as QOLine).PublishedDepartureTime).Hours * 60;
                            currStop.RunTime += ((currStop as QTLine).PublishedArrivalTime.Subtract((privStop as QOLine).PublishedDepartureTime).Minutes);

                            break;
                    }
                    break;

                case CIFLineType.QI:
                    var priQi = (QILine)privStop;
                    var priActiveTime = priQi.PublishedDepartureTime;
                    // Mirror of the current-stop rule: a pick-up-only previous stop whose
                    // departure is 00:00 is timed from its arrival.
                    if (priQi.ActivityFlag == CIFActivity.P)
                    {
                        if (priQi.PublishedDepartureTime.Hour == 0 && priQi.PublishedDepartureTime.Minute == 0)
                        {
                            priActiveTime = priQi.PublishedArrivalTime;
                        }
                    }

                    switch (currStop.Type)
                    {

                        case CIFLineType.QI:

                            var qi = (QILine)currStop;
                            var activeTime = qi.PublishedArrivalTime;

                            if (qi.ActivityFlag == CIFActivity.S)
                            {
                                if (qi.PublishedArrivalTime.Hour == 0 && qi.PublishedArrivalTime.Minute == 0)
                                {
                                    activeTime = qi.PublishedDepartureTime;
                                }
                            }

                            currStop.RunTime = (activeTime.Subtract(priActiveTime).Hours * 60) + (activeTime.Subtract(priActiveTime).Minutes);
                            break;

                        case CIFLineType.QT:

                            currStop.RunTime = ((currStop as QTLine).PublishedArrivalTime.Subtract(priActiveTime).Hours * 60) + ((currStop as QTLine).PublishedArrivalTime.Subtract(priActiveTime).Minutes);

                            break;
                    }

                    break;
            }

            // A result below -480 is treated as a pass over midnight, and a day's 1440 minutes are
            // added. Departing 23:55 and arriving 00:05 gives a difference of -23:50, so -1380 -
            // 50 = -1430, then -1430 + 1440 = 10.
            currStop.RunTime = currStop.RunTime < -480 ? currStop.RunTime + 1440 : currStop.RunTime;


        }
        #endregion

    }
}
