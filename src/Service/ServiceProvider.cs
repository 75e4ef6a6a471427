/*
 * Keeps one process-wide registry that maps a service type to either a ready instance or a creator
 * delegate. Callers reach it through Global and fill it through AddGlobalService. Every access
 * locks the shared dictionary, so a creator runs inside the lock while other callers wait. A
 * creator's first non-null result replaces the creator, so later lookups return that same
 * instance. The generic GetService extension casts whatever any IServiceProvider returns to the
 * requested type.
 */
namespace Ixmebex.KnxPanel.Service
{
    using System;
    using System.Collections.Specialized;

    /// <summary>
    /// ServiceProvider
    /// </summary>
    public static class ServiceProvider
    {
        private class GlobalServiceProvider : IServiceProvider
        {
            /// <summary>
            /// Each value is a Tuple whose flag is true when the second item is a
            /// Func&lt;object&gt; still to be run, and false when it is the instance itself.
            /// </summary>
            private ListDictionary _services;

            public GlobalServiceProvider()
            {
                this._services = new ListDictionary();
            }

            public void AddService(Type serviceType, object service)
            {
                lock (_services)
                {
                    // Passing null unregisters the type rather than storing a null entry, so a
                    // later GetService returns null.
                    if (service == null)
                    {
                        _services.Remove(serviceType);
                    }
                    else
                    {
                        _services[serviceType] = Tuple.Create(false, service);
                    }
                }
            }

            public void AddService(Type serviceType, Func<object> serviceCreator)
            {
                lock (_services)
                {
                    if (serviceCreator == null)
                    {
                        _services.Remove(serviceType);
                    }
                    else
                    {
                        _services[serviceType] = Tuple.Create<bool, object>(true, serviceCreator);
                    }
                }
            }

            public object GetService(Type serviceType)
            {
                lock (_services)
                {
                    Tuple<bool, object> service = (Tuple<bool, object>)_services[serviceType];
                    if (service == null)
                    {
                        return null;
                    }
                    if (service.Item1)
                    {
                        var serviceCreator = (Func<object>)service.Item2;
                        object instance = serviceCreator();
                        // A null result is not cached, so the creator stays registered and runs
                        // again on the next lookup.
                        if (instance != null)
                        {
                            _services[serviceType] = Tuple.Create(false, instance);
                        }

                        return instance;
                    }

                    return service.Item2;
                }
            }
        }

        public static T GetService<T>(this IServiceProvider serviceProvider)
        {
            return (T)serviceProvider.GetService(typeof(T));
        }

        private static readonly GlobalServiceProvider GlobalServices = new GlobalServiceProvider();

        public static void AddGlobalService(Type serviceType, object service)
        {
            GlobalServices.AddService(serviceType, service);
        }

        public static IServiceProvider Global
        {
            get
            {
                return GlobalServices;
            }
        }
    }
}
