using System;
using System.Reflection;

namespace SimpleInjector.Advanced.Extensions
{
    /// <summary>
    /// Lets the container resolve Lazy&lt;T&gt; for every T it can build (registered services and concrete classes),
    /// so a constructor may take Lazy&lt;IXxxService&gt; and build the service only when it is first used.
    /// </summary>
    public static class LazyExtensions
    {
        private static readonly MethodInfo CreateLazyMethod =
            typeof(LazyExtensions).GetMethod(nameof(CreateLazy), BindingFlags.NonPublic | BindingFlags.Static);

        public static void RegisterLazy(this Container container)
        {
            container.ResolveUnregisteredType += (sender, e) =>
            {
                var lazyType = e.UnregisteredServiceType;
                if (!lazyType.IsGenericType || lazyType.GetGenericTypeDefinition() != typeof(Lazy<>)) return;

                var serviceType = lazyType.GetGenericArguments()[0];
                var producer = container.GetRegistration(serviceType, true);

                var factory = (Func<object>)Delegate.CreateDelegate(typeof(Func<object>), producer,
                    CreateLazyMethod.MakeGenericMethod(serviceType));

                e.Register(Lifestyle.Transient.CreateRegistration(lazyType, factory, container));
            };
        }

        private static object CreateLazy<T>(InstanceProducer producer) where T : class
        {
            return new Lazy<T>(() => (T)producer.GetInstance());
        }
    }
}
