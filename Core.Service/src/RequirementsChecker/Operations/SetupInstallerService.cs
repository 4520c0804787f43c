using Core.Common;
using Core.Contract.RequirementsChecker.Operations;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Core.Service.RequirementsChecker.Operations
{
    /// <summary>
    /// Runs an installer process and translates its exit code into text. Like downloads, it reports
    /// through the result rather than throwing.
    /// </summary>
    public class SetupInstallerService : OperationBase, ISetupInstallerService
    {
        /// <summary>
        /// A non-zero exit code is still reported through ReportCompleted. Only the message wording
        /// ("completed" or "failed") tells success from failure.
        /// </summary>
        public virtual async Task<SetupInstallerResult> InstallAsync(SetupInstallerInput input, CancellationToken token)
        {
            History.Clear();
            SetupInstallerResult result = new SetupInstallerResult(input,
                ReportStarted(1, "Start installing setup..."));
            var validationResults = EnsureInputBeValid(input, new SetupInstallerInputValidator());
            if (validationResults.IsValid)
            {
                result.Input = input;
                try
                {
                    // The whole process setup lives in input.ProcessStartInfo, so file name,
                    // arguments and elevation all come from the caller.
                    using (Process process = new Process())
                    {
                        process.StartInfo = input.ProcessStartInfo;
                        process.Start();
                        // Waiting is tied to the token. Any exception from starting or waiting,
                        // including one raised by cancellation, is caught below and reported as an
                        // exception.
                        await process.WaitForExitAsync(token);
                        // The raw code is kept in the message alongside its text, for example
                        // "failed with exit code 1603 (Fatal error during installation.)".
                        var exitCode = ParseProcessExitCode(process.ExitCode);
                        // Codes 3010 and 1641 are non-zero, but they are reported with "completed"
                        // wording because their text describes a reboot rather than an error.
                        result.Progress = ReportCompleted(process.ExitCode == 0 || process.ExitCode == 3010 || process.ExitCode == 1641 ?
                            $"{input.Category} installation completed with exit code {process.ExitCode} ({exitCode})" :
                            $"{input.Category} installation failed with exit code {process.ExitCode} ({exitCode})");
                        return result;
                    }
                }
                catch (Exception e)
                {
                    result.Progress = token.IsCancellationRequested ? ReportCancellationRequested() : ReportException(e);
                    return result;
                }
            }
            else
            {
                result.Progress = ReportInvalidInput(validationResults);
            }
            return result;
        }

        /// <summary>
        /// Maps Windows Installer exit codes to readable text. Any code not listed, such as 1617,
        /// returns "Unknown Error", so the numeric code in the caller's message is the only clue in
        /// that case.
        /// </summary>
        protected string ParseProcessExitCode(int exitCode)
        {
            switch (exitCode)
            {
                case 0: // The action completed successfully.
                    return "Action completed successfully.";

                case 13: //The data is invalid.
                    return "The data is invalid.";

                case 87: // One of the parameters was invalid.
                    return "One of the parameters was invalid.";

                // This case's text covers platform availability. Unlike the neighbouring cases it
                // has no inline summary.
                case 120:
                    return "This function is not available for this platform. It is only available on Windows 2000 and Windows XP with Window Installer version 2.0.";

                case 1259: // If Windows Installer determines a product may be incompatible with the current operating system, it displays a dialog informing the user and asking whether to try to install anyway. This error code is returned if the user chooses not to try the installation.
                    return "This error code only occurs when using Windows Installer version 2.0 and Windows XP or later. If Windows Installer determines a product may be incompatible with the current operating system, it displays a dialog informing the user and asking whether to try to install anyway. This error code is returned if the user chooses not to try the installation.";

                case 1601: // The Windows Installer service could not be accessed. This can occur if the Windows Installer is not correctly installed. Contact your support personnel for assistance.
                    return "The Windows Installer service could not be accessed. Contact your support personnel to verify that the Windows Installer service is properly registered.";

                case 1602: // The user cancels installation.
                    return "User cancel installation.";

                case 1603: // A fatal error occurred during installation.
                    return "Fatal error during installation.";

                case 1604: // Installation suspended, incomplete.
                    return "Installation suspended, incomplete.";

                case 1605: // This action is only valid for products that are currently installed.
                    return "This action is only valid for products that are currently installed.";

                case 1606: // The feature identifier is not registered.
                    return "Feature ID not registered.";

                case 1607: // The component identifier is not registered.
                    return "Component ID not registered.";

                case 1608: // This is an unknown property.
                    return "Unknown property.";

                case 1609: // The handle is in an invalid state.
                    return "Handle is in an invalid state.";

                case 1610: // The configuration data for this product is corrupt. Contact your support personnel.
                    return "The configuration data for this product is corrupt. Contact your support personnel.";

                case 1611: // There is no qualifier for a given category.
                    return "Component qualifier not present.";

                case 1612: // The installation source for this product is not available. Verify that the source exists and that you can access it.
                    return "The installation source for this product is not available. Verify that the source exists and that you can access it.";

                case 1613: // This installation package cannot be installed by the Windows Installer service. You must install a Windows service pack that contains a newer version of the Windows Installer service.
                    return "This installation package cannot be installed by the Windows Installer service. You must install a Windows service pack that contains a newer version of the Windows Installer service.";

                case 1614: // Product is uninstalled.
                    return "Product is uninstalled.";

                case 1615: // SQL query syntax invalid or unsupported.
                    return "SQL query syntax invalid or unsupported.";

                case 1616: // Record field does not exist.
                    return "Record field does not exist.";

                case 1618: // Another installation is already in progress. Complete that installation before proceeding with this install.
                    return "Another installation is already in progress. Complete that installation before proceeding with this install.";

                case 1619: // This installation package could not be opened. Verify that the package exists and is accessible, or contact the application vendor to verify that this is a valid Windows Installer package.
                    return "This installation package could not be opened. Verify that the package exists and that you can access it, or contact the application vendor to verify that this is a valid Windows Installer package.";

                case 1620: // This installation package could not be opened. Contact the application vendor to verify that this is a valid Windows Installer package.
                    return "This installation package could not be opened. Contact the application vendor to verify that this is a valid Windows Installer package.";

                case 1621: // There was an error starting the Windows Installer service user interface. Contact your support personnel.
                    return "There was an error starting the Windows Installer service user interface. Contact your support personnel.";

                case 1622: // There was an error opening installation log file. Verify that the specified log file location exists and is writable.
                    return "Error opening installation log file. Verify that the specified log file location exists and is writable.";

                case 1623: // This language of this installation package is not supported by your system.
                    return "This language of this installation package is not supported by your system.";

                case 1624: // There was an error applying transforms. Verify that the specified transform paths are valid.
                    return "Error applying transforms. Verify that the specified transform paths are valid.";

                case 1625: // This installation is forbidden by system policy. Contact your system administrator.
                    return "This installation is forbidden by system policy. Contact your system administrator.";

                case 1626: // The function could not be executed.
                    return "Function could not be executed.";

                case 1627: // The function failed during execution.
                    return "Function failed during execution.";

                case 1628: // An invalid or unknown table was specified.
                    return "Invalid or unknown table specified.";

                case 1629: // The data supplied is the wrong type.
                    return "Data supplied is of wrong type.";

                case 1630: // Data of this type is not supported.
                    return "Data of this type is not supported.";

                case 1631: // The Windows Installer service failed to start. Contact your support personnel.
                    return "The Windows Installer service failed to start. Contact your support personnel.";

                case 1632: // The Temp folder is on a drive that is full or is inaccessible. Free up space on the drive or verify that you have write permission on the Temp folder.
                    return "The temp folder is either full or inaccessible. Verify that the temp folder exists and that you can write to it.";

                case 1633: // This installation package is not supported on this platform. Contact your application vendor.
                    return "This installation package is not supported on this platform. Contact your application vendor.";

                case 1634: // Component is not used on this machine
                    return "Component not used on this machine";

                case 1635: // This patch package could not be opened. Verify that the patch package exists and that you can access it, or contact the application vendor to verify that this is a valid Windows Installer patch package.
                    return "This patch package could not be opened. Verify that the patch package exists and that you can access it, or contact the application vendor to verify that this is a valid Windows Installer patch package.";

                case 1636: // This patch package could not be opened. Contact the application vendor to verify that this is a valid Windows Installer patch package.
                    return "This patch package could not be opened. Contact the application vendor to verify that this is a valid Windows Installer patch package.";

                case 1637: // This patch package cannot be processed by the Windows Installer service. You must install a Windows service pack that contains a newer version of the Windows Installer service.
                    return "This patch package cannot be processed by the Windows Installer service. You must install a Windows service pack that contains a newer version of the Windows Installer service.";

                case 1638: // Another version of this product is already installed. Installation of this version cannot continue. To configure or remove the existing version of this product, use Add/Remove Programs on the Control Panel.
                    return "Another version of this product is already installed. Installation of this version cannot continue. To configure or remove the existing version of this product, use Add/Remove Programs on the Control Panel.";

                case 1639: // Invalid command line argument. Consult the Windows Installer SDK for detailed command-line help.
                    return "Invalid command line argument. Consult the Windows Installer SDK for detailed command line help.";

                case 1640: // The current user is not permitted to perform installations from a client session of a server running the Terminal Server role service.
                    return "Installation from a Terminal Server client session not permitted for current user.";

                case 1641: // The installer has started a reboot. This error code not available on Windows Installer version 1.0.
                    return "The installer has started a reboot. This error code not available on Windows Installer version 1.0.";

                case 1642: // The installer cannot install the upgrade patch because the program being upgraded may be missing, or the upgrade patch updates a different version of the program. Verify that the program to be upgraded exists on your computer and that you have the correct upgrade patch. This error code is not available on Windows Installer version 1.0.
                    return "The installer cannot install the upgrade patch because the program being upgraded may be missing or the upgrade patch updates a different version of the program. Verify that the program to be upgraded exists on your computer and that you have the correct upgrade patch. This error code is not available on Windows Installer version 1.0.";

                case 1643: // The patch package is not permitted by system policy. This error code is available with Windows Installer versions 2.0 or later.
                    return "The patch package is not permitted by system policy. This error code is available with Windows Installer versions 2.0 or later.";

                case 1644: // One or more customizations are not permitted by system policy. This error code is available with Windows Installer versions 2.0 or later.
                    return "One or more customizations are not permitted by system policy. This error code is available with Windows Installer versions 2.0 or later.";

                // The message names the ForceReboot action so readers can tell this code apart
                // from 1641, where the installer has already started the reboot itself.
                case 3010: // You must restart to complete the installation. This error code not available on Windows Installer version 1.0.
                    return "A reboot is required to complete the install. This does not include installs where the ForceReboot action is run. This error code not available on Windows Installer version 1.0.";

                // Also reached by negative or very large codes that some setup programs return.
                default:
                    return "Unknown Error";
            }
        }
    }
}
