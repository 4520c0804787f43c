using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Core.Contract;

namespace Core.Service
{
    public class EnvironmentService : IEnvironmentService
    {
        /// <summary>
        /// True when a network connection other than loopback is up; what lies beyond it is not
        /// probed.
        /// </summary>
        public Task<bool> IsInternetAvailableAsync() => Task.FromResult(NetworkInterface.GetIsNetworkAvailable());

        public string GetMachineName() => Environment.MachineName;

        public string GetCurrentDirectory() => Directory.GetCurrentDirectory();

        public string GetFolderPath(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder);

        public bool Is64BitOperatingSystem() => Environment.Is64BitOperatingSystem;
    }
}
