// Stand-in for torneTec.Common.Types.Utilities (the XDesk frame's common types): the program-wide service registry;
// the frame stand-in registers its services here before it loads the components.
namespace torneTec.Common.Types.Utilities
{
    /// <summary>
    /// The program-wide service registry: one service per interface type.
    /// </summary>
    public static class ServiceAccess
    {
        private static readonly ServiceRegistry Registry = new ServiceRegistry();

        /// <summary>
        /// Registers a service under the type <typeparamref name="T"/>; replaces a service registered before.
        /// </summary>
        public static void AddService<T>(T service) where T : class
        {
            Registry.Add(typeof(T), service);
        }

        /// <summary>
        /// Gets the service registered under the type <typeparamref name="T"/>, or null. Asked for an
        /// <see cref="IServiceProvider"/> that was not registered, it returns the registry itself.
        /// </summary>
        public static T GetService<T>() where T : class
        {
            return Registry.GetService(typeof(T)) as T;
        }

        private sealed class ServiceRegistry : IServiceProvider
        {
            private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

            public void Add(Type type, object service)
            {
                lock (services)
                {
                    services[type] = service;
                }
            }

            public object GetService(Type serviceType)
            {
                lock (services)
                {
                    if (services.TryGetValue(serviceType, out object service))
                    {
                        return service;
                    }
                }

                return serviceType == typeof(IServiceProvider) ? this : null;
            }
        }
    }
}
