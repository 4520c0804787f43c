using Autofac;
using Core.Common;
using Core.Contract.DependencyInjection;

namespace Core.Service.DependencyInjection
{
    /// <summary>
    /// Resolves from the program's container (AutofacDependencyInjector.Container).
    /// </summary>
    public class DependencyInjectionService : IDependencyInjectionService
    {
        public T Resolve<T>() => AutofacDependencyInjector.ResolveService<T>();

        /// <summary>
        /// Each call opens a new lifetime scope. Disposing the returned object disposes that scope
        /// and the instances it owns.
        /// </summary>
        public IScopedService<T> ResolveWithLifetimeScope<T>() =>
            new ScopedService<T>(AutofacDependencyInjector.Container.BeginLifetimeScope());

        private sealed class ScopedService<T> : IScopedService<T>
        {
            private readonly ILifetimeScope _scope;

            public ScopedService(ILifetimeScope scope)
            {
                _scope = scope;
                // Resolved once, inside the scope, so Service lives until Dispose.
                Service = scope.Resolve<T>();
            }

            public T Service { get; }

            public void Dispose() => _scope.Dispose();
        }
    }
}
