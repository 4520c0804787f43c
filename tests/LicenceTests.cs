using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using AuthenticationManager = Core.Service.LicenseCenter.ConcurrentLicense.Authorization.AuthenticationManager;
using System.Net.Http;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Core.Common;
using Core.Contract.LicenseCenter;
using Core.Contract.LicenseCenter.ConcurrentLicense;
using Core.Contract.LicenseCenter.ConcurrentLicense.Authorization;
using Core.Service.LicenseCenter;
using Core.Service.LicenseCenter.ConcurrentLicense;
using Core.Service.LicenseCenter.ConcurrentLicense.Authorization;
using Xunit;

namespace GARLELIO.Tests
{
    /// <summary>
    /// Tests in this collection never run in parallel with any other test.
    /// </summary>
    [CollectionDefinition(nameof(ProcessState), DisableParallelization = true)]
    public class ProcessState
    {
    }

    /// <summary>
    /// These tests change the working folder and the service container, which the whole process
    /// shares, so they run alone.
    /// </summary>
    [Collection(nameof(ProcessState))]
    public class LicenceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own empty folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("garlelio").FullName;
        /// <summary>
        /// Read in a field initializer, before the constructor body changes the folder.
        /// </summary>
        private readonly string _previousFolder = Directory.GetCurrentDirectory();

        public LicenceTests() => Directory.SetCurrentDirectory(_folder);

        public void Dispose()
        {
            // Restored first because the temp folder is still the current folder until then.
            Directory.SetCurrentDirectory(_previousFolder);
            Directory.Delete(_folder, true);
        }

