using Autofac;
using Core.Contract.Interfaces.Spitfire;

namespace Core.Service.Spitfire
{
    /// <summary>
    /// The services over the project database's context: PT networks, calculation jobs and their
    /// results. They reach the database through the registered context and connection factories.
    /// </summary>
    public class SpitfireServicesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PTNetworkService>().As<IPTNetworkService>();
            builder.RegisterType<ResultHeaderService>().As<IResultHeaderService>();
            builder.RegisterType<OriginHeaderService>().As<IOriginHeaderService>();
            builder.RegisterType<DestinationHeaderService>().As<IDestinationHeaderService>();
            builder.RegisterType<PTALDatabaseService>().As<IPTALDatabaseService>();
            builder.RegisterType<ResultService>().As<IResultService>();
            builder.RegisterType<TripTimeService>().As<ITripTimeService>();
        }
    }
}
