using AutoMapper;
using Core.Common;
using Core.Contract.Data;

namespace Core.Service.Spitfire
{
    /// <summary>
    /// Base of the services over the project database: contexts and connections of the active
    /// project, from the service container. The entity maps are set up once, before the first
    /// service is made.
    /// </summary>
    public abstract class HeaderedBaseService
    {
        static HeaderedBaseService()
        {
            Mapper.Initialize(configuration =>
            {
                SpitfireMappingProfile.WithoutSourceExtensionMethods(configuration);
                configuration.AddProfile<SpitfireMappingProfile>();
            });
        }

        protected HeaderedBaseService()
        {
            DbContextFactory = AutofacDependencyInjector.ResolveService<ITRACCDbContextFactory>();
            DbConnectionFactory = AutofacDependencyInjector.ResolveService<ITRACCDbConnectionFactory>();
        }

        protected ITRACCDbContextFactory DbContextFactory { get; }

        protected ITRACCDbConnectionFactory DbConnectionFactory { get; }
    }
}