        private (int ExitCode, string Output, string Error) Start(params string[] args)
        {
            // The program runs as its own process so its licence check at start can be seen
            // through exit code and streams.
            var start = new ProcessStartInfo("dotnet") { WorkingDirectory = _folder, RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GARLELIO.dll"));
            foreach (var arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // Standard output is drained asynchronously while standard error is read, so neither
            // pipe can fill and stall the child.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output.Result, error);
        }

        [Fact]
        public void StartRefusesEveryCommandWithoutALicence()
        {
            // Even help is refused with exit code 3, though the command list is still printed.
            var (exitCode, output, error) = Start("--help");
            Assert.Equal(3, exitCode);
            Assert.Contains("Commands:", output);
            Assert.Contains("InvalidLicenseFile", error);

            // A licence file pointing at a closed local port is found but only reaches Restricted.
            File.WriteAllText(Path.Combine(_folder, "site.privoraLicense"), "LicenseServerUrl=127.0.0.1:1");
            (exitCode, _, error) = Start("--help");
            Assert.Equal(3, exitCode);
            Assert.Contains("Restricted", error);
        }

        [Fact]
        public async Task LicenseManagerFindsTheNewestFileAndTrustsNoUnverifiedOne()
        {
            var manager = new LicenseManager();
            var loaded = 0;
            manager.LicenseLoaded += (s, e) => loaded++;
            Assert.Equal(LicenseStatusEnum.InvalidLicenseFile, manager.LoadLicense());
            Assert.Equal(LicenseTypeEnum.Unknown, manager.GetLicenseType());

            File.WriteAllText(Path.Combine(_folder, "old.privoraLicense"), "old");
            var imported = Path.Combine(Directory.CreateTempSubdirectory("import").FullName, "new.privoraLicense");
            File.WriteAllText(imported, "LicenseServerUrl=127.0.0.1:1");
            // Importing copies the file into the current folder and removes the older licence
            // there.
            await manager.ImportLicenseAsync(imported);

            Assert.Equal(new[] { Path.Combine(_folder, "new.privoraLicense") }, Directory.GetFiles(_folder, "*.privoraLicense"));
            Assert.Equal(LicenseStatusEnum.Restricted, manager.LoadLicense());
            Assert.Equal(Path.Combine(_folder, "new.privoraLicense"), manager.GetLicenseFileAddress());
            // Without a verified licence, neither the type nor the server address is taken from
            // the file.
            Assert.Equal(LicenseTypeEnum.Unknown, manager.GetLicenseType());
            Assert.Equal(string.Empty, manager.GetLicenseServerUrl());
            Assert.Equal(2, loaded);
            await Assert.ThrowsAsync<FileNotFoundException>(() => manager.ImportLicenseAsync(Path.Combine(_folder, "missing.privoraLicense")));
        }

        [Fact]
        public async Task LicenceServiceReportsTheLicenceManagersState()
        {
            AutofacDependencyInjector.Container = Program.BuildContainer();
            var service = AutofacDependencyInjector.ResolveService<IGarlelioLicenseService>();

            await service.CheckLicenseAsync();
            Assert.Equal(LicenseStatusEnum.InvalidLicenseFile, service.LicenseStatus);
            Assert.False(service.IsLicensed);

            // Ten days and an hour count as 11 remaining days.
            service.ExpirationDate = DateTime.Now.AddDays(10).AddHours(1);
            Assert.Equal(11, service.RemainDays);
        }

        [Fact]
        public async Task LoginAndActivationFailAgainstARefusingLicenceServer()
        {
            using var server = new RefusingLicenceServer();
            var builder = new ContainerBuilder();
            // The container holds only what login and activation need, with a licence that sends
            // them to the local server.
            builder.RegisterInstance(new HttpClient());
            builder.RegisterInstance<ILicenseManager>(new ConcurrentLicenceFile(server.Url));
            builder.RegisterType<JWTService>().As<IJWTService>().SingleInstance();
            builder.RegisterType<AuthenticationManager>().As<IAuthenticationManager>().SingleInstance();
            builder.RegisterType<ClientUserManager>().As<IClientUserManager>().SingleInstance();
            AutofacDependencyInjector.Container = builder.Build();
            var authentication = AutofacDependencyInjector.ResolveService<IAuthenticationManager>();
            var clientUser = AutofacDependencyInjector.ResolveService<IClientUserManager>();
            AutofacDependencyInjector.ResolveService<ILicenseManager>().LoadLicense();

            var login = await authentication.Login("user@example.org", "password");
            Assert.False(login.Succeeded);
            Assert.Contains("Unauthorized", string.Join(" ", login.Messages));
            // The failed refresh sends no request: the server sees only the token and activate
            // calls.
            Assert.False((await authentication.TryRefreshToken()).Succeeded);

            var activation = await clientUser.ActivateAsync();
            Assert.False(activation.Succeeded);
            Assert.Contains("Unauthorized", string.Join(" ", activation.Messages));
            Assert.Equal(new[] { "POST /api/identity/token", "POST /api/v1/clientUser/activate" }, server.Requests);
        }

        /// <summary>
        /// What a concurrent licence file would give: a licence good for a login to the server
        /// at the given address.
        /// </summary>
        private class ConcurrentLicenceFile : ILicenseManager
        {
            private readonly string _serverUrl;

            public ConcurrentLicenceFile(string serverUrl) => _serverUrl = serverUrl;

            public event EventHandler LicenseLoaded;
            public DateTime GetExpirationDate() => DateTime.MinValue;
            public Dictionary<string, string> GetExtraLicenseInformation() => new Dictionary<string, string>();
            public string GetHardwareId() => "test";
            public string GetLicenseExtension() => "privoraLicense";
            public string GetLicenseFileAddress() => string.Empty;
            public string GetLicenseServerUrl() => _serverUrl;
            public LicenseStatusEnum GetLicenseStatus() => LicenseStatusEnum.LoginToLicenseServer;
            public LicenseTypeEnum GetLicenseType() => LicenseTypeEnum.Concurrent;
            public Task ImportLicenseAsync(string licenseFileAddress) => Task.CompletedTask;

            public LicenseStatusEnum LoadLicense()
            {
                LicenseLoaded?.Invoke(this, EventArgs.Empty);
                return GetLicenseStatus();
            }
        }

        /// <summary>
        /// A licence server on this machine that refuses every request.
        /// </summary>
        private class RefusingLicenceServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();

            public string Url { get; }

            public List<string> Requests { get; } = new List<string>();

            public RefusingLicenceServer()
            {
                // Binding to port 0 lets the system pick a free port, which is then released for
                // the listener to use.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = $"http://127.0.0.1:{port}/";
                _listener.Prefixes.Add(Url);
                _listener.Start();
                // Served in the background so the constructor returns while requests are answered.
                Task.Run(Serve);
            }

            private async Task Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // Closing the listener makes GetContextAsync throw, which ends the loop.
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    // Requests are added from the serving task while the test thread owns the
                    // list.
                    lock (Requests)
                        Requests.Add($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath}");
                    var body = Encoding.UTF8.GetBytes("{\"succeeded\":false,\"messages\":[\"refused\"]}");
                    // Every request gets 401 with a JSON body that reports failure.
                    context.Response.StatusCode = 401;
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            }

            public void Dispose() => _listener.Close();
        }
    }
}
