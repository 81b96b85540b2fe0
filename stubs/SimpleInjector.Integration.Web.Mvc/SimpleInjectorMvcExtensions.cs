// Stand-in for SimpleInjector.SimpleInjectorMvcExtensions (SimpleInjector.Integration.Web.Mvc 3.x, not served by
// NuGet here): RegisterMvcControllers registers every concrete controller of the given assemblies (transient; MVC disposes them);
// RegisterMvcIntegratedFilterProvider swaps MVC's attribute filter provider for one that lets the container
// initialize each filter attribute (property injection, initializers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Mvc;

namespace SimpleInjector
{
    /// <summary>
    /// This stub does not check for a null container; Simple Injector's own method throws
    /// ArgumentNullException at once.
    /// </summary>
    public static class SimpleInjectorMvcExtensions
    {
        public static void RegisterMvcControllers(this Container container, params Assembly[] assemblies)
        {
            foreach (var controllerType in GetControllerTypesToRegister(assemblies))
            {
                var registration = Lifestyle.Transient.CreateRegistration(controllerType, container);
                if (typeof(IDisposable).IsAssignableFrom(controllerType))
                    registration.SuppressDiagnosticWarning(SimpleInjector.Diagnostics.DiagnosticType.DisposableTransientComponent, "MVC disposes the controller when the request ends.");
                container.AddRegistration(controllerType, registration);
            }
        }

        public static Type[] GetControllerTypesToRegister(params Assembly[] assemblies)
        {
            return (
                from assembly in assemblies
                where !assembly.IsDynamic
                from type in assembly.GetExportedTypes()
                where typeof(IController).IsAssignableFrom(type)
                where !type.IsAbstract && !type.IsGenericTypeDefinition
                where type.Name.EndsWith("Controller", StringComparison.Ordinal)
                select type)
                .ToArray();
        }

        /// <summary>
        /// Unlike Simple Injector's own method, which throws ArgumentNullException for a null
        /// container, this stub installs the provider anyway, so a null shows only once filters are
        /// requested.
        /// </summary>
        public static void RegisterMvcIntegratedFilterProvider(this Container container)
        {
            var oldProvider = FilterProviders.Providers.OfType<FilterAttributeFilterProvider>().FirstOrDefault();
            if (oldProvider != null)
            {
                FilterProviders.Providers.Remove(oldProvider);
            }

            FilterProviders.Providers.Add(new SimpleInjectorFilterAttributeFilterProvider(container));
        }

        private sealed class SimpleInjectorFilterAttributeFilterProvider : FilterAttributeFilterProvider
        {
            private readonly Container _container;
            private readonly System.Collections.Concurrent.ConcurrentDictionary<Type, Registration> _registrations =
                new System.Collections.Concurrent.ConcurrentDictionary<Type, Registration>();

            public SimpleInjectorFilterAttributeFilterProvider(Container container) : base(false)
            {
                _container = container;
            }

            public override IEnumerable<Filter> GetFilters(ControllerContext controllerContext, ActionDescriptor actionDescriptor)
            {
                var filters = base.GetFilters(controllerContext, actionDescriptor).ToArray();

                foreach (var filter in filters)
                {
                    var registration = _registrations.GetOrAdd(filter.Instance.GetType(),
                        type => Lifestyle.Transient.CreateRegistration(type, _container));
                    registration.InitializeInstance(filter.Instance);
                }

                return filters;
            }
        }
    }
}
