/*
 * Builds and inspects SqlConnectionStringBuilder objects for SQL Server connections. Nearly every
 * builder overload funnels into the seven-argument CreateConnectionStringBuilder, which validates
 * input, picks integrated or SQL authentication and fixes MARS and pooling. Other methods either
 * parse an existing connection string and override a few keywords, or retarget it to the master
 * database. GetConnectionType sorts a connection string into LocalDB, a local named instance or a
 * remote server by matching its data source against the local prefixes captured at construction.
 * GetActiveProjectConnection reads the static ApplicationLifeTimeService.ActiveProject, so a
 * project must be set before it is called.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Core.Contract;
using Core.Contract.Data;
using GARLELIO.Services.Data.Contract;

namespace GARLELIO.Services.Data.ContextBase
{
    public class DbConnectionService : IDbConnectionService
    {
        /// <summary>
        /// Data source prefixes treated as a locally hosted engine, matched case-insensitively at
        /// the start of DataSource by IsLocalHostedEngine.
        /// </summary>
        private readonly string[] _acceptableSqlEngine;

        /// <summary>
        /// Connect timeouts are in seconds, as SqlConnectionStringBuilder.ConnectTimeout expects;
        /// the default of 72 is used by every overload that takes no timeout.
        /// </summary>
        public const int DefaultConnectTimeout = 72;

        /// <summary>
        /// Half the default timeout, at 36 seconds.
        /// </summary>
        public const int MidOperationConnectTimeout = 36;

        /// <summary>
        /// Nine seconds for quick probes; DbEngineConnectivityService keeps its own private
        /// constant with the same value.
        /// </summary>
        public const int SmallOperationConnectTimeout = 9;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbConnectionService"/> class.
        /// </summary>
        /// <param name="environmentService"></param>
        public DbConnectionService(IEnvironmentService environmentService)
        {
            // The machine name is read once here, so a data source such as "MYPC\SQLEXPRESS" on
            // machine "MYPC" counts as local alongside ".", "localhost" and the loopback address.
            _acceptableSqlEngine = new string[] { "(localdb)", ".", "localhost", "127.0.0.1", environmentService.GetMachineName() };
        }

        /// <summary>
        /// CreateConnectionStringBuilder
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="initialCatalog"></param>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <param name="connectTimeout"></param>
        /// <param name="multipleActiveResultSets"></param>
        /// <param name="pooling"></param>
        /// <returns></returns>
        public SqlConnectionStringBuilder CreateConnectionStringBuilder(string dataSource, string initialCatalog, string userId, string password, int connectTimeout, bool multipleActiveResultSets = true, bool pooling = true)
        {
            // An empty string is rejected the same way as null, both as ArgumentNullException.
            if (string.IsNullOrEmpty(dataSource))
            {
                throw new ArgumentNullException("dataSource");
            }

            if (connectTimeout <= 0)
            {
                throw new ArgumentException("connectTimeout could not be less than or equal to 0.");
            }

            SqlConnectionStringBuilder sb;

            // With no catalog, InitialCatalog stays unset and SQL Server opens the login's default
            // database.
            if (string.IsNullOrEmpty(initialCatalog))
            {
                sb = new SqlConnectionStringBuilder() { DataSource = dataSource, ConnectTimeout = connectTimeout };
            }
            else
            {
                sb = new SqlConnectionStringBuilder() { DataSource = dataSource, InitialCatalog = initialCatalog, ConnectTimeout = connectTimeout };
            }

            // Both credentials must be non-empty to use SQL authentication; a user id with an
            // empty password falls back to integrated security and neither value is written to the
            // string.
            if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(password))
            {
                sb.IntegratedSecurity = true;
            }
            else
            {
                sb.IntegratedSecurity = false;
                sb.UserID = userId;
                sb.Password = password;
            }

            // These are applied last, after authentication is chosen, so every builder from this
            // method carries explicit MARS and pooling settings.
            sb.MultipleActiveResultSets = multipleActiveResultSets;
            sb.Pooling = pooling;

            return sb;
        }

        /// <summary>
        /// CreateConnectionStringBuilder - overload without userid / password
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="initialCatalog"></param>
        /// <param name="connectTimeout"></param>
        /// <returns></returns>
        public SqlConnectionStringBuilder CreateConnectionStringBuilder(string dataSource, string initialCatalog, int connectTimeout)
        {
            // Empty credentials force integrated security, with MARS and pooling on.
            return CreateConnectionStringBuilder(dataSource, initialCatalog, "", "", connectTimeout, true, true);
        }

        /// <summary>
        /// CreateConnectionStringBuilder - overload with the default connect timeout
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="initialCatalog"></param>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public SqlConnectionStringBuilder CreateConnectionStringBuilder(string dataSource, string initialCatalog, string userId, string password)
        {
            return CreateConnectionStringBuilder(dataSource, initialCatalog, userId, password, DefaultConnectTimeout);
        }

        /// <summary>
        /// CreateConnectionStringBuilder
        /// </summary>
        /// <param name="connectionType"></param>
        /// <returns></returns>
        public SqlConnectionStringBuilder CreateConnectionStringBuilder(DatabaseConnectionType connectionType = DatabaseConnectionType.SqlLocal)
        {
            switch (connectionType)
            {
                case DatabaseConnectionType.SqlLocal:
                    // The LocalDB case uses the automatic v11.0 instance and no catalog, so
                    // GetConnectionType maps the result back to SqlLocal.
                    return CreateConnectionStringBuilder(@"(localdb)\v11.0", "", DefaultConnectTimeout);

                case DatabaseConnectionType.SqlEmbedded:
                    // The "." prefix makes IsLocalHostedEngine treat this as local, and because it
                    // lacks "(localdb)" GetConnectionType returns SqlEmbedded for it.
                    return CreateConnectionStringBuilder(@".\sqlexpress", "", DefaultConnectTimeout);

                case DatabaseConnectionType.SqlServerDb:
                    return CreateConnectionStringBuilder(@"{serverAddress},{portAddress}\{yourInstanceName}", "", DefaultConnectTimeout);
            }

            // Reached for any enum value without a case, including Unknown.
            throw new ArgumentException("connectionType is not defined.");
        }

        /// <summary>
        /// CreateConnectionStringBuilder
        /// </summary>
        /// <param name="initialCatalog"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public SqlConnectionStringBuilder CreateConnectionStringBuilder(string initialCatalog, string connectionString)
        {
            if (string.IsNullOrEmpty(initialCatalog))
            {
                throw new ArgumentNullException("initialCatalog");
            }

            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }

            // The parsed string keeps all its keywords; only InitialCatalog is replaced, whatever
            // catalog the string named.
            return new SqlConnectionStringBuilder(connectionString) { InitialCatalog = initialCatalog };
        }

        /// <summary>
        /// CreateConnectionStringBuilder
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="connectTimeout"></param>
        /// <returns></returns>
        public SqlConnectionStringBuilder CreateConnectionStringBuilder(string connectionString, int connectTimeout)
        {
            // Unlike the main builder overload, neither the string nor the timeout is checked
            // here; the timeout overrides any Connect Timeout already in the string.
            return new SqlConnectionStringBuilder(connectionString) { ConnectTimeout = connectTimeout };
        }

        /// <summary>
        /// CreateConnectionStringBuilderWithExcludedProperties
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="excludedProperties"></param>
        /// <returns></returns>
        public SqlConnectionStringBuilder CreateConnectionStringBuilderWithExcludedProperties(string connectionString, params string[] excludedProperties)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }

            var sqlConnectinStringBuilder = new SqlConnectionStringBuilder(connectionString);
            foreach (var excludedProperty in excludedProperties)
            {
                // Each named keyword is removed from the parsed builder; keywords not listed stay
                // as they were.
                sqlConnectinStringBuilder.Remove(excludedProperty);
            }

            return sqlConnectinStringBuilder;
        }

        /// <summary>
        /// CreateConnectionStringBuilderOnMaster
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <param name="connectTimeout"></param>
        /// <returns></returns>
        public SqlConnectionStringBuilder CreateConnectionStringBuilderOnMaster(string dataSource, string userId, string password, int connectTimeout)
        {
            // Same validation and authentication rules as the main overload, with the catalog
            // fixed to master.
            return CreateConnectionStringBuilder(dataSource, "master", userId, password, connectTimeout, true, true);
        }

        /// <summary>
        /// CreateConnectionStringBuilderOnMaster
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="connectTimeout"></param>
        /// <returns></returns>
        public SqlConnectionStringBuilder CreateConnectionStringBuilderOnMaster(string dataSource, int connectTimeout)
        {
            return CreateConnectionStringBuilderOnMaster(dataSource, "", "", connectTimeout);
        }

        /// <summary>
        /// GetConnectionStringBuilderOnMaster
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="connectTimeout"></param>
        /// <returns></returns>
        public SqlConnectionStringBuilder GetConnectionStringBuilderOnMaster(string connectionString, int connectTimeout)
        {
            // Retargets an existing connection to master with a new timeout, keeping server and
            // authentication.
            var sb = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = "master", ConnectTimeout = connectTimeout };
            // AttachDBFilename is dropped so the connection opens master alone instead of
            // attaching the project's database file.
            if (sb.ContainsKey("AttachDBFilename"))
            {
                sb.Remove("AttachDBFilename");
            }

            // MARS is removed as well, so the master connection falls back to the driver default.
            RemoteMultipleActiveResultSets(sb);
            return sb;
        }

        /// <summary>
        /// GetConnectionType
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public DatabaseConnectionType GetConnectionType(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                // Empty input is classified rather than thrown on, letting callers such as
                // IsEngineInstanceAvailable report it.
                return DatabaseConnectionType.Unknown;
            }

            var sb = new SqlConnectionStringBuilder(connectionString);

            // ServerAddress
            if (!IsLocalHostedEngine(sb))
            {
                return DatabaseConnectionType.SqlServerDb;
            }

            // Reached only for local engines; for example "(localdb)\v11.0" gives SqlLocal, while
            // ".\sqlexpress" or "localhost\SQLEXPRESS" give SqlEmbedded.
            if (!sb.DataSource.StartsWith("(localdb)", StringComparison.InvariantCultureIgnoreCase))
            {
                return DatabaseConnectionType.SqlEmbedded;
            }

            return DatabaseConnectionType.SqlLocal;
        }

        /// <summary>
        /// GetActiveProjectConnection
        /// </summary>
        /// <returns></returns>
        public SqlConnectionStringBuilder GetActiveProjectConnection()
        {
            // Checks both the project and its connection string, yet returns the project's
            // Connection property, which is not itself checked for null.
            if (ApplicationLifeTimeService.ActiveProject == null || string.IsNullOrEmpty(ApplicationLifeTimeService.ActiveProject.ConnectionString))
            {
                throw new InvalidOperationException("ActiveProject is not provided. active project or its connection string must be set before using it.");
            }

            return ApplicationLifeTimeService.ActiveProject.Connection;
        }

        /// <summary>
        /// IsLocalHostedEngine
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public bool IsLocalHostedEngine(SqlConnectionStringBuilder connection)
        {
            // A prefix match, so "localhost,1433" and ".\sqlexpress" both count as local; any
            // other server name gives false.
            return _acceptableSqlEngine.Any(x => connection.DataSource.StartsWith(x, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// RemoveMultipleActiveResultSets
        /// </summary>
        /// <param name="connection"></param>
        private void RemoteMultipleActiveResultSets(SqlConnectionStringBuilder connection)
        {
            var mars = "MultipleActiveResultSets";
            // The keyword is removed only when present in the builder.
            if (connection.ContainsKey(mars))
            {
                connection.Remove(mars);
            }
        }
    }
}
