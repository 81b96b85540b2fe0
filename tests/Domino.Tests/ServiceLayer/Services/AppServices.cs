using System;
using System.Reflection;
using Domino.AppConfig;
using Domino.DataLayer.Contracts;
using Domino.Tests.Doubles;
using SimpleInjector;
using SimpleInjector.Extensions.ExecutionContextScoping;

namespace Domino.Tests.ServiceLayer.Services
{
    /// <summary>
    /// A fresh container of ObjectFactory's registrations and the packages InitApp adds, with SQL Server replaced
    /// by an InMemoryUnitOfWork; services resolve inside a Web API request scope (HttpContext is null here).
    /// The security settings (SystemConfigs) come from the site's own SecurityConfig.json (SiteSettings): classes
    /// using this join the "TestSite" collection, as the site path is process-wide while it is set.
    /// </summary>
    internal sealed class AppServices : IDisposable
    {
        private readonly Container container;
        private readonly Scope scope;

        public InMemoryUnitOfWork Db { get; } = new InMemoryUnitOfWork();

        /// <summary>
        /// Settings are loaded once per process.
        /// </summary>
        static AppServices() => Domino.Tests.Web.SiteSettings.Load();

        public AppServices()
        {
            // Reapplied on every construction, since a TestSite may have pointed configuration at
            // its own site.
            Domino.Tests.Web.SiteSettings.UseTheTestsConfiguration();
            // The setup method is not public, so it is invoked through reflection.
            container = (Container)typeof(ObjectFactory).GetMethod("ConfigSimpleInjector", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // Overriding is allowed only for the unit of work, then turned off so any later
            // duplicate registration fails.
            container.Options.AllowOverridingRegistrations = true;
            // A singleton, so every service in this container writes to Db, where the test reads
            // it.
            container.RegisterSingleton<IUnitOfWork>(Db);
            container.Options.AllowOverridingRegistrations = false;
            container.RegisterPackages();
            // Scoped registrations resolve only inside this scope, which Dispose ends.
            scope = container.BeginExecutionContextScope();
        }

        public T Get<T>() where T : class => container.GetInstance<T>();

        public void Dispose() => scope.Dispose();
    }
}
