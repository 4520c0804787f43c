using System;
using Core.Contract.RequirementsChecker;
using Microsoft.Win32;

namespace Core.Service.RequirementsChecker
{
    /// <summary>
    /// Checks that the Access Database Engine's OLE DB provider is registered for this process's
    /// bitness. Never throws: a failure is reported and gives false.
    /// </summary>
    public class AccessConnectivityCheckerService : CheckerService, IAccessConnectivityCheckerService
    {
        private const string AceOleDbProvider = "Microsoft.ACE.OLEDB.12.0";

        public override bool Check()
        {
            try
            {
                CheckerProgress = ReportStarted(1, "Start checking Access Connectivity Engine...");
                using (var key = Registry.ClassesRoot.OpenSubKey(AceOleDbProvider))
                {
                    if (key != null)
                    {
                        CheckerProgress = ReportCompleted($"'{AceOleDbProvider}' is installed.");
                        return true;
                    }
                }

                CheckerProgress = ReportInternalFailureOccurred($"'{AceOleDbProvider}' is not installed.");
            }
            catch (Exception ex)
            {
                CheckerProgress = ReportException(ex, message: "Access Connectivity Engine checking failed.");
            }

            return false;
        }
    }
}
