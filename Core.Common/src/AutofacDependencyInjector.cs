using Autofac;

namespace Core.Common
{
    /// <summary>
    /// The program's service container: the start builds it and sets Container, and services
    /// resolve what they use through ResolveService.
    /// </summary>
    public static class AutofacDependencyInjector
    {
        public static IContainer Container { get; set; }

        public static T ResolveService<T>() => Container.Resolve<T>();
    }
}
