using System;

namespace Core.Contract.DependencyInjection
{
    /// <summary>
    /// Resolves services from the program's container.
    /// </summary>
    public interface IDependencyInjectionService
    {
        T Resolve<T>();

        /// <summary>
        /// Resolves the service in a lifetime scope of its own, which disposing the result ends.
        /// </summary>
        IScopedService<T> ResolveWithLifetimeScope<T>();
    }

    public interface IScopedService<out T> : IDisposable
    {
        T Service { get; }
    }
}
