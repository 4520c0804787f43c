using System;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Core.Contract;
using Core.Contract.Data;
using GARLELIO.Services.Data.ContextBase;
using Xunit;

namespace GARLELIO.Tests
{
    /// <summary>
    /// The data services without a database server: what they build, classify and map.
    /// </summary>
    [Collection(nameof(ProcessState))]
    public class DataTests
    {
        private readonly DbConnectionService _connections = new DbConnectionService(new Workstation());

        [Theory]
        [InlineData(@"Data Source=(LocalDB)\MSSQLLocalDB", DatabaseConnectionType.SqlLocal)]
        [InlineData(@"Data Source=.\sqlexpress", DatabaseConnectionType.SqlEmbedded)]
        [InlineData(@"Data Source=127.0.0.1,1433", DatabaseConnectionType.SqlEmbedded)]
        [InlineData(@"Data Source=WORKSTATION7\Projects", DatabaseConnectionType.SqlEmbedded)]
        [InlineData(@"Data Source=db.example.org\Projects", DatabaseConnectionType.SqlServerDb)]
        [InlineData("", DatabaseConnectionType.Unknown)]
        public void ConnectionsAreClassedByWhereTheEngineRuns(string connectionString, DatabaseConnectionType expected)
        {
            Assert.Equal(expected, _connections.GetConnectionType(connectionString));
        }

        [Fact]
        public void ConnectionStringsUseTheUserOnlyWhenBothUserAndPasswordAreGiven()
        {
            var withUser = _connections.CreateConnectionStringBuilder("db.example.org", "Projects", "planner", "secret");
            Assert.False(withUser.IntegratedSecurity);
            Assert.Equal(("planner", "secret", "Projects", DbConnectionService.DefaultConnectTimeout), (withUser.UserID, withUser.Password, withUser.InitialCatalog, withUser.ConnectTimeout));

            var withoutPassword = _connections.CreateConnectionStringBuilder("db.example.org", "", "planner", "", 9, false, false);
            Assert.True(withoutPassword.IntegratedSecurity);
            Assert.Equal("", withoutPassword.UserID);
            Assert.DoesNotContain("Initial Catalog", withoutPassword.ConnectionString);
            Assert.False(withoutPassword.MultipleActiveResultSets);

            Assert.Equal(@"(localdb)\v11.0", _connections.CreateConnectionStringBuilder().DataSource);
            Assert.Throws<ArgumentException>(() => _connections.CreateConnectionStringBuilder(DatabaseConnectionType.Unknown));
            Assert.Throws<ArgumentException>(() => _connections.CreateConnectionStringBuilder("db.example.org", "Projects", 0));

            var onMaster = _connections.GetConnectionStringBuilderOnMaster(@"Data Source=.\sqlexpress;Initial Catalog=Projects;AttachDBFilename=C:\Db\Projects.mdf;MultipleActiveResultSets=True", 9);
            Assert.Equal("master", onMaster.InitialCatalog);
            Assert.DoesNotContain("AttachDbFilename", onMaster.ConnectionString, StringComparison.OrdinalIgnoreCase);
            Assert.DoesNotContain("Multiple", onMaster.ConnectionString, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void TheActiveProjectGivesTheConnection()
        {
            var previous = ApplicationLifeTimeService.ActiveProject;
            try
            {
                ApplicationLifeTimeService.ActiveProject = null;
                Assert.Throws<InvalidOperationException>(() => new GARLELIODbConnectionFactory(_connections).CreateConnectionBasedonActiveProject());

                ApplicationLifeTimeService.ActiveProject = new Project { ConnectionString = @"Data Source=(localdb)\MSSQLLocalDB;Initial Catalog=Bristol" };
                using var connection = new GARLELIODbConnectionFactory(_connections).CreateConnectionBasedonActiveProject();
                Assert.IsType<SqlConnection>(connection);
                Assert.Equal("Bristol", connection.Database);
            }
            finally
            {
                ApplicationLifeTimeService.ActiveProject = previous;
            }
        }

        /// <summary>
        /// The machine the tests pretend to run on.
        /// </summary>
        private class Workstation : IEnvironmentService
        {
            public string GetMachineName() => "WORKSTATION7";

            public Task<bool> IsInternetAvailableAsync() => Task.FromResult(false);

            public string GetCurrentDirectory() => Environment.CurrentDirectory;

            public string GetFolderPath(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder);

            public bool Is64BitOperatingSystem() => Environment.Is64BitOperatingSystem;
        }
    }
}
