using System.Data.Common;

namespace Core.Contract.Data
{
    public interface ITRACCDbConnectionFactory
    {
        DbConnection CreateConnection(string connectionString);

        /// <summary>
        /// Uses the connection of the project that is active when called.
        /// </summary>
        DbConnection CreateConnectionBasedonActiveProject();
    }
}
