using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using Core.Contract.Data;
using GARLELIO.Services.Data.Entities;

namespace GARLELIO.Services.Data.ContextBase
{
    /// <summary>
    /// The project database through Entity Framework (code first). Tables are named after their
    /// entity in the singular, as the SQL of the services writes them ([Result]).
    /// </summary>
    [DbConfigurationType(typeof(TRACCDbConfiguration))]
    public class TRACCDbContext : DbContext, ITRACCDbContext
    {
        /// <summary>
        /// Passing true makes the context own the connection, so disposing the context also
        /// disposes it.
        /// </summary>
        public TRACCDbContext(DbConnection connection)
            : base(connection, true)
        {
        }

        public IDbSet<PTNetworkHeader> PTNetworks { get; set; }

        public IDbSet<Service> Services { get; set; }

        public IDbSet<ServiceAssistanceService> ServiceAssistanceServices { get; set; }

        public IDbSet<ServiceServiceFacilitySet> ServiceServiceFacilitySets { get; set; }

        public IDbSet<AccessVehicleEquipment> AccessVehicleEquipments { get; set; }

        public IDbSet<VehiclePassengerInfoEquipment> VehiclePassengerInfoEquipments { get; set; }

        public IDbSet<WheelchairVehicleEquipment> WheelchairVehicleEquipments { get; set; }

        public IDbSet<RouteHeader> RouteHeaders { get; set; }

        public IDbSet<TripHeader> TripHeaders { get; set; }

        public IDbSet<TripHeaderAssistanceService> TripHeaderAssistanceServices { get; set; }

        public IDbSet<TripHeaderServiceFacilitySet> TripHeaderServiceFacilitySets { get; set; }

        public IDbSet<TripTime> TripTimes { get; set; }

        public IDbSet<RouteStop> RouteStops { get; set; }

        public IDbSet<Stop> Stops { get; set; }

        public IDbSet<RoadNetwork> RoadNetworks { get; set; }

        public IDbSet<ResultHeader> ResultHeaders { get; set; }

        public IDbSet<Result> Results { get; set; }

        public IDbSet<PTALResultHeader> PTALResultHeaders { get; set; }

        public IDbSet<PTALResult> PTALResults { get; set; }

        public IDbSet<OriginHeader> OriginHeaders { get; set; }

        public IDbSet<DestinationHeader> DestinationHeaders { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this, Entity Framework would look for plural tables such as [Results] rather
            // than [Result].
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
            // The table name differs from the entity name. The key name PTNetworkId matches
            // neither Id nor PTNetworkHeaderId, so key convention would not find it.
            modelBuilder.Entity<PTNetworkHeader>().ToTable("PTNetwork").HasKey(n => n.PTNetworkId);
        }
    }

    /// <summary>
    /// SQL Server as the provider, set in code since the program has no Entity Framework section
    /// in its configuration file.
    /// </summary>
    public class TRACCDbConfiguration : DbConfiguration
    {
        public TRACCDbConfiguration()
        {
            // The provider is registered under its invariant name so connections from SqlClient
            // resolve to it.
            SetProviderFactory("System.Data.SqlClient", SqlClientFactory.Instance);
            SetProviderServices(SqlProviderServices.ProviderInvariantName, SqlProviderServices.Instance);
        }
    }

    /// <summary>
    /// Contexts over the active project's database.
    /// </summary>
    public class TRACCDbContextFactory : ITRACCDbContextFactory
    {
        public TRACCDbContextFactory(ITRACCDbConnectionFactory dbConnectionFactory)
        {
            DbConnectionFactory = dbConnectionFactory;
        }

        protected ITRACCDbConnectionFactory DbConnectionFactory { get; }

        /// <summary>
        /// Each call builds a new connection that the returned context owns. The caller must
        /// dispose the context to close it.
        /// </summary>
        public ITRACCDbContext CreateContextBasedonActiveProject() => new TRACCDbContext(DbConnectionFactory.CreateConnectionBasedonActiveProject());
    }
}
