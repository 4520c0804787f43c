using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Autofac;
using Core.Common;
using Core.Contract;
using Core.Contract.Data;
using Core.Contract.Enumeration;
using Core.Contract.Interfaces.Spitfire;
using Core.Contract.Spitfire;
using Core.Service.Spitfire;
using GARLELIO.Services.Data.ContextBase;
using GARLELIO.Services.Data.Entities;
using PointMap.Attributes.BulkCopier;
using PointMap.Service.BulkCopier;
using ThinkGeo.Core;
using Xunit;
using Lite = Privora.IO.Contract.CIF.Lite;

namespace GARLELIO.Tests
{
    /// <summary>
    /// The data services without a database server: what they build, classify and map.
    /// </summary>
    [Collection(nameof(ProcessState))]
    public class DataTests
    {
        /// <summary>
        /// Workstation answers WORKSTATION7 as the machine name, which decides how local data
        /// sources are classed.
        /// </summary>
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
        public void DbConnectionCommandClassesTheEngineAndReachesItOnMaster()
        {
            // The command resolves its services from the static container, which other tests
            // replace, so it is rebuilt here.
            AutofacDependencyInjector.Container = Program.BuildContainer();
            var (code, output) = Cli.Run("db-connection", @"Data Source=localhost\Projects;Initial Catalog=Bristol;AttachDBFilename=C:\Db\Bristol.mdf");

            Assert.Equal(0, code);
            // Reaching the engine switches the catalog to master, drops the attached file and uses
            // a connect timeout of 9.
            Assert.Equal(new[] { "SqlEmbedded", @"Data Source=localhost\Projects;Initial Catalog=master;Connect Timeout=9" }, output.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void ConnectionStringsUseTheUserOnlyWhenBothUserAndPasswordAreGiven()
        {
            var withUser = _connections.CreateConnectionStringBuilder("db.example.org", "Projects", "planner", "secret");
            Assert.False(withUser.IntegratedSecurity);
            Assert.Equal(("planner", "secret", "Projects", DbConnectionService.DefaultConnectTimeout), (withUser.UserID, withUser.Password, withUser.InitialCatalog, withUser.ConnectTimeout));

            // Without a password the user is ignored and integrated security is used. An empty
            // catalog is left out of the string.
            var withoutPassword = _connections.CreateConnectionStringBuilder("db.example.org", "", "planner", "", 9, false, false);
            Assert.True(withoutPassword.IntegratedSecurity);
            Assert.Equal("", withoutPassword.UserID);
            Assert.DoesNotContain("Initial Catalog", withoutPassword.ConnectionString);
            Assert.False(withoutPassword.MultipleActiveResultSets);

            Assert.Equal(@"(localdb)\v11.0", _connections.CreateConnectionStringBuilder().DataSource);
            // Unknown gives no data source and is refused, as is a connect timeout of 0.
            Assert.Throws<ArgumentException>(() => _connections.CreateConnectionStringBuilder(DatabaseConnectionType.Unknown));
            Assert.Throws<ArgumentException>(() => _connections.CreateConnectionStringBuilder("db.example.org", "Projects", 0));

            var onMaster = _connections.GetConnectionStringBuilderOnMaster(@"Data Source=.\sqlexpress;Initial Catalog=Projects;AttachDBFilename=C:\Db\Projects.mdf;MultipleActiveResultSets=True", 9);
            Assert.Equal("master", onMaster.InitialCatalog);
            // Attached files and multiple result sets are removed on master, so the master string
            // names no project database.
            Assert.DoesNotContain("AttachDbFilename", onMaster.ConnectionString, StringComparison.OrdinalIgnoreCase);
            Assert.DoesNotContain("Multiple", onMaster.ConnectionString, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void TheActiveProjectGivesTheConnection()
        {
            // ActiveProject is static, so it is saved and restored in finally, keeping other tests
            // in the collection unaffected.
            var previous = ApplicationLifeTimeService.ActiveProject;
            try
            {
                ApplicationLifeTimeService.ActiveProject = null;
                Assert.Throws<InvalidOperationException>(() => new GARLELIODbConnectionFactory(_connections).CreateConnectionBasedonActiveProject());

                ApplicationLifeTimeService.ActiveProject = new Project { ConnectionString = @"Data Source=(localdb)\MSSQLLocalDB;Initial Catalog=Bristol" };
                // SqlConnection.Database reads the catalog from the string before opening, so no
                // server is needed.
                using var connection = new GARLELIODbConnectionFactory(_connections).CreateConnectionBasedonActiveProject();
                Assert.IsType<SqlConnection>(connection);
                Assert.Equal("Bristol", connection.Database);
            }
            finally
            {
                ApplicationLifeTimeService.ActiveProject = previous;
            }
        }

        [Fact]
        public void ThePTNetworkExtentBoundsItsStops()
        {
            AutofacDependencyInjector.Container = Program.BuildContainer();
            var service = AutofacDependencyInjector.ResolveService<IPTNetworkService>();

            var extent = service.CalculateExtent(new[] { new PointShape(1, 5), new PointShape(4, 2), new PointShape(3, 9) });
            // The extent is the bounding box: X from 1 to 4 and Y from 2 to 9, with the upper left
            // at the highest Y.
            Assert.Equal((1.0, 9.0, 4.0, 2.0), (extent.UpperLeftPoint.X, extent.UpperLeftPoint.Y, extent.LowerRightPoint.X, extent.LowerRightPoint.Y));

            var none = service.CalculateExtent(new PointShape[0]);
            // No points give the unit box from (0,1) to (1,0).
            Assert.Equal((0.0, 1.0, 1.0, 0.0), (none.UpperLeftPoint.X, none.UpperLeftPoint.Y, none.LowerRightPoint.X, none.LowerRightPoint.Y));
        }

        [Fact]
        public void APTNetworkIsReadWholeFromTheDatabase()
        {
            var db = new MemoryContext();
            db.PTNetworks.Add(new PTNetworkHeader { PTNetworkId = 3, Name = "Bristol 2024" });
            // Navigation properties are set by hand because MemorySet only stores rows and links
            // nothing.
            var service = new Service { ServiceId = 10, PTNetworkId = 3, Number = "72", VehicleType = (int)Lite.VehicleType.Tram, AccessVehicleEquipmentId = 5, OperatorAccessibilityBookings = new List<AccessibilityBooking> { new AccessibilityBooking { Id = 1, TelNationalNumber = "0117 000" } } };
            db.Services.Add(service);
            // Service 11 belongs to network 4 and must not be read with network 3.
            db.Services.Add(new Service { ServiceId = 11, PTNetworkId = 4 });
            db.AccessVehicleEquipments.Add(new AccessVehicleEquipment { Id = 5, PTNetworkId = 3, Name = "ramp" });
            db.ServiceAssistanceServices.Add(new ServiceAssistanceService { Id = 1, PTNetworkId = 3, ServiceId = 10, Name = "staff" });
            var route = new RouteHeader { RouteHeaderId = 20, PTNetworkId = 3, ServiceId = 10, Service = service };
            db.RouteHeaders.Add(route);
            var trip = new TripHeader { TripHeaderId = 30, PTNetworkId = 3, RouteHeaderId = 20, Code = "T1", RouteHeader = route };
            var time = new TripTime { TripTimeId = 40, PTNetworkId = 3, TripHeaderId = 30, StopId = 50, ArrivalTime = 480, DepartureTime = 481, TripHeader = trip };
            trip.TripTimes = new List<TripTime> { time };
            db.TripHeaders.Add(trip);
            // Trip 31 has no times and is not read: only T1 comes back.
            db.TripHeaders.Add(new TripHeader { TripHeaderId = 31, PTNetworkId = 3, RouteHeaderId = 20, TripTimes = new List<TripTime>() });
            db.TripTimes.Add(time);
            db.RouteStops.Add(new RouteStop { RouteStopId = 60, PTNetworkId = 3, RouteHeaderId = 20, StopId = 50, StopSequence = 1 });
            db.Stops.Add(new Stop { StopId = 50, PTNetworkId = 3, Code = "0100BRP90312", Name = "", Town = "Bristol", XCoord = 358000, YCoord = 172000 });

            var network = (Lite.PTNetwork)Services(db).Resolve<IPTNetworkService>().GetSingle(3);

            Assert.Equal("Bristol 2024", network.Name);
            var read = Assert.IsType<Lite.Service>(Assert.Single(network.Services));
            Assert.Equal(("72", Lite.VehicleType.Tram, "ramp", "staff"), (read.Number, read.VehicleType, read.AccessVehicleEquipment.Name, read.AssistanceService.Name));
            Assert.Equal("0117 000", Assert.Single(read.OperatorAccessibilityBookings).ContactTelephoneNumber.TelNationalNumber);
            Assert.Equal("T1", Assert.Single(network.TripHeaders).Code);
            var readTime = Assert.Single(network.TripTimes);
            // The time takes its vehicle type from its service, through trip, route and service.
            Assert.Equal((30, 50, 480, 481, Lite.VehicleType.Tram), (readTime.TripHeaderId, readTime.StopId, readTime.ArrivalTime, readTime.DepartureTime, readTime.VehicleType));
            Assert.Equal(50, Assert.Single(network.RouteStops).StopId);
            var stop = Assert.Single(network.Stops);
            // An empty stop name comes back as null.
            Assert.Equal(("0100BRP90312", null, "Bristol", 358000.0), (stop.Code, stop.Name, stop.Town, stop.XCoord));
        }

        [Fact]
        public void PTNetworkAndJobInfoCommandsReadTheProjectDatabase()
        {
            var db = new MemoryContext();
            db.PTNetworks.Add(new PTNetworkHeader { PTNetworkId = 3, Name = "Bristol 2024" });
            db.Stops.Add(new Stop { StopId = 50, PTNetworkId = 3, Code = "0100BRP90312" });
            db.ResultHeaders.Add(new ResultHeader { ResultHeaderId = 7, Name = "Schools", PTNetworkId = 3, AccessibilityType = "CrowFlies", SpeedColumn = "Walk" });
            // Called for its side effect: it sets the static container the commands resolve from.
            Services(db);
            var network = Cli.Run("pt-network", "3");
            var job = Cli.Run("job-info", "7");

            Assert.Equal(0, network.Code);
            Assert.Equal(0, job.Code);
            var lines = (network.Output + job.Output).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("Bristol 2024: 0 services, 0 trips, 0 trip times, 0 route stops, 1 stops", lines[0]);
            Assert.Contains("PTNetwork Name: Bristol 2024", lines);
            Assert.Contains("Speed Column: Walk", lines);
        }

        [Fact]
        public void JobsMapToContractsWithoutTheirResults()
        {
            var service = Services(new MemoryContext()).Resolve<IResultHeaderService>();
            var job = new ResultHeader { ResultHeaderId = 7, Name = "Schools", WorkingPeriodWeekDay = "Monday", WalkSpeedWhenNotOnNetwork = 4.8, Results = new List<Result> { new Result { ResultId = 1 } } };

            var contract = service.MapToContractObject(job);
            Assert.Equal((7, "Schools", "Monday", 4.8), (contract.ResultHeaderId, contract.Name, contract.WorkingPeriodWeekDay, contract.WalkSpeedWhenNotOnNetwork));
            // Mapping a job to its contract leaves its results out.
            Assert.Null(contract.Results);

            var entity = service.MapToEntityObject(contract);
            Assert.Equal((7, "Schools", "Monday", 4.8), (entity.ResultHeaderId, entity.Name, entity.WorkingPeriodWeekDay, entity.WalkSpeedWhenNotOnNetwork));
        }

        [Fact]
        public void AJobsOtherInformationFollowsItsKind()
        {
            var db = new MemoryContext();
            db.OriginHeaders.Add(new OriginHeader { OriginHeaderId = 1, Name = "Homes" });
            db.RoadNetworks.Add(new RoadNetwork { RoadNetworkId = 2, Name = "OS Highways" });
            db.ResultHeaders.Add(new ResultHeader
            {
                ResultHeaderId = 7, Name = "Schools", OriginHeaderId = 1, RoadNetworkId = 2, AccessibilityType = "PublicTransport",
                CalculationType = "ArriveByRaptor", CalculationMode = "Output", WorkingPeriodArrivalTime = new DateTime(2024, 5, 6, 8, 30, 0),
                HasStopFrequency = true, StopFrequencyPerHour = 4, HasTimeCatchment = false, TimeCatchment = 30, WalkSpeedWhenNotOnNetwork = 4.8
            });
            db.ResultHeaders.Add(new ResultHeader { ResultHeaderId = 8, ResultHeaderId1 = 7, AccessibilityType = "PublicTransport" });
            db.ResultHeaders.Add(new ResultHeader { ResultHeaderId = 9, AccessibilityType = "Road", CalculationType = "TimeCatchment", HasTimeCatchment = true, TimeCatchment = 20, IsODMatching = true });
            db.Results.Add(new Result { ResultId = 1, ResultHeaderId = 7 });
            var service = Services(db).Resolve<IResultHeaderService>();
            // SpeedUnit is static and is restored in finally.
            var previousUnit = ActiveProjectSettings.SpeedUnit;
            ActiveProjectSettings.SpeedUnit = SpeedUnit.Mile;
            try
            {
                var pt = service.GetOtherInfoes("7");
                // The arrival window shows "N/A" for this job.
                Assert.Equal(("Schools", "Homes", "OS Highways", "08:30", "N/A"), (pt["Result Header Name: "], pt["Origin Header Name: "], pt["Road Network Name: "], pt["Arrive By: "], pt["Arrival Window: "]));
                // Time Catchment shows "N/A" because HasTimeCatchment is false, although
                // TimeCatchment is 30. The walk speed is shown in miles: 4.8 km/h / 1.609 = 2.98.
                Assert.Equal(("4", "N/A", "2.98", "True"), (pt["Stop Frequency Per Hour: "], pt["Time Catchment: "], pt["Walk Speed (When Not On Network): "], pt["Save as CSV: "]));
                Assert.Contains("PT And Road Network Buffer: ", pt.Keys);
                Assert.DoesNotContain("OD Matched: ", pt.Keys);
                Assert.DoesNotContain("Direction: ", pt.Keys);

                var road = service.GetOtherInfoes("9");
                Assert.Equal(("20", "False"), (road["Time Catchment: "], road["Save as CSV: "]));
                Assert.DoesNotContain("Distance Catchment: ", road.Keys);
                Assert.Contains("Road Network Buffer: ", road.Keys);
                Assert.Equal("True", road["OD Matched: "]);

                // Job 8 and an id that is not a number both give an empty dictionary.
                Assert.Empty(service.GetOtherInfoes("8"));
                Assert.Empty(service.GetOtherInfoes("not a number"));
            }
            finally
            {
                ActiveProjectSettings.SpeedUnit = previousUnit;
            }
        }

        [Fact]
        public void PTALJobsAreListedDescribedAndDeleted()
        {
            var db = new MemoryContext();
            db.DestinationHeaders.Add(new DestinationHeader { DestinationHeaderId = 1, Name = "Base" });
            db.PTALResultHeaders.Add(new PTALResultHeader { PTALResultHeaderId = 4, BaseResultHeaderId = 1, GridSize = 100, WorkingPeriodWeekDay = "Tuesday", WorkingPeriodArrivalTime = new DateTime(2024, 5, 7, 9, 0, 0), WorkingPeriodDepartureTime = new DateTime(2024, 5, 7, 7, 0, 0) });
            db.PTALResultHeaders.Add(new PTALResultHeader { PTALResultHeaderId = 5 });
            db.PTALResults.Add(new PTALResult { PTALResultId = 1, PTALResultHeaderId = 4 });
            db.PTALResults.Add(new PTALResult { PTALResultId = 2, PTALResultHeaderId = 4 });
            var service = Services(db).Resolve<IResultHeaderService>();

            var jobs = service.GetAllPTAL().ToList();
            // Jobs are listed newest id first.
            Assert.Equal(new[] { 5, 4 }, jobs.Select(j => j.PTALResultHeaderId));
            // NumberOfItems counts the job's PTAL results: 2.
            Assert.Equal(("Base", 2, 100), (jobs[1].DestinationHeaderName, jobs[1].NumberOfItems, jobs[1].GridSize));

            jobs[1].VehicleDistanceCatchment = new Dictionary<string, double> { ["Bus"] = 640, ["Rail"] = 960 };
            var info = service.GetPTALOtherInfoes(jobs[1]);
            // VehicleDistanceCatchment is joined with a comma and two spaces. An unset reliability
            // gives an empty string.
            Assert.Equal(("Tuesday", "2", "100", "Bus:640,  Rail:960", ""), (info["WeekDay"], info["NumberOfItems"], info["GridSize"], info["VehicleDistanceCatchment"], info["VehicleTimeReliability"]));
            // Compared through ToShortTimeString so the test holds in any culture.
            Assert.Equal(new DateTime(2024, 5, 7, 7, 0, 0).ToShortTimeString(), info["StartTime"]);

            service.DeletePTAL(5);
            Assert.Equal(new[] { 4 }, db.PTALResultHeaders.Select(h => h.PTALResultHeaderId));
            // Deleting a job that is gone throws.
            Assert.Throws<InvalidOperationException>(() => service.DeletePTAL(5));
        }

        [Fact]
        public void AResultReportIsPagedByOriginThenDestination()
        {
            var db = new MemoryContext();
            db.ResultHeaders.Add(new ResultHeader { ResultHeaderId = 7, Name = "Schools", OriginHeaderId = 1 });
            db.OriginHeaders.Add(new OriginHeader { OriginHeaderId = 1, Name = "Homes" });
            db.Results.Add(new Result { ResultId = 1, ResultHeaderId = 7, OriginId = 2, DestinationId = 1, Value = 12 });
            db.Results.Add(new Result { ResultId = 2, ResultHeaderId = 7, OriginId = 1, DestinationId = 2, Value = 8 });
            db.Results.Add(new Result { ResultId = 3, ResultHeaderId = 7, OriginId = 1, DestinationId = 1, Value = 5 });
            db.Results.Add(new Result { ResultId = 4, ResultHeaderId = 9, OriginId = 1, DestinationId = 1 });
            var service = Services(db).Resolve<IResultHeaderService>();

            // Result 4 belongs to job 9 and is not counted.
            Assert.Equal(3, service.GetResultReportCount(7));
            var page = service.GetResultReportByPage(7, 1, 2);
            // Ordered by origin then destination, the rows are (1,1), (1,2), (2,1). These page
            // arguments return the last two.
            Assert.Equal(new[] { (1, 2, (double?)8), (2, 1, 12) }, page.Select(r => (r.OriginId, r.DestinationId, r.Value)));
            var head = service.GetResultReportHeader(7);
            Assert.Equal(("Schools", "Homes"), (head.Name, head.OriginHeaderName));
            // A job that is not stored throws.
            Assert.Throws<InvalidOperationException>(() => service.GetResultReportHeader(8));
        }

        [Fact]
        public void BulkCopyColumnsFollowTheOrderAttributes()
        {
            var ordered = new BulkCopyHelper<OrderedRow>("Result", "Data Source=.;Pooling=False;").GetPropertiesOrder();
            // A property without BulkCopyOrder sorts last at int.MaxValue, and BulkCopyIgnore
            // leaves Cache out.
            Assert.Equal(new Dictionary<string, int> { ["Value"] = 1, ["OriginId"] = 2, ["Note"] = int.MaxValue }, ordered);

            var declared = new BulkCopyHelper<DeclaredRow>("Result", "Data Source=.").GetPropertiesOrder();
            // Without attributes the columns number from 1 in declaration order.
            Assert.Equal(new Dictionary<string, int> { ["OriginId"] = 1, ["Value"] = 2 }, declared);
        }

        private class OrderedRow
        {
            [BulkCopyOrder(2)]
            public int OriginId { get; set; }

            [BulkCopyOrder(1)]
            public double? Value { get; set; }

            public string Note { get; set; }

            [BulkCopyIgnore]
            public string Cache { get; set; }
        }

        private class DeclaredRow
        {
            public int OriginId { get; set; }

            public double Value { get; set; }
        }

        /// <summary>
        /// The data services as the start registers them, over a project database held in memory.
        /// </summary>
        private static IContainer Services(MemoryContext db)
        {
            // Registers the same services the start does, but over the given in-memory context.
            var builder = new ContainerBuilder();
            builder.RegisterInstance<ITRACCDbContextFactory>(new MemoryContextFactory(db));
            builder.RegisterInstance<ITRACCDbConnectionFactory>(new GARLELIODbConnectionFactory(new DbConnectionService(new Workstation())));
            builder.RegisterModule<SpitfireServicesModule>();
            // Sets the static container as well, so commands run afterwards use this database.
            return AutofacDependencyInjector.Container = builder.Build();
        }

        private class MemoryContextFactory : ITRACCDbContextFactory
        {
            private readonly MemoryContext _db;

            public MemoryContextFactory(MemoryContext db) => _db = db;

            /// <summary>
            /// Always returns the same context, so rows added by the test are what the services
            /// read. Its Dispose does nothing, so the context stays usable.
            /// </summary>
            public ITRACCDbContext CreateContextBasedonActiveProject() => _db;
        }

        /// <summary>
        /// The project database's tables as lists; saving and disposing do nothing.
        /// </summary>
        private class MemoryContext : ITRACCDbContext
        {
            public IDbSet<PTNetworkHeader> PTNetworks { get; set; } = new MemorySet<PTNetworkHeader>();
            public IDbSet<Service> Services { get; set; } = new MemorySet<Service>();
            public IDbSet<ServiceAssistanceService> ServiceAssistanceServices { get; set; } = new MemorySet<ServiceAssistanceService>();
            public IDbSet<ServiceServiceFacilitySet> ServiceServiceFacilitySets { get; set; } = new MemorySet<ServiceServiceFacilitySet>();
            public IDbSet<AccessVehicleEquipment> AccessVehicleEquipments { get; set; } = new MemorySet<AccessVehicleEquipment>();
            public IDbSet<VehiclePassengerInfoEquipment> VehiclePassengerInfoEquipments { get; set; } = new MemorySet<VehiclePassengerInfoEquipment>();
            public IDbSet<WheelchairVehicleEquipment> WheelchairVehicleEquipments { get; set; } = new MemorySet<WheelchairVehicleEquipment>();
            public IDbSet<RouteHeader> RouteHeaders { get; set; } = new MemorySet<RouteHeader>();
            public IDbSet<TripHeader> TripHeaders { get; set; } = new MemorySet<TripHeader>();
            public IDbSet<TripHeaderAssistanceService> TripHeaderAssistanceServices { get; set; } = new MemorySet<TripHeaderAssistanceService>();
            public IDbSet<TripHeaderServiceFacilitySet> TripHeaderServiceFacilitySets { get; set; } = new MemorySet<TripHeaderServiceFacilitySet>();
            public IDbSet<TripTime> TripTimes { get; set; } = new MemorySet<TripTime>();
            public IDbSet<RouteStop> RouteStops { get; set; } = new MemorySet<RouteStop>();
            public IDbSet<Stop> Stops { get; set; } = new MemorySet<Stop>();
            public IDbSet<RoadNetwork> RoadNetworks { get; set; } = new MemorySet<RoadNetwork>();
            public IDbSet<ResultHeader> ResultHeaders { get; set; } = new MemorySet<ResultHeader>();
            public IDbSet<Result> Results { get; set; } = new MemorySet<Result>();
            public IDbSet<PTALResultHeader> PTALResultHeaders { get; set; } = new MemorySet<PTALResultHeader>();
            public IDbSet<PTALResult> PTALResults { get; set; } = new MemorySet<PTALResult>();
            public IDbSet<OriginHeader> OriginHeaders { get; set; } = new MemorySet<OriginHeader>();
            public IDbSet<DestinationHeader> DestinationHeaders { get; set; } = new MemorySet<DestinationHeader>();

            public int SaveChanges() => 0;

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// A table held in an ObservableCollection. LINQ queries run in memory through the
        /// collection's own provider.
        /// </summary>
        private class MemorySet<T> : IDbSet<T> where T : class
        {
            private readonly ObservableCollection<T> _rows = new ObservableCollection<T>();

            public ObservableCollection<T> Local => _rows;
            public Type ElementType => typeof(T);
            public Expression Expression => _rows.AsQueryable().Expression;
            public IQueryProvider Provider => _rows.AsQueryable().Provider;
            public T Add(T entity) { _rows.Add(entity); return entity; }
            public T Remove(T entity) { _rows.Remove(entity); return entity; }
            /// <summary>
            /// Attach does nothing: stored rows are the same objects the test holds.
            /// </summary>
            public T Attach(T entity) => entity;
            public T Create() => Activator.CreateInstance<T>();
            public TDerived Create<TDerived>() where TDerived : class, T => Activator.CreateInstance<TDerived>();
            /// <summary>
            /// Find is not supported, so code under test that calls it fails here.
            /// </summary>
            public T Find(params object[] keyValues) => throw new NotSupportedException();
            public IEnumerator<T> GetEnumerator() => _rows.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => _rows.GetEnumerator();
        }

        /// <summary>
        /// The machine the tests pretend to run on.
        /// </summary>
        private class Workstation : IEnvironmentService
        {
            /// <summary>
            /// Data sources naming this machine are classed as local.
            /// </summary>
            public string GetMachineName() => "WORKSTATION7";

            /// <summary>
            /// No internet, so code that checks does not go online.
            /// </summary>
            public Task<bool> IsInternetAvailableAsync() => Task.FromResult(false);

            public string GetCurrentDirectory() => Environment.CurrentDirectory;

            public string GetFolderPath(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder);

            public bool Is64BitOperatingSystem() => Environment.Is64BitOperatingSystem;
        }
    }
}
