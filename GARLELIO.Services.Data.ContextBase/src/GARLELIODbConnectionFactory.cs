/*
 * Creates SqlConnection objects for the data layer, either from an explicit connection string or
 * from the active project's connection obtained through IDbConnectionService. The connection is
 * returned unopened.
 */
using System;
using System.Data.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SqlClient;
using Core.Contract.Data;

namespace GARLELIO.Services.Data.ContextBase
{
    public class GARLELIODbConnectionFactory : ITRACCDbConnectionFactory, IDbConnectionFactory
    {
        public GARLELIODbConnectionFactory(IDbConnectionService dbConnectionService)
        {
            DbConnectionService = dbConnectionService;
        }

        protected IDbConnectionService DbConnectionService { get; }

        /// <inheritdoc/>
        public DbConnection CreateConnection(string connectionString)
        {
            // Rejects both null and empty strings with ArgumentNullException.
            if (string.IsNullOrEmpty(connectionString))
            {
                throw new ArgumentNullException("connectionString");
            }

            return new SqlConnection(connectionString);
        }

        /// <inheritdoc/>
        public DbConnection CreateConnectionBasedonActiveProject()
        {
            // Throws InvalidOperationException through GetActiveProjectConnection when no active
            // project or connection string is set.
            return new SqlConnection(DbConnectionService.GetActiveProjectConnection().ConnectionString);
        }
    }
}
