using System.Linq;
using Core.Common;
using Core.Contract.Data;
using Core.Contract.Interfaces.Spitfire;
using Microsoft.SqlServer.Management.Smo;
using PTNetwork = Privora.IO.Contract.CIF.Lite.PTNetwork;

namespace GARLELIO
{
    /// <summary>
    /// The data services (012 and 004) over the active project's SQL Server database.
    /// </summary>
    public partial class Commands
    {
        private int DbConnection(string[] args)
        {
            if (args.Length != 1) return Usage("db-connection");
            var connections = AutofacDependencyInjector.ResolveService<IDbConnectionService>();
            _out.WriteLine(connections.GetConnectionType(args[0]));
            // The connection string is printed after the type, for the same input string.
            _out.WriteLine(connections.GetConnectionStringBuilderOnMaster(args[0], 9).ConnectionString);
            return 0;
        }

        private int PtNetwork(string[] args)
        {
            // An id that is not an integer is refused with the usage.
            if (args.Length != 1 || !int.TryParse(args[0], out var id)) return Usage("pt-network");
            // The cast throws InvalidCastException if the service returns any other network type.
            var network = (PTNetwork)AutofacDependencyInjector.ResolveService<IPTNetworkService>().GetSingle(id);
            _out.WriteLine($"{network.Name}: {network.Services.Count} services, {network.TripHeaders.Count} trips, " +
                           $"{network.TripTimes.Count} trip times, {network.RouteStops.Count} route stops, {network.Stops.Count} stops");
            return 0;
        }

        private int Jobs(string[] args)
        {
            foreach (var job in AutofacDependencyInjector.ResolveService<IResultHeaderService>().GetAll())
                _out.WriteLine($"{job.ResultHeaderId}\t{job.Name}\t{job.OriginHeaderName}\t{job.DestinationHeaderName}\t{job.NumberOfItems}");
            return 0;
        }

        private int JobInfo(string[] args)
        {
            if (args.Length != 1) return Usage("job-info");
            foreach (var info in AutofacDependencyInjector.ResolveService<IResultHeaderService>().GetOtherInfoes(args[0]))
                _out.WriteLine(info.Key + info.Value);
            return 0;
        }

        private int DbBackup(string[] args)
        {
            if (args.Length != 2) return Usage("db-backup");
            var connection = AutofacDependencyInjector.ResolveService<IDbConnectionService>().GetActiveProjectConnection();
            var factory = AutofacDependencyInjector.ResolveService<ISqlManagementObjectFactory>();
            var backup = factory.CreateBackup(args[0], args[1]);
            // The handler is attached before SqlBackup starts, so each percentage is printed while
            // the backup runs.
            backup.PercentComplete += (sender, e) => _out.WriteLine($"{e.Percent}%");
            backup.SqlBackup(factory.CreateServer(connection.ConnectionString));
            _out.WriteLine($"Written {args[1]}");
            return 0;
        }
    }
}
