using System.Data.SqlClient;

namespace Core.Contract
{
    /// <summary>
    /// A project: one database, named by its connection string.
    /// </summary>
    public class Project
    {
        public string Name { get; set; }

        /// <summary>
        /// Setting the connection string sets Connection, the builder the data services use.
        /// </summary>
        public string ConnectionString
        {
            get => Connection?.ConnectionString;
            set => Connection = string.IsNullOrEmpty(value) ? null : new SqlConnectionStringBuilder(value);
        }

        public SqlConnectionStringBuilder Connection { get; private set; }
    }

    public static partial class ApplicationLifeTimeService
    {
        /// <summary>
        /// The project that is open; the data services work on its database.
        /// </summary>
        public static Project ActiveProject { get; set; }
    }
}
