/*
 * Finds Excel workbooks among the files directly inside a folder, either as a yes/no check or as a
 * list of full paths; subfolders are never searched.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Privora.IO.Core.Helper.TicketMachine
{
    public class FaresHelper
    {
        public static bool ContentIsExcel(string activeFolder)
        {
            // Extensions are lower-cased and matched by substring, so ".XLS", ".xlsx" and ".xlsm"
            // all count; files without an extension give an empty string, which never matches.
            var filesContents= Directory.GetFiles(activeFolder, "*.*",SearchOption.TopDirectoryOnly)
                .Select(f => Path.GetExtension(f)?.ToLower() ?? string.Empty)
                .ToArray();

            return filesContents.Any(f=>f.Contains("xls") || f.Contains("xlsx"));
        }

        public static List<string> GetExcelFiles(string activeFolder)
        {
            return Directory.GetFiles(activeFolder,"*.*",SearchOption.TopDirectoryOnly)
                .Where(f =>
                {
                    // A null extension only comes from a null path, so this guard keeps it out of
                    // the match.
                    var extension = Path.GetExtension(f)?.ToLower();
                    return extension != null && (extension.Contains("xls") || f.Contains("xlsx"));
                })
                .ToList();
        }
    }
}
