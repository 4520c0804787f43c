using System.Data.SqlClient;
using System.Runtime.CompilerServices;

namespace GARLELIO.Services.Data.Contract
{
    public interface IDbEngineConnectivityService
    {
        void EnsureInstanceConnectivity(string connectionString);

        void EnsureDatabaseConnectivity(string connectionString);

        bool IsLocalDbInstanceAvailable(string instanceName);

        /// <summary>
        /// The caller fields are filled in by the compiler; callers pass only the connection string
        /// and errorPrompt, which is on by default.
        /// </summary>
        bool IsEngineInstanceAvailable(string connectionString, bool errorPrompt = true, [CallerMemberName] string callerName = "", [CallerFilePath] string callerFilePath = "", [CallerLineNumber] int callerLine = 0);

        /// <summary>
        /// Takes a builder, not a string, unlike the other members.
        /// </summary>
        int GetEngineVersion(SqlConnectionStringBuilder connectionString);
    }
}
