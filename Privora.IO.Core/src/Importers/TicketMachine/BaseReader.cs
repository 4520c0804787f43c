/*
 * Reads one ticket-machine workbook into a Service: outbound and inbound stops from two named
 * sheets, then one fare table per remaining sheet. Problems are gathered in Exceptions instead of
 * being thrown. ReadFareData drives the order of work: CanRead checks the sheets, outbound stops
 * are read before inbound so inbound rows can be checked against them, the stage ids of both lists
 * limit which stages ReadFares accepts, and a final pass drops stops whose stage has no fare.
 * Subclasses supply ReadFares and FindFareStartingPoint for their matrix layout.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Privora.IO.Contract;
using Privora.IO.Core.Importers.Tabular;
using System.IO;
using Privora.IO.Contract.Exceptions.TicketMachine;
using Privora.IO.Contract.Model.TicketMachine;
using Privora.IO.Core.Extensions;
using PointMap;
using Service = Privora.IO.Contract.Model.TicketMachine.Service;

namespace Privora.IO.Core.Importers.TicketMachine
{
    public abstract class BaseReader : ExcelImporter
    {
        #region Properties
        /// <summary>
        /// Each validation problem is appended here, and no code here clears the list, so it grows
        /// across calls.
        /// </summary>
        public List<BaseException> Exceptions;
        protected readonly string FileName;
        protected List<string> Sheets;
        protected HashSet<string> NaptanStops;
        protected string InboundSheet;
        protected string OutboundSheet;
        protected IEnumerable<string> NotFareSheets;

        #endregion
        /// <summary>
        /// Throws FileNotFoundException before anything else is set. The sheet names are read once
        /// here and reused by every later check.
        /// </summary>
        protected BaseReader(string filename, string inboundSheet, string outboundSheet, IEnumerable<string> notFareSheets, HashSet<string> naptanStops)
            : base(filename, false, AccessReaderEngine.UseOLEDB)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException(filename);
            }
            FileName = filename;
            Sheets = GetDataHoldersNames();
            Exceptions = new List<BaseException>();
            InboundSheet = inboundSheet;
            OutboundSheet = outboundSheet;
            // Select is deferred, so the lowercasing runs again each time NotFareSheets is
            // enumerated.
            NotFareSheets = notFareSheets.Select(n => n.ToLower());
            NaptanStops = naptanStops;
        }

        /// <summary>
        /// Returns null when CanRead fails, with the reasons left in Exceptions. A returned Service
        /// may still have skipped rows, and those are recorded there too.
        /// </summary>
        public virtual Service ReadFareData()
        {
            if (!CanRead())
            {
                return null;
            }

            // The service takes the file name without its extension, e.g. Route12.xls gives
            // Route12. Sheets are matched by substring, so a missing sheet gives null and
            // ReadStops returns an empty list.
            var service = new Service(Path.GetFileNameWithoutExtension(FileName))
            {
                OutboundStops = ReadStops(Sheets.FirstOrDefault(c => c.Contains(OutboundSheet)), 0, 22, 15)
            };

            // Inbound is read second and gets the outbound list, so a NaPTAN code that has
            // different stage ids on the two sheets is rejected on the inbound side.
            service.InboundStops = ReadStops(Sheets.FirstOrDefault(c => c.Contains(InboundSheet)), 0, 22, 15, service.OutboundStops);

            var stages = service.OutboundStops.Union(service.InboundStops).Select(s => s.StageId).Distinct();
            // Both sides are lowercased, e.g. with notes excluded, sheets Notes$ and Route notes
            // are both skipped.
            var faresheets = Sheets.Where(n => !NotFareSheets.Contains(n.ToLower()) && !NotFareSheets.Any(nf => n.ToLower().Contains(nf)));
            service.Fares = ReadFares(faresheets, new HashSet<int>(stages));
            // Runs last because it needs the finished fare tables to know which stages have
            // prices.
            ValidateStageIdsInboundOutboundStops(service);
            return service;
        }

        #region Read

        /// <summary>
        /// Only a missing outbound sheet or a lack of fare sheets makes the file unreadable. A
        /// missing inbound sheet is recorded, but reading goes on with an empty inbound list.
        /// </summary>
        public virtual bool CanRead()
        {
            bool readable = true;
            if (!Sheets.Any(s => s.Contains(this.InboundSheet)))
            {
                Exceptions.Add(new WorksheetDoesNotExistException(FileName, InboundSheet));
            }
            if (!Sheets.Any(s => s.Contains(this.OutboundSheet)))
            {
                Exceptions.Add(new WorksheetDoesNotExistException(FileName, OutboundSheet));
                readable = false;
            }
            // Here the names are compared as stored, with no substring test, against the
            // lowercased exclusions.
            if (!Sheets.Where(n => !NotFareSheets.Contains(n)).Any())
            {
                Exceptions.Add(new WorksheetDoesNotExistException(FileName, "Fares"));
                readable = false;
            }
            return readable;
        }

        /// <summary>
        /// Reads one stop per row from the given column indexes. Rows with no name, no NaPTAN code,
        /// an unusable first stage or a conflicting stage are recorded and skipped. A code that is
        /// missing from NaptanStops is recorded, but the stop is still kept.
        /// </summary>
        protected virtual List<Stop> ReadStops(string sheet, int nameIndex, int naptanIndex, int stageIndex, List<Stop> outboundsStops = null)
        {
            var stops = new List<Stop>();
            if (string.IsNullOrEmpty(sheet))
            {
                return stops;
            }
            using (var data = this.GetRows(sheet, -1))
            {
                if (data == null)
                {
                    Exceptions.Add(new EmptySheetException(FileName, sheet));
                    return stops;
                }
                int count = data.Rows.Count;
                for (var i = 0; i < count; i++)
                {

                    if (string.IsNullOrEmpty(data.Rows[i][nameIndex].ToString()))
                    {
                        Exceptions.Add(new InvalidCellException(FileName, sheet, "Name", i, nameIndex, data.Rows[i][nameIndex].ToString()));
                        continue;
                    }

                    if (string.IsNullOrEmpty(data.Rows[i][naptanIndex].ToString())) ////Check OutBound and InBound stop Naptan Id 
                    {
                        Exceptions.Add(new InvalidNaptanCodeException(FileName, sheet, i, naptanIndex, data.Rows[i][naptanIndex].ToString()));
                        continue;
                    }


                    if (!NaptanStops.Contains(data.Rows[i][naptanIndex].ToString()))
                    {
                        Exceptions.Add(new InvalidNaptanCodeException(FileName, sheet, i, naptanIndex, data.Rows[i][naptanIndex].ToString()));
                    }

                    // A blank or non-numeric stage inherits the stage of the row above, e.g. 3,
                    // blank, blank gives 3, 3, 3. Row 0 has nothing to inherit from, so it is
                    // recorded and skipped.
                    if (string.IsNullOrEmpty(data.Rows[i][stageIndex].ToString()) || !data.Rows[i][stageIndex].ToString().IsNumeric())
                    {
                        if (i == 0)
                        {
                            Exceptions.Add(new InvalidCellException(FileName, sheet, "stage Id", i, stageIndex, data.Rows[i][stageIndex].ToString()));
                            continue;
                        }
                        data.Rows[i][stageIndex] = data.Rows[i - 1][stageIndex];
                    }
                    // A code already read on this sheet with a different stage counts as a
                    // duplicate. The same code with the same stage passes and is added again.
                    if ((from farestage in stops.Where(farestage => farestage.NaptanCode == data.Rows[i][naptanIndex].ToString())
                         let stageid = data.Rows[i][stageIndex].ToString().IsNumeric() ? Convert.ToInt16(data.Rows[i][stageIndex].ToString()) : 0
                         where farestage.StageId != stageid
                         select farestage).Any())
                    {
                        Exceptions.Add(new DuplicateNaptanCodeException(FileName, sheet, i, naptanIndex, data.Rows[i][naptanIndex].ToString()));
                        continue;
                    }

                    if (outboundsStops != null)
                    {
                        if ((from farestage in outboundsStops.Where(farestage => farestage.NaptanCode == data.Rows[i][naptanIndex].ToString())
                             let stageid = data.Rows[i][stageIndex].ToString().IsNumeric() ? Convert.ToInt16(data.Rows[i][stageIndex].ToString()) : 0
                             where farestage.StageId != stageid
                             select farestage).Any())
                        {
                            Exceptions.Add(new DuplicateNaptanCodeException(FileName, sheet, i, naptanIndex, data.Rows[i][naptanIndex].ToString()));
                            continue;
                        }
                    }

                    // Stage ids are parsed as Int16, so a stage above 32767 makes Convert throw
                    // OverflowException.
                    stops.Add(new Stop
                    {
                        Name = data.Rows[i][nameIndex].ToString(),
                        NaptanCode = data.Rows[i][naptanIndex].ToString(),
                        StageId = data.Rows[i][stageIndex].ToString().IsNumeric() ? Convert.ToInt16(data.Rows[i][stageIndex].ToString()) : 0
                    });

                }
                return stops;
            }
        }

        /// <summary>
        /// Returns, for each fare sheet name, a map from origin stage to destination stage to fare.
        /// The readers here accept only stage ids found in validStageIdss.
        /// </summary>
        protected abstract Dictionary<string, Dictionary<int, Dictionary<int, int>>> ReadFares(IEnumerable<string> sheets, HashSet<int> validStageIdss);

        /// <summary>
        /// Replaces each zero fare, including the zero stored for a stage to itself, with the
        /// smallest non-zero fare in the same table, which is held in maxCost. E.g. 0, 150, 120
        /// becomes 120, 150, 120. If the table has no non-zero fare, Min gets an empty sequence and
        /// throws InvalidOperationException.
        /// </summary>
        protected virtual void UpdateFares(Dictionary<int, Dictionary<int, int>> fares)
        {
            var maxCost = fares.Values.SelectMany(stagefare => stagefare.Values).Distinct().ToList().Where(p => p != 0).Min();
            foreach (var stagefare in fares.Values)
            {
                for (var i = 0; i < stagefare.Count; i++)
                {
                    if (stagefare[stagefare.Keys.ElementAt(i)] == 0)
                    {
                        stagefare[stagefare.Keys.ElementAt(i)] = maxCost;
                    }
                }
            }
        }

        /// <summary>
        /// Gathers every stage id used in any fare table, as origin or destination. It then removes
        /// each inbound and outbound stop whose stage is absent and records one
        /// MissingStageIdException per removed stop.
        /// </summary>
        protected virtual void ValidateStageIdsInboundOutboundStops(Service service)
        {
            var faresstageids = new List<int>();
            foreach (var stages in service.Fares.Select(fare => fare.Value))
            {
                foreach (var key in stages.Keys.Where(key => !faresstageids.Contains(key)))
                {
                    faresstageids.Add(key);
                }
                    
                foreach (var stageid in stages.Values.SelectMany(farewithStageId => farewithStageId.Keys, (farewithStageId, stageid) => new
                {
                    farewithStageId,
                    stageid
                }).Where(a => !faresstageids.Contains(a.stageid)).Select(a => a.stageid))
                {
                    faresstageids.Add(stageid);
                }
            }

            for (var i = 0; i < service.InboundStops.Count; i++)
            {
                var instop = service.InboundStops[i];
                if (faresstageids.Contains(instop.StageId)) continue;
                Exceptions.Add(new MissingStageIdException(Filename, InboundSheet));
                service.InboundStops.RemoveAt(i);
                // Stepping back after RemoveAt keeps the stop that moved into slot i from being
                // skipped.
                i--;
            }
            for (var i = 0; i < service.OutboundStops.Count; i++)
            {
                var outstop = service.OutboundStops[i];
                if (faresstageids.Contains(outstop.StageId)) continue;
                Exceptions.Add(new MissingStageIdException(Filename, OutboundSheet));
                service.OutboundStops.RemoveAt(i);
                i--;
            }
        }

        /// <summary>
        /// Key is the row and Value the column of the first fare cell. ReadFares takes that row as
        /// the first origin row and that column as the first destination.
        /// </summary>
        protected abstract KeyValuePair<int, int> FindFareStartingPoint(DataTable dt);

        #endregion
    }
}
