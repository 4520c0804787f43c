/*
 * Reads Ticketer fare sheets, each a triangular stage-to-stage matrix whose first fare cell sits
 * at row 1, column 1, into the nested fare tables that BaseReader expects.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Privora.IO.Contract.Exceptions.TicketMachine;
using Privora.IO.Core.Extensions;
using PointMap;
using Privora.IO.Contract;

namespace Privora.IO.Core.Importers.TicketMachine
{
    #region TicketerFareReader
    public class TicketerFareReader : BaseReader
    {
        public TicketerFareReader(string filename, string inboundSheet, string outboundSheet, IEnumerable<string> notFareSheets, HashSet<string> naptanStops)
            : base(filename, inboundSheet, outboundSheet, notFareSheets, naptanStops)
        {
        }

        #region Read
        /// <summary>
        /// For each sheet it reads rows down from the start row until a column-0 cell contains
        /// Service. The origin comes from column 0, and row i reads its cells from the start column
        /// up to the diagonal. Sheets with no accepted row are dropped, and the others have their
        /// zero fares filled by UpdateFares.
        /// </summary>
        protected override Dictionary<string, Dictionary<int, Dictionary<int, int>>> ReadFares(IEnumerable<string> sheets, HashSet<int> validStageIds)
        {

            var fares = new Dictionary<string, Dictionary<int, Dictionary<int, int>>>();
            foreach (var sheet in sheets)
            {
                var faresheet = new Dictionary<int, Dictionary<int, int>>();
                var data = GetRows(sheet, -1);
                // A sheet of one row or less has no room for a fare row, so it is recorded and
                // skipped.
                if (data == null || data.Rows.Count <= 1)
                {
                    Exceptions.Add(new EmptySheetException(FileName, sheet));
                    continue;
                }

                var start = FindFareStartingPoint(data);
                int r = start.Key;
                int c = start.Value;

                for (int i = r; i < data.Rows.Count; i++)
                {
                    var stageIdStr = data.Rows[i][0].ToString();
                    if (stageIdStr.Contains("Service"))
                    {
                        break;
                    }
                    int stageId;
                    // TryParse leaves 0 on failure, so blank or text cells fail the stage check
                    // below.
                    int.TryParse(stageIdStr, out stageId);
                    if (stageId == 0 || !validStageIds.Contains(stageId))
                    {
                        Exceptions.Add(new InvalidStageIdException(Filename, sheet, i, 0, stageIdStr));
                        continue;
                    }
                    // Dictionary.Add throws ArgumentException if the same origin stage appears
                    // twice in column 0.
                    faresheet.Add(stageId, new Dictionary<int, int>());
                    // Row i spans i - r + 1 cells, which makes the matrix triangular, e.g. with r
                    // = c = 1, row 3 reads columns 1 to 3.
                    for (var j = c; j < c + (i - r + 1); j++)
                    {
                        var regex = new Regex(@"(?<=\()\d+(?=\))");
                        // The row index reduces to r + (j - c), the diagonal cell of column j,
                        // which labels that destination. The digits inside parentheses give its
                        // stage id, e.g. with r = c = 1, column 2 takes its label from row 2.
                        stageIdStr = regex.Match(data.Rows[i - (i - r) + (j - c)][j].ToString()).Value;
                        int toStageId;
                        int.TryParse(stageIdStr, out toStageId);
                        if (toStageId == 0 || !validStageIds.Contains(toStageId))
                        {
                            Exceptions.Add(new InvalidStageIdException(Filename, sheet, i - (i - r) + (j - c), j, stageIdStr));
                            continue;
                        }
                        // The diagonal cell is a label and not a fare, so it is stored as 0 for
                        // UpdateFares to fill.
                        if (j == c + (i - r))
                        {
                            faresheet[stageId].Add(toStageId, 0);
                            continue;
                        }

                        var faresheetvalue = data.Rows[i][j].ToString();
                        if (!faresheetvalue.IsNumeric() && stageId != toStageId)
                        {
                            Exceptions.Add(new InvalidCellException(FileName, sheet, "Fare Price - not a number", i, j, faresheetvalue));
                            continue;
                        }
                        if (string.IsNullOrEmpty(faresheetvalue))
                        {
                            Exceptions.Add(new InvalidCellException(FileName, sheet, "Fare Price - Empty Cell", i, j, faresheetvalue));
                            continue;
                        }

                        // Prices are parsed as Int16 and must lie between 0 and 1000. Cells
                        // outside that range are recorded and left out of the table.
                        var price = faresheetvalue.IsNumeric()
                            ? Convert.ToInt16(faresheetvalue)
                            : 0;
                        if (price > 1000)
                        {
                            Exceptions.Add(new InvalidCellException(FileName, sheet, "Fare Price > 1000", i, j, faresheetvalue));
                            continue;
                        }
                        if (price < 0)
                        {
                            Exceptions.Add(new InvalidCellException(FileName, sheet, "Fare Price < 0", i, j, faresheetvalue));
                            continue;
                        }
                        faresheet[stageId].Add(toStageId, price);
                    }
                }
                if (!faresheet.Any()) continue;
                UpdateFares(faresheet);
                // The key is the sheet name with every $ and ' removed, e.g. 'Adult$' becomes
                // Adult.
                fares.Add(sheet.Replace("$", string.Empty).Replace("'", string.Empty), faresheet);
            }
            return fares;
        }

        /// <summary>
        /// The Ticketer layout fixes the first fare cell, so the table is not inspected.
        /// </summary>
        protected override KeyValuePair<int, int> FindFareStartingPoint(DataTable dt)
        {
            return new KeyValuePair<int, int>(1, 1);
        }
        #endregion
    }
    #endregion
}
