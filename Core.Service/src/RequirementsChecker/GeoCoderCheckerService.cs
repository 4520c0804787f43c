using System;
using System.IO;
using Core.Contract.RequirementsChecker;

namespace Core.Service.RequirementsChecker
{
    /// <summary>
    /// Checks that the GeoCoder database is in place: the file
    /// &lt;CommonApplicationData&gt;/Spitfire/GeocoderDatabaseFilePath.txt names a database file that
    /// exists. Never throws: a failure is reported and gives false.
    /// </summary>
    public class GeoCoderCheckerService : CheckerService, IGeoCoderCheckerService
    {
        public override bool Check()
        {
            try
            {
                CheckerProgress = ReportStarted(1, "Start checking GeoCoder database...");
                // For example, with CommonApplicationData at C:\ProgramData this gives
                // C:\ProgramData\Spitfire\GeocoderDatabaseFilePath.txt.
                var configurationPath = Path.Combine(EnvironmentService.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Spitfire", "GeocoderDatabaseFilePath.txt");
                if (FileService.Exists(configurationPath))
                {
                    string databasePath;
                    using (var reader = new StreamReader(FileService.OpenRead(configurationPath)))
                    {
                        // Trim drops a trailing newline or spaces that would otherwise make the
                        // Exists check below fail.
                        databasePath = reader.ReadToEnd().Trim();
                    }

                    if (FileService.Exists(databasePath))
                    {
                        CheckerProgress = ReportCompleted($"GeoCoder database '{databasePath}' is installed.");
                        return true;
                    }
                }

                // Reached when either the configuration file or the database it names is missing.
                CheckerProgress = ReportInternalFailureOccurred("GeoCoder database is not installed.");
            }
            catch (Exception ex)
            {
                CheckerProgress = ReportException(ex, message: "GeoCoder database checking failed.");
            }

            // Both the not-installed path and the exception path end here.
            return false;
        }
    }
}
