using System;
using System.Threading.Tasks;

namespace Core.Contract
{
    /// <summary>
    /// The machine and process the program runs on.
    /// </summary>
    public interface IEnvironmentService
    {
        Task<bool> IsInternetAvailableAsync();

        string GetMachineName();

        string GetCurrentDirectory();

        string GetFolderPath(Environment.SpecialFolder folder);

        bool Is64BitOperatingSystem();
    }
}
