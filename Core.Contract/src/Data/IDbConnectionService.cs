using System.Data.SqlClient;

namespace Core.Contract.Data
{
    public interface IDbConnectionService
    {
        /// <summary>
        /// Multiple active result sets and pooling are on unless turned off.
        /// </summary>
        SqlConnectionStringBuilder CreateConnectionStringBuilder(string dataSource, string initialCatalog, string userId, string password, int connectTimeout, bool multipleActiveResultSets = true, bool pooling = true);

        SqlConnectionStringBuilder CreateConnectionStringBuilder(string dataSource, string initialCatalog, int connectTimeout);

        SqlConnectionStringBuilder CreateConnectionStringBuilder(string dataSource, string initialCatalog, string userId, string password);

        /// <summary>
        /// With no argument, builds for SqlLocal.
        /// </summary>
        SqlConnectionStringBuilder CreateConnectionStringBuilder(DatabaseConnectionType connectionType = DatabaseConnectionType.SqlLocal);

        /// <summary>
        /// Mind the argument order: here the catalog comes first, while the overload below takes
        /// the connection string first and a timeout.
        /// </summary>
        SqlConnectionStringBuilder CreateConnectionStringBuilder(string initialCatalog, string connectionString);

        SqlConnectionStringBuilder CreateConnectionStringBuilder(string connectionString, int connectTimeout);

        /// <summary>
        /// Any number of property names may be excluded, including none.
        /// </summary>
        SqlConnectionStringBuilder CreateConnectionStringBuilderWithExcludedProperties(string connectionString, params string[] excludedProperties);

        /// <summary>
        /// These overloads build a connection on the master database rather than a project
        /// database.
        /// </summary>
        SqlConnectionStringBuilder CreateConnectionStringBuilderOnMaster(string dataSource, string userId, string password, int connectTimeout);

        SqlConnectionStringBuilder CreateConnectionStringBuilderOnMaster(string dataSource, int connectTimeout);

        SqlConnectionStringBuilder GetConnectionStringBuilderOnMaster(string connectionString, int connectTimeout);

        DatabaseConnectionType GetConnectionType(string connectionString);

        SqlConnectionStringBuilder GetActiveProjectConnection();

        /// <summary>
        /// Tells whether the engine of the connection runs on this machine.
        /// </summary>
        bool IsLocalHostedEngine(SqlConnectionStringBuilder connection);
    }
}
