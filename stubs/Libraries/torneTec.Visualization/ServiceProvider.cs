// Stand-in for torneTec.Visualization (the instrument library): the library's service registry. The frame
// stand-in and the plug-in register services by interface type; instruments and the plug-in look them up.
namespace torneTec.Visualization
{
    /// <summary>
    /// Registry of services, keyed by the service type.
    /// </summary>
    public sealed class ServiceProvider : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        private ServiceProvider()
        {
        }

        /// <summary>
        /// Gets the one registry of the process.
        /// </summary>
        public static ServiceProvider Instance { get; } = new ServiceProvider();

        /// <summary>
        /// Gets the registry as a plain <see cref="IServiceProvider"/>, handed to components that look services up by type.
        /// </summary>
        public IServiceProvider ServiceInterface
        {
            get { return this; }
        }

        /// <summary>
        /// Registers a service under the type <typeparamref name="T"/>, replacing an earlier one.
        /// </summary>
        public void AddService<T>(T service)
        {
            lock (services)
            {
                if (service == null)
                {
                    services.Remove(typeof(T));
                }
                else
                {
                    services[typeof(T)] = service;
                }
            }
        }

        /// <summary>
        /// Gets the service registered under <typeparamref name="T"/>, or the default value when there is none.
        /// </summary>
        public T GetService<T>()
        {
            object service = GetService(typeof(T));
            return service is T typed ? typed : default(T);
        }

        /// <summary>
        /// Gets the service registered under <paramref name="serviceType"/>, or null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            lock (services)
            {
                return serviceType != null && services.TryGetValue(serviceType, out object service) ? service : null;
            }
        }

        /// <summary>
        /// Removes the service registered under <typeparamref name="T"/>.
        /// </summary>
        public void RemoveService<T>()
        {
            lock (services)
            {
                services.Remove(typeof(T));
            }
        }
    }
}
