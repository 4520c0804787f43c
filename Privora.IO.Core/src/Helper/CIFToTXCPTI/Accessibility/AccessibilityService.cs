/*
 * Handles weekly accessibility data kept in a local folder. It downloads a zip, checks that the
 * IF145 and IF156 files are present, copies each to a fixed name at the folder's top level, clears
 * everything else, and reads the two files into typed record lists. Files are found by searching
 * the whole folder tree for a path that contains an indicator string, and the first path returned
 * is used. CheckifValidFileandCopy writes the fixed-name copies that the Import methods can then
 * read.
 */
using Privora.IO.Contract.Model.TXC.Accessibility;
using Privora.IO.Core.Importers.Tabular;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Privora.IO.Core.Helper.CIFToTXCPTI.Accessibility
{
    public class AccessibilityService : BaseService
    {
        /// <summary>
        /// Both indicators must match some file at any depth below the folder. The IF145 search
        /// runs first, and a miss there returns false without looking for IF156. Directory.GetFiles
        /// throws if the folder does not exist.
        /// </summary>
        public static bool CheckAccessibilityFileExistsAfterUnzip(string lastweekaccessibilityfolder, string accessibilityIf145FileIndicator, string accessibilityIf156FileIndicator)
        {
            var file = Directory.GetFiles(lastweekaccessibilityfolder, "*.*", SearchOption.AllDirectories).FirstOrDefault(f => f.Contains(accessibilityIf145FileIndicator));
            if (file == null || !File.Exists(file))
            {
                return false;
            }

            file = Directory.GetFiles(lastweekaccessibilityfolder, "*.*", SearchOption.AllDirectories).FirstOrDefault(f => f.Contains(accessibilityIf156FileIndicator));
            if (file == null || !File.Exists(file))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true as soon as either indicator has no match, and leaves in place any copy
        /// already made. It returns false only after both files are copied and the rest of the
        /// folder is cleared. The target names are joined to the folder, so the copies land at its
        /// top level and overwrite earlier ones.
        /// </summary>
        public static bool CheckifValidFileandCopy(string lastweekaccessibilityfolder, string accessibilityIf145FileIndicator, string accessibilityIf156FileIndicator, string accIF145Filename, string accIF156Filename)
        {
            var file = Directory.GetFiles(lastweekaccessibilityfolder, "*.*", SearchOption.AllDirectories).FirstOrDefault(f => f.Contains(accessibilityIf145FileIndicator));
            accIF145Filename = Path.Combine(lastweekaccessibilityfolder, accIF145Filename);
            if (file != null)
            {
                File.Copy(file, accIF145Filename, true);
            }
            else
            {
                return true;
            }

            file = Directory.GetFiles(lastweekaccessibilityfolder, "*.*", SearchOption.AllDirectories).FirstOrDefault(f => f.Contains(accessibilityIf156FileIndicator));
            accIF156Filename = Path.Combine(lastweekaccessibilityfolder, accIF156Filename);
            if (file != null)
            {
                File.Copy(file, accIF156Filename, true);
            }
            else
            {
                return true;
            }

            // Runs last because it deletes every other top-level file and every subfolder,
            // including the originals just copied from.
            DeleteAllTempFilesDownloaded(lastweekaccessibilityfolder, accIF145Filename, accIF156Filename);

            return false;
        }

        public static void DeleteAccessibilityFilesFromLastWeekAccessibilityFolder(string lastweekaccessibilityfolder, string accessibilityIf145FileIndicator, string accessibilityIf156FileIndicator)
        {
            // Searches the top level only, and matches against the full path rather than just the
            // file name.
            var olddownloadedFiles = Directory.GetFiles(lastweekaccessibilityfolder).Where(f => f.Contains(accessibilityIf145FileIndicator) || f.Contains(accessibilityIf156FileIndicator)).ToList();
            foreach (var file in olddownloadedFiles)
            {
                File.Delete(file);
            }
        }

        public static void DeleteAllTempFilesDownloaded(string lastweekaccessibilityfolder, string accIF145Filename, string accIF156Filename)
        {
            // Except compares whole path strings, so the kept names must be built from the same
            // folder string that GetFiles receives, as the Path.Combine calls in
            // CheckifValidFileandCopy do.
            var allfiles = Directory.GetFiles(lastweekaccessibilityfolder).Except(new[] { accIF145Filename, accIF156Filename });
            foreach (var file in allfiles)
            {
                File.Delete(file);
            }

            foreach (var directory in Directory.GetDirectories(lastweekaccessibilityfolder))
            {
                Directory.Delete(directory, true);
            }
        }

        public static bool DownloadAccessibility(string downloadurl, string tofolderpath, string zipfilename)
        {
            // The check fetches the whole response as text. An unreachable URL or an empty body
            // gives false before any folder is created, while failures in the download itself are
            // not caught here.
            if (!CheckUrl(downloadurl))
            {
                return false;
            }

            CheckandCreateDirectory(tofolderpath);
            var dwphysicalPath = Path.Combine(tofolderpath, zipfilename);
            DownloadFile(downloadurl, dwphysicalPath);
            return true;
        }

        public static List<AccessibilityIF145> ImportIF145File(string accIF145Filename)
        {
            // A missing file gives null rather than an empty list, so callers must test for null.
            if (!File.Exists(accIF145Filename))
            {
                return null;
            }

            var fileimporter = new TextImporter(accIF145Filename, true);
            var dt = fileimporter.GetRows();
            return MapToIF145(dt);
        }

        public static List<AccessibilityIF156> ImportIF156File(string accIF156Filename)
        {
            if (!File.Exists(accIF156Filename))
            {
                return null;
            }

            var fileimporter = new TextImporter(accIF156Filename, true);
            var dt = fileimporter.GetRows();
            return MapToIF156(dt);
        }

        public static List<AccessibilityIF145> MapToIF145(System.Data.DataTable dt)
        {
            // Column names must match the header exactly, spaces included ('Wheelchair Access',
            // 'Assistance Service'). A missing column makes the DataRow indexer throw, and a
            // DBNull cell becomes an empty string through ToString.
            return dt.Rows.Cast<System.Data.DataRow>().Select(row => new AccessibilityIF145
            {
                VehicleMode = row["VehicleMode"].ToString(),
                OperatorCode = row["OperatorCode"].ToString(),
                OperatorName = row["OperatorName"].ToString(),
                ServiceNumber = row["ServiceNumber"].ToString(),
                ServiceDescription = row["ServiceDescription"].ToString(),
                RegistrationNumber = row["RegistrationNumber"].ToString(),
                WheelchairAccess = row["Wheelchair Access"].ToString(),
                HighFloor = row["HighFloor"].ToString(),
                AssistanceService = row["Assistance Service"].ToString(),
                MobilityScooter = row["MobilityScooter"].ToString(),
            }).ToList();
        }

        /// <summary>
        /// The NationalOperatorCode column is stored as LanronorOperatorCode.
        /// </summary>
        public static List<AccessibilityIF156> MapToIF156(System.Data.DataTable dt)
        {
            // Follows the same rules as MapToIF145: exact column names, an empty string for
            // DBNull, and one record per row in table order.
            return dt.Rows.Cast<System.Data.DataRow>().Select(row => new AccessibilityIF156
            {
                VehicleMode = row["VehicleMode"].ToString(),
                LanronorOperatorCode = row["NationalOperatorCode"].ToString(),
                ServiceNumber = row["ServiceNumber"].ToString(),
                WheelchairBooking = row["WheelchairBooking"].ToString(),
                AssistanceServiceBooking = row["AssistanceServiceBooking"].ToString(),
                BookingPhoneNumber = row["BookingPhoneNumber"].ToString(),
                BookingLineURL = row["BookingLineURL"].ToString()
            }).ToList();
        }
    }
}
