using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using Core.Common;
using Core.Contract.Mailing;
using Core.Contract.RequirementsChecker.Operations;
using Prism.Commands;

namespace GARLELIO
{
    /// <summary>
    /// The services of 004, as the program's container gives them.
    /// </summary>
    public partial class Commands
    {
        /// <summary>
        /// Resolves the operation and prints each of its progress reports.
        /// </summary>
        private T Operation<T>() where T : IOperationBase
        {
            var operation = AutofacDependencyInjector.ResolveService<T>();
            // Replaces any command already set, so every progress message goes to this command's
            // output as it arrives.
            operation.ProgressChangedCommand = new DelegateCommand<OperationProgress>(progress => _out.WriteLine(progress.Message));
            return operation;
        }

        /// <summary>
        /// Exit code 1 when the operation reports it did not complete.
        /// </summary>
        private int Finished(OperationProgress progress) => progress.Completed ? 0 : 1;

        private int ZipProtect(string[] args)
        {
            if (args.Length != 3) return Usage("zip-protect");
            var result = Operation<IZipService>().ZipAsync(new ZipInput
            {
                SourceDirectory = Path.GetFullPath(args[0]).TrimEnd(Path.DirectorySeparatorChar), SearchPattern = "*",
                SearchOption = SearchOption.AllDirectories, ZipFilePath = args[1], Password = args[2]
            }, CancellationToken.None).GetAwaiter().GetResult();
            return Finished(result.Progress);
        }

        private int UnzipProtected(string[] args)
        {
            if (args.Length != 3) return Usage("unzip-protected");
            var result = Operation<IZipService>().UnZipAsync(new UnzipInput { SourceFilePath = args[0], DestinationDirectory = args[1], Password = args[2] },
                CancellationToken.None).GetAwaiter().GetResult();
            return Finished(result.Progress);
        }

        private int Download(string[] args)
        {
            if (args.Length != 2) return Usage("download");
            var result = Operation<IDownloadFileService>().DownloadAsync(new DownloadFileInput { DownloadLink = args[0], DownloadedFilePath = args[1] },
                CancellationToken.None).GetAwaiter().GetResult();
            return Finished(result.Progress);
        }

        private int SupportMail(string[] args)
        {
            // Arguments: sender e-mail, comment, output path, then any number of files to attach.
            if (args.Length < 3) return Usage("support-mail");
            AutofacDependencyInjector.ResolveService<IMailingService>().Send(new Feedback { SenderEmail = args[0], Comment = args[1] }, args[2],
                args.Skip(3).Select(file => new Attachment(file)).ToArray());
            // The third argument is printed as written once Send returns.
            _out.WriteLine($"Written {args[2]}");
            return 0;
        }
    }
}
