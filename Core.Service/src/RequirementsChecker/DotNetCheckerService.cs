using System;
using Core.Contract.RequirementsChecker;
using Microsoft.Win32;

namespace Core.Service.RequirementsChecker
{
    /// <summary>
    /// Checks that .NET Framework 4 (full profile) is installed, as its setup records it in the
    /// registry. Never throws: a failure is reported and gives false.
    /// </summary>
    public class DotNetCheckerService : CheckerService, IDotNetCheckerService
    {
        private const string Net40FullKey = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        public override bool Check()
        {
            try
            {
                CheckerProgress = ReportStarted(1, "Start checking .NET Framework 4...");
                using (var key = Registry.LocalMachine.OpenSubKey(Net40FullKey))
                {
                    if (key?.GetValue("Install") is int install && install == 1)
                    {
                        CheckerProgress = ReportCompleted($".NET Framework {key.GetValue("Version")} is installed.");
                        return true;
                    }
                }

                CheckerProgress = ReportInternalFailureOccurred(".NET Framework 4 is not installed.");
            }
            catch (Exception ex)
            {
                CheckerProgress = ReportException(ex, message: ".NET Framework checking failed.");
            }

            return false;
        }
    }
}
