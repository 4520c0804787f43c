/*
 * Reads VixErg fare sheets into BaseReader's nested fare tables, finding the triangular matrix
 * from a cell that reads exactly Stage instead of a fixed position. Fares go through the same
 * triangular walk and price checks as in the Ticketer reader. The differences are that every row
 * is scanned to the end and each destination stage id is the first run of digits in its label.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Privora.IO.Contract.Exceptions.TicketMachine;
using Privora.IO.Contract;
using Privora.IO.Core.Extensions;
using PointMap;



namespace Privora.IO.Core.Importers.TicketMachine
{

    #region VixErgFareReader
    public class VixErgFareReader : BaseReader
    {
        public VixErgFareReader(string filename, string inboundSheet, string outboundSheet, IEnumerable<string> notFareSheets, HashSet<string> naptanStops)
            : base(filename, inboundSheet, outboundSheet, notFareSheets, naptanStops)
        {
        }

        #region Read
        /// <summary>
        /// Every row from the start row to the last is treated as an origin row. A row whose
        /// column-0 stage is invalid is recorded and skipped, and the rest of the sheet is still
        /// read.
        /// </summary>
        protected override Dictionary<string, Dictionary<int, Dictionary<int, int>>> ReadFares(IEnumerable<string> sheets, HashSet<int> validStageIds)
        {
            var fares = new Dictionary<string, Dictionary<int, Dictionary<int, int>>>();
            foreach (var sheet in sheets)
            {
                var faresheet = new Dictionary<int, Dictionary<int, int>>();
                var data = GetRows(sheet, -1);
                if (data == null || data.Rows.Count <= 1)
                {
                    Exceptions.Add(new EmptySheetException(FileName, sheet));
                    continue;
                }

                // If no Stage cell is found the start is (0, 0), so reading begins at the top-left
                // cell.
                var start = FindFareStartingPoint(data);
                int r = start.Key;
                int c = start.Value;


                for (int i = r; i < data.Rows.Count; i++)
                {
                    var stageIdStr = data.Rows[i][0].ToString();
                    int stageId;
                    // Origin stages always come from column 0, whatever column Stage was found in.
                    int.TryParse(stageIdStr, out stageId);


                    if (stageId == 0 || !validStageIds.Contains(stageId))
                    {
                        Exceptions.Add(new InvalidStageIdException(Filename, sheet, i, 0, stageIdStr));
                        continue;
                    }
                    faresheet.Add(stageId, new Dictionary<int, int>());
                    // Column j runs from c to the diagonal c + (i - r), e.g. with start (3, 2),
                    // row 5 reads columns 2, 3 and 4.
                    for (var j = c; j < c + (i - r + 1); j++)
                    {

                        var regex = new Regex(@"\d+");
                        // The label row is r + (j - c), e.g. with start (3, 2), column 4 takes its
                        // label from row 5. Only the first digit run counts, so a label such as
                        // Stage 12 gives 12.
                        stageIdStr = regex.Match(data.Rows[i - (i - r) + (j - c)][j].ToString()).Value;
                        int toStageId;
                        int.TryParse(stageIdStr, out toStageId);
                        if (toStageId == 0 || !validStageIds.Contains(toStageId))
                        {
                            Exceptions.Add(new InvalidStageIdException(Filename, sheet, i - (i - r) + (j - c), j, stageIdStr));
                            continue;
                        }
                        // The diagonal cell is this row's own stage label, so it is stored as fare
                        // 0 for UpdateFares to fill.
                        if (j == c + (i - r))
                        {
                            faresheet[stageId].Add(toStageId, 0);
                            continue;
                        }

                        var faresheetvalue = data.Rows[i][j].ToString();
                        // Off-diagonal cells must be numeric unless the destination equals the
                        // origin. A non-empty text cell of that kind passes on as price 0.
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

                        var price = faresheetvalue.IsNumeric()
                            ? Convert.ToInt16(faresheetvalue)
                            : 0;
                        // An accepted price lies between 0 and 1000 inclusive.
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
                // As in the Ticketer reader, the key is the sheet name with every $ and ' removed.
                fares.Add(sheet.Replace("$", string.Empty).Replace("'", string.Empty), faresheet);
            }
            return fares;
        }

        /// <summary>
        /// Scans row by row, left to right, for the first cell equal to Stage, with case counting.
        /// The matrix starts one row below that cell and two columns to its right, e.g. Stage at
        /// row 2, column 0 gives (3, 2).
        /// </summary>
        protected override KeyValuePair<int, int> FindFareStartingPoint(DataTable dt)
        {
            var startrow = 0;
            var startcolumn = 0;
            for (int row = 0; row < dt.Rows.Count; row++)
            {
                for (int col = 0; col < dt.Columns.Count; col++)
                {
                    if (dt.Rows[row][col].ToString() == "Stage")
                    {
                        startrow = row + 1;
                        startcolumn = col + 2;
                        break;
                    }
                }
                // A match sets the row to at least 1 and the column to at least 2, so this ends
                // the outer loop right after the first match.
                if (startrow != 0 && startcolumn != 0)
                {
                    break;
                }
            }

            return new KeyValuePair<int, int>(startrow, startcolumn);
        }
        #endregion
    }
    #endregion
}
