using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Core.Contract.RequirementsChecker.Operations
{
    /// <summary>
    /// Base of what an operation is given.
    /// </summary>
    public abstract class OperationInput
    {
    }

    /// <summary>
    /// What an operation gives back: its input and its final progress.
    /// </summary>
    public abstract class OperationResult<TInput> where TInput : OperationInput
    {
        /// <summary>
        /// Protected, so only the result types below are built.
        /// </summary>
        protected OperationResult(TInput input, OperationProgress progress)
        {
            Input = input;
            Progress = progress;
        }

        public TInput Input { get; set; }

        public OperationProgress Progress { get; set; }
    }

    public class DownloadFileInput : OperationInput
    {
        /// <summary>
        /// Must be an absolute address; see DownloadFileInputValidator.
        /// </summary>
        public string DownloadLink { get; set; }

        public string DownloadedFilePath { get; set; }
    }

    public class DownloadFileResult : OperationResult<DownloadFileInput>
    {
        public DownloadFileResult(DownloadFileInput input, OperationProgress progress) : base(input, progress)
        {
        }

        /// <summary>
        /// Null when Input is null.
        /// </summary>
        public string DownloadedFilePath => Input?.DownloadedFilePath;
    }

    public class SetupInstallerInput : OperationInput
    {
        /// <summary>
        /// What the installer is, for the messages, for example ".Net Installer".
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Not checked by the validator; only ProcessStartInfo and its FileName are.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Built by SetupInstallerProcessStartInfo for the known installers.
        /// </summary>
        public ProcessStartInfo ProcessStartInfo { get; set; }
    }

    public class SetupInstallerResult : OperationResult<SetupInstallerInput>
    {
        public SetupInstallerResult(SetupInstallerInput input, OperationProgress progress) : base(input, progress)
        {
        }
    }

    public class UnzipInput : OperationInput
    {
        public string SourceFilePath { get; set; }

        public string DestinationDirectory { get; set; }

        /// <summary>
        /// Not validated, so it may be null or empty.
        /// </summary>
        public string Password { get; set; }
    }

    public class UnzipResult : OperationResult<UnzipInput>
    {
        public UnzipResult(UnzipInput input, OperationProgress progress) : base(input, progress)
        {
        }

        /// <summary>
        /// Starts empty; the service adds the paths it extracts.
        /// </summary>
        public List<string> UnzippedFiles { get; } = new List<string>();
    }

    public class ZipInput : OperationInput
    {
        public string SourceDirectory { get; set; }

        /// <summary>
        /// Required by the validator, for example "*.*".
        /// </summary>
        public string SearchPattern { get; set; }

        /// <summary>
        /// Defaults to TopDirectoryOnly, the enum's zero value.
        /// </summary>
        public SearchOption SearchOption { get; set; }

        public string ZipFilePath { get; set; }

        public string Password { get; set; }
    }

    public class ZipResult : OperationResult<ZipInput>
    {
        public ZipResult(ZipInput input, OperationProgress progress) : base(input, progress)
        {
        }

        /// <summary>
        /// Starts empty; the service adds the paths it packs.
        /// </summary>
        public List<string> ZippedFiles { get; } = new List<string>();
    }
}
