using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.Common;
using Core.Contract.Interfaces.Mvvm;
using Core.Contract.Mailing;
using Core.Contract.RequirementsChecker;
using Core.Contract.RequirementsChecker.Operations;
using Prism.Commands;
using Xunit;

namespace GARLELIO.Tests
{
    /// <summary>
    /// The services of 004 through their interfaces, as the program's container gives them. The
    /// container is shared by the whole process, so these run with the other tests that set it.
    /// </summary>
    [Collection(nameof(ProcessState))]
    public class ServiceTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("garlelio").FullName;

        public ServiceTests() => AutofacDependencyInjector.Container = Program.BuildContainer();

        public void Dispose() => Directory.Delete(_folder, true);

        private static T Resolve<T>() => AutofacDependencyInjector.ResolveService<T>();

        private string WriteFile(string relativePath, string text)
        {
            var path = Path.Combine(_folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public async Task ZipWithPasswordUnzipsWithItAndRefusesAnother()
        {
            WriteFile("run/a.txt", "first");
            WriteFile("run/sub/b.txt", "second");
            var zipFile = Path.Combine(_folder, "run.zip");
            var zipService = Resolve<IZipService>();
            var reported = new List<OperationState>();
            zipService.ProgressChangedCommand = new DelegateCommand<OperationProgress>(p => reported.Add(p.State));

            var zipped = await zipService.ZipAsync(new ZipInput
            {
                SourceDirectory = Path.Combine(_folder, "run"), SearchPattern = "*", SearchOption = SearchOption.AllDirectories,
                ZipFilePath = zipFile, Password = "secret"
            }, CancellationToken.None);

            Assert.True(zipped.Progress.Completed, zipped.Progress.RawMessage);
            Assert.Equal(2, zipped.ZippedFiles.Count);
            Assert.Equal(OperationState.Started, reported.First());
            Assert.Equal(2, reported.Count(s => s == OperationState.InProgress));

            var unzipService = Resolve<IZipService>();
            var output = Path.Combine(_folder, "out");
            var unzipped = await unzipService.UnZipAsync(new UnzipInput { SourceFilePath = zipFile, DestinationDirectory = output, Password = "secret" }, CancellationToken.None);

            Assert.True(unzipped.Progress.Completed, unzipped.Progress.RawMessage);
            Assert.Equal("second", File.ReadAllText(Path.Combine(output, "run", "sub", "b.txt")));
            Assert.Equal(2, unzipped.UnzippedFiles.Count);

            var refused = await unzipService.UnZipAsync(new UnzipInput { SourceFilePath = zipFile, DestinationDirectory = Path.Combine(_folder, "wrong"), Password = "other" }, CancellationToken.None);

            Assert.Equal(OperationState.Failed, refused.Progress.State);
            Assert.NotNull(refused.Progress.FailureException);
        }

        [Fact]
        public async Task UnzipRefusesAnEntryOutsideTheDestinationAndInputWithoutSource()
        {
            var zipFile = Path.Combine(_folder, "escape.zip");
            using (var zip = System.IO.Compression.ZipFile.Open(zipFile, System.IO.Compression.ZipArchiveMode.Create))
            using (var entry = new StreamWriter(zip.CreateEntry("../escaped.txt").Open()))
                entry.Write("x");
            var zipService = Resolve<IZipService>();

            var escaped = await zipService.UnZipAsync(new UnzipInput { SourceFilePath = zipFile, DestinationDirectory = Path.Combine(_folder, "out") }, CancellationToken.None);

            Assert.Equal(OperationState.Failed, escaped.Progress.State);
            Assert.Contains("outside of the destination", escaped.Progress.RawMessage);
            Assert.False(File.Exists(Path.Combine(_folder, "escaped.txt")));

            var invalid = await zipService.UnZipAsync(new UnzipInput { DestinationDirectory = _folder }, CancellationToken.None);

            Assert.Equal(OperationState.InvalidInput, invalid.Progress.State);
        }

        [Fact]
        public async Task DownloadFetchesAFileFromALocalServerAndReportsAMissingOneAsFailed()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var server = new HttpListener();
            server.Prefixes.Add($"http://localhost:{port}/");
            server.Start();
            var serving = Task.Run(async () =>
            {
                for (var i = 0; i < 2; i++)
                {
                    var context = await server.GetContextAsync();
                    if (context.Request.Url.AbsolutePath == "/setup.zip")
                        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("setup bytes"));
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
            var downloadService = Resolve<IDownloadFileService>();
            var target = Path.Combine(_folder, "setup.zip");

            var downloaded = await downloadService.DownloadAsync(new DownloadFileInput { DownloadLink = $"http://localhost:{port}/setup.zip", DownloadedFilePath = target }, CancellationToken.None);

            Assert.True(downloaded.Progress.Completed, downloaded.Progress.RawMessage);
            Assert.Equal("setup bytes", File.ReadAllText(downloaded.DownloadedFilePath));

            var missing = await downloadService.DownloadAsync(new DownloadFileInput { DownloadLink = $"http://localhost:{port}/missing.zip", DownloadedFilePath = Path.Combine(_folder, "missing.zip") }, CancellationToken.None);

            Assert.Equal(OperationState.Failed, missing.Progress.State);
            Assert.Contains("404", missing.Progress.RawMessage);
            await serving;
        }

        [Theory]
        [InlineData(0, "installation completed with exit code 0 (Action completed successfully.)")]
        [InlineData(13, "installation failed with exit code 13 (The data is invalid.)")]
        [InlineData(120, "installation failed with exit code 120 (This function is not available for this platform.")]
        public async Task SetupRunsTheProgramAndTellsItsExitCode(int exitCode, string expected)
        {
            var script = WriteFile("setup.sh", $"exit {exitCode}\n");
            var installer = Resolve<ISetupInstallerService>();

            var result = await installer.InstallAsync(new SetupInstallerInput
            {
                Category = "Test setup", FilePath = script, ProcessStartInfo = new ProcessStartInfo("/bin/sh", script)
            }, CancellationToken.None);

            Assert.True(result.Progress.Completed);
            Assert.StartsWith("Test setup " + expected, result.Progress.RawMessage);
        }

        [Fact]
        public void FeedbackMailIsSavedUnsentWithItsAttachmentAndOpened()
        {
            // The mail is opened with the desktop's opener; a script stands in for it and notes
            // what it was asked to open.
            var opened = Path.Combine(_folder, "opened.txt");
            var opener = WriteFile("bin/xdg-open", $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(opener) + ":" + path);
            try
            {
                var logs = WriteFile("logs.zip", "log content");
                var mailFile = Path.Combine(_folder, "MailFile.eml");

                Resolve<IMailingService>().Send(new Feedback { SenderEmail = "user@example.org", Comment = "It stops." }, mailFile, new Attachment(logs));

                Assert.StartsWith("X-Unsent: 1", File.ReadAllText(mailFile));
                var mail = MimeKit.MimeMessage.Load(mailFile);
                Assert.Equal("support@helpdesk.example", mail.To.Mailboxes.Single().Address);
                Assert.Equal("GARLELIO Support mail by [user@example.org from Unknown]", mail.Subject);
                Assert.Contains("Comments: It stops.", mail.TextBody);
                var attachment = (MimeKit.MimePart)mail.Attachments.Single();
                Assert.Equal("logs.zip", attachment.FileName);
                using (var content = new MemoryStream())
                {
                    attachment.Content.DecodeTo(content);
                    Assert.Equal("log content", Encoding.UTF8.GetString(content.ToArray()));
                }
                for (var i = 0; i < 50 && !File.Exists(opened); i++)
                    Thread.Sleep(100);
                Assert.Equal(mailFile, File.ReadAllText(opened).Trim());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void BackgroundWorkerReportsProgressCompletesAndCancels()
        {
            var worker = Resolve<IBackgroundWorkerService>();
            var progress = new ManualResetEventSlim();
            var completed = new ManualResetEventSlim();
            RunWorkerCompletedEventArgs outcome = null;
            var progressPercentage = 0;

            worker.RunWorkerAsync(21, (s, e) =>
            {
                worker.ReportProgress(50);
                e.Result = (int)e.Argument * 2;
            }, (s, e) =>
            {
                progressPercentage = e.ProgressPercentage;
                progress.Set();
            }, (s, e) =>
            {
                outcome = e;
                completed.Set();
            });

            Assert.True(progress.Wait(5000) && completed.Wait(5000));
            Assert.Equal(50, progressPercentage);
            Assert.Equal(42, outcome.Result);

            completed.Reset();
            worker.RunWorkerAsync((s, e) =>
            {
                while (!worker.CancellationPending)
                    Thread.Sleep(10);
                e.Cancel = true;
            }, (s, e) =>
            {
                outcome = e;
                completed.Set();
            }, workerSupportsCancellation: true);
            Assert.True(worker.IsBusy);
            worker.CancelAsync();

            Assert.True(completed.Wait(5000));
            Assert.True(outcome.Cancelled);
        }

        [Fact]
        public void LocalDbCheckerReportsTheEngineNotInstalled()
        {
            var checker = Resolve<ISqlServerLocalDbCheckerService>();

            Assert.False(checker.Check());
            Assert.Equal(OperationState.Failed, checker.CheckerProgress.State);
            Assert.Equal("Engine is not installed.", checker.CheckerProgress.RawMessage);
        }
    }
}
