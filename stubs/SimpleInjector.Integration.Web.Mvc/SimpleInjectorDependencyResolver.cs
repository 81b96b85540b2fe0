// Stand-in for SimpleInjector.Integration.Web.Mvc.SimpleInjectorDependencyResolver (SimpleInjector.Integration.Web.Mvc
// 3.x, not served by NuGet here): MVC's IDependencyResolver over a Simple Injector container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace SimpleInjector.Integration.Web.Mvc
{
    public class SimpleInjectorDependencyResolver : IDependencyResolver
    {
        public SimpleInjectorDependencyResolver(Container container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            Container = container;
        }

        public Container Container { get; private set; }

        public object GetService(Type serviceType)
        {
            // null for what the container cannot build, as MVC expects
            return ((IServiceProvider)Container).GetService(serviceType);
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            var collectionType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            var services = (IEnumerable<object>)((IServiceProvider)Container).GetService(collectionType);
            return services ?? Enumerable.Empty<object>();
        }
    }
}
