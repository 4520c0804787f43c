/*
 * Exercises the program's services end to end, either through the command-line helper Run, which
 * yields an exit code and the captured output, or by resolving service interfaces from the
 * container that the constructor builds. xUnit makes a new instance for each test, so every test
 * gets a fresh container and an empty temporary folder, and Dispose deletes that folder
 * afterwards. Test files are written under the folder with WriteFile. Two tests also touch
 * process-wide state: one changes the PATH variable and restores it in a finally block, and one
 * runs a local HTTP listener that is disposed when the test ends.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core.Common;
using Core.Contract.Interfaces.Mvvm;
using Core.Contract.RequirementsChecker;
using Core.Contract.RequirementsChecker.Operations;
using Xunit;
using static GARLELIO.Tests.Cli;

namespace GARLELIO.Tests
{
    /// <summary>
    /// The services of 004 through their interfaces, as the program's container gives them. The
    /// container is shared by the whole process, so these run with the other tests that set it.
    /// </summary>
    [Collection(nameof(ProcessState))]
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Created once per test instance, so each test writes into its own empty folder, which
        /// Dispose removes recursively.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("garlelio").FullName;

        /// <summary>
        /// Replaces the shared static container before each test, so a container left by another
        /// test in the same collection is not reused.
        /// </summary>
        public ServiceTests() => AutofacDependencyInjector.Container = Program.BuildContainer();

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Shorthand for tests that call a service directly instead of going through the command
        /// line.
        /// </summary>
        private static T Resolve<T>() => AutofacDependencyInjector.ResolveService<T>();

        private string WriteFile(string relativePath, string text)
        {
            var path = Path.Combine(_folder, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ZipWithPasswordUnzipsWithItWithProgressAndRefusesAnother()
        {
            // Two files, one of them in a subfolder, so the archive has to keep relative paths and
            // the progress passes a midway step.
            WriteFile("run/a.txt", "first");
            WriteFile("run/sub/b.txt", "second");
            var zipFile = Path.Combine(_folder, "run.zip");
            // A larger zip already there is replaced, not overwritten from the start.
            using (var old = System.IO.Compression.ZipFile.Open(zipFile, System.IO.Compression.ZipArchiveMode.Create))
            using (var entry = new StreamWriter(old.CreateEntry("old.txt", System.IO.Compression.CompressionLevel.NoCompression).Open()))
                entry.Write(new string('x', 10000));

            // Arguments are the folder to zip, the target archive and the password.
            var zipped = Run("zip-protect", Path.Combine(_folder, "run"), zipFile, "secret");

            Assert.Equal(0, zipped.Code);
            // The reported entry path starts with '/run/', so entries are named relative to the
            // parent of the zipped folder, which is why the unzip below lands under out/run/sub.
            Assert.Contains("[50%] Zipping '/run/", zipped.Output);
            Assert.EndsWith("[100%] Zipping completed.", zipped.Output.Trim());

            var output = Path.Combine(_folder, "out");
            var unzipped = Run("unzip-protected", zipFile, output, "secret");

            Assert.Equal(0, unzipped.Code);
            Assert.Contains("'b.txt' unzipped.", unzipped.Output);
            Assert.Equal("second", File.ReadAllText(Path.Combine(output, "run", "sub", "b.txt")));
            // Exactly the two zipped files must come out, and nothing from the old archive that
            // was replaced.
            Assert.Equal(new[] { "a.txt", "b.txt" }, Directory.GetFiles(output, "*", SearchOption.AllDirectories).Select(Path.GetFileName).OrderBy(n => n));
            // Listing the new archive confirms that the old entry is gone from it, not just
            // skipped during the unzip.
            Assert.DoesNotContain("old.txt", Run("zip-list", zipFile).Output);

            var refused = Run("unzip-protected", zipFile, Path.Combine(_folder, "wrong"), "other");

            Assert.Equal(1, refused.Code);
            // Only the last non-empty output line is checked, because that is where the failure is
            // reported; earlier progress lines cannot satisfy the assertion.
            Assert.Contains("password", refused.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Last(), StringComparison.OrdinalIgnoreCase);

            // A folder entry of its own makes the folder and no file.
            var withFolder = Path.Combine(_folder, "folder.zip");
            // This archive is made by the standard library with no password, yet unzipping it with
            // a password must still succeed.
            using (var archive = System.IO.Compression.ZipFile.Open(withFolder, System.IO.Compression.ZipArchiveMode.Create))
            {
                archive.CreateEntry("docs/");
                using var entry = new StreamWriter(archive.CreateEntry("docs/a.txt").Open());
                entry.Write("third");
            }
            Assert.Equal(0, Run("unzip-protected", withFolder, Path.Combine(_folder, "docs"), "secret").Code);
            // The entry path is kept below the destination, hence docs/docs/a.txt.
            Assert.Equal("third", File.ReadAllText(Path.Combine(_folder, "docs", "docs", "a.txt")));
        }

        [Fact]
        public void WriteAllTextMakesTheFolderFirst()
        {
            // Neither folder exists yet, so the write only succeeds if the service creates the
            // parent folder itself.
            var path = Path.Combine(_folder, "Spitfire", "GeocoderDatabaseFilePath.txt");

            Resolve<Core.Contract.Data.IO.IFileService>().WriteAllText(path, "geo.db");

            Assert.Equal("geo.db", File.ReadAllText(path));
        }

        [Fact]
        public async Task UnzipRefusesAnEntryOutsideTheDestinationAndInputWithoutSource()
        {
            var zipFile = Path.Combine(_folder, "escape.zip");
            // An entry name with a leading parent step would land beside the destination folder if
            // it were written as given.
            using (var zip = System.IO.Compression.ZipFile.Open(zipFile, System.IO.Compression.ZipArchiveMode.Create))
            using (var entry = new StreamWriter(zip.CreateEntry("../escaped.txt").Open()))
                entry.Write("x");
            var zipService = Resolve<IZipService>();

            var escaped = await zipService.UnZipAsync(new UnzipInput { SourceFilePath = zipFile, DestinationDirectory = Path.Combine(_folder, "out") }, CancellationToken.None);

            Assert.Equal(OperationState.Failed, escaped.Progress.State);
            Assert.Contains("outside of the destination", escaped.Progress.RawMessage);
            // Had the entry been written, it would sit at the temporary folder's root, one level
            // above out.
            Assert.False(File.Exists(Path.Combine(_folder, "escaped.txt")));

            // No SourceFilePath is set; the state must be InvalidInput, which is distinct from the
            // Failed state above.
            var invalid = await zipService.UnZipAsync(new UnzipInput { DestinationDirectory = _folder }, CancellationToken.None);

            Assert.Equal(OperationState.InvalidInput, invalid.Progress.State);
        }

        [Fact]
        public async Task DownloadFetchesAFileFromALocalServerAndReportsAMissingOneAsFailed()
        {
            // Binding to port 0 lets the system pick a free port, which is then released so that
            // HttpListener, which needs an explicit port in its prefix, can use it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using var server = new HttpListener();
            server.Prefixes.Add($"http://localhost:{port}/");
            server.Start();
            var serving = Task.Run(async () =>
            {
                // Serves exactly two requests, one for each download below, and then ends, so the
                // task can be awaited at the close of the test.
                for (var i = 0; i < 2; i++)
                {
                    var context = await server.GetContextAsync();
                    // Only /setup.zip has content; any other path gets a 404 with an empty body.
                    if (context.Request.Url.AbsolutePath == "/setup.zip")
                        context.Response.OutputStream.Write(Encoding.UTF8.GetBytes("setup bytes"));
                    else
                        context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            });
            var target = Path.Combine(_folder, "setup.zip");

            var downloaded = Run("download", $"http://localhost:{port}/setup.zip", target);

            Assert.Equal(0, downloaded.Code);
            Assert.Contains("Download completed successfully", downloaded.Output);
            Assert.Equal("setup bytes", File.ReadAllText(target));

            var missing = Run("download", $"http://localhost:{port}/missing.zip", Path.Combine(_folder, "missing.zip"));

            Assert.Equal(1, missing.Code);
            // The 404 status must appear in the last output line, where the failed download is
            // reported.
            Assert.Contains("404", missing.Output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Last());
            // Awaiting makes sure the server loop handled both requests and surfaces any exception
            // it threw.
            await serving;
        }

        /// <summary>
        /// The third expected text lacks its closing parenthesis; that still matches because the
        /// final check is StartsWith on the category followed by this text.
        /// </summary>
        [Theory]
        [InlineData(0, "installation completed with exit code 0 (Action completed successfully.)")]
        [InlineData(13, "installation failed with exit code 13 (The data is invalid.)")]
        [InlineData(120, "installation failed with exit code 120 (This function is not available for this platform.")]
        public async Task SetupRunsTheProgramAndTellsItsExitCode(int exitCode, string expected)
        {
            // A shell script that does nothing but exit with the given code stands in for an
            // installer.
            var script = WriteFile("setup.sh", $"exit {exitCode}\n");
            var installer = Resolve<ISetupInstallerService>();

            var result = await installer.InstallAsync(new SetupInstallerInput
            {
                Category = "Test setup", FilePath = script, ProcessStartInfo = new ProcessStartInfo("/bin/sh", script)
            }, CancellationToken.None);

            // Completed is true even for the failing codes 13 and 120, so it marks that the
            // process ran, not that it succeeded.
            Assert.True(result.Progress.Completed);
            Assert.StartsWith("Test setup " + expected, result.Progress.RawMessage);
        }

        [Fact]
        public void FeedbackMailIsSavedUnsentWithItsAttachmentAndOpened()
        {
            // The mail is opened with the desktop's opener; a script stands in for it and notes
            // what it was asked to open.
            var opened = Path.Combine(_folder, "opened.txt");
            // The script writes its first argument into opened.txt, so the test can see which file
            // the program asked to open.
            var opener = WriteFile("bin/xdg-open", $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
            // The script only runs when found on PATH if it has the execute bit.
            File.SetUnixFileMode(opener, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            var path = Environment.GetEnvironmentVariable("PATH");
            // Putting the script's folder first on PATH makes it win over any real opener; PATH is
            // process-wide, hence the restore in finally.
            Environment.SetEnvironmentVariable("PATH", Path.GetDirectoryName(opener) + ":" + path);
            try
            {
                var logs = WriteFile("logs.zip", "log content");
                var mailFile = Path.Combine(_folder, "MailFile.eml");

                // Arguments are the sender's address, the comment text, where to save the mail,
                // and the file to attach.
                Assert.Equal(0, Run("support-mail", "user@example.org", "It stops.", mailFile, logs).Code);

                // The X-Unsent header has to begin the file, ahead of every other header.
                Assert.StartsWith("X-Unsent: 1", File.ReadAllText(mailFile));
                var mail = MimeKit.MimeMessage.Load(mailFile);
                Assert.Equal("support@helpdesk.example", mail.To.Mailboxes.Single().Address);
                Assert.Equal("GARLELIO Support mail by [user@example.org from Unknown]", mail.Subject);
                Assert.Contains("Comments: It stops.", mail.TextBody);
                var attachment = (MimeKit.MimePart)mail.Attachments.Single();
                Assert.Equal("logs.zip", attachment.FileName);
                using (var content = new MemoryStream())
                {
                    // DecodeTo undoes the attachment's transfer encoding, so the original bytes
                    // can be compared with what was written.
                    attachment.Content.DecodeTo(content);
                    Assert.Equal("log content", Encoding.UTF8.GetString(content.ToArray()));
                }
                // The opener may finish after Run returns, so the test polls for up to five
                // seconds (50 × 100 ms) for its output.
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

            // First run: the work handler doubles the argument 21, so the completed event must
            // carry 42, and the progress handler records the 50 reported from inside the work.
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

            // Each wait is capped at 30 seconds, so a hung worker fails the test instead of
            // blocking it.
            Assert.True(progress.Wait(30000) && completed.Wait(30000));
            Assert.Equal(50, progressPercentage);
            Assert.Equal(42, outcome.Result);

            // Reset lets the same event signal the second run's completion.
            completed.Reset();
            worker.RunWorkerAsync((s, e) =>
            {
                // The work spins until CancelAsync sets CancellationPending, then sets Cancel so
                // that the completed event reports Cancelled.
                while (!worker.CancellationPending)
                    Thread.Sleep(10);
                e.Cancel = true;
            }, (s, e) =>
            {
                outcome = e;
                completed.Set();
            }, workerSupportsCancellation: true);
            // Checked before cancelling, while the work loop is still spinning.
            Assert.True(worker.IsBusy);
            worker.CancelAsync();

            Assert.True(completed.Wait(30000));
            Assert.True(outcome.Cancelled);
        }

        [Fact]
        public void LocalDbCheckerReportsTheEngineNotInstalled()
        {
            var checker = Resolve<ISqlServerLocalDbCheckerService>();

            // No LocalDB engine is expected on the test machine, so Check returns false and leaves
            // the reason in CheckerProgress.
            Assert.False(checker.Check());
            Assert.Equal(OperationState.Failed, checker.CheckerProgress.State);
            Assert.Equal("Engine is not installed.", checker.CheckerProgress.RawMessage);
        }
    }
}
