using System;
using System.Reflection;
using Domino.AppConfig;
using Domino.DataLayer.Context;
using Domino.DataLayer.Contracts;
using Domino.Tests.Doubles;
using Domino.ViewModels.Validators;
using FluentValidation;
using SimpleInjector;
using SimpleInjector.Extensions.ExecutionContextScoping;

namespace Domino.Tests.ServiceLayer
{
    /// <summary>
    /// The services as ObjectFactory and InitApp compose them (a fresh container of the same registrations and
    /// packages), with only SQL Server replaced by an InMemoryUnitOfWork; resolved inside a Web API request scope.
    /// </summary>
    internal sealed class ProgramServices : IDisposable
    {
        private readonly Container container;
        private readonly Scope scope;

        public InMemoryUnitOfWork Db { get; } = new InMemoryUnitOfWork();

        public ProgramServices()
        {
            // SystemConfigs (read by the security services) is loaded from the site's settings file as the Web tests do
            Domino.Tests.Web.SiteSettings.Load();
            container = (Container)typeof(ObjectFactory).GetMethod("ConfigSimpleInjector", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            // the packages InitApp's RegisterPackages runs; validators are taken from the assembly that holds them, as
            // scanning every loaded assembly fails here on System.Web.Mvc (System.Web.WebPages.Razor is not deployed to tests)
            new AutoMapperDependencyResolver().RegisterServices(container);
            // MongoDbDependancyResolver's registration; its BsonClassMap set-up (not thread-safe, and unused by these rules) is left out
            container.Register(typeof(INoSqlContext), typeof(NoSqlContext), Lifestyle.Singleton);
            container.Register<IValidatorFactory, FluentValidatorFactory>(Lifestyle.Singleton);
            container.Register(typeof(IValidator<>), new[] { typeof(UndefinedValidator<>).Assembly });
            container.RegisterConditional(typeof(IValidator<>), typeof(UndefinedValidator<>), Lifestyle.Singleton, context => !context.Handled);
            container.Options.AllowOverridingRegistrations = true;
            container.RegisterSingleton<IUnitOfWork>(Db);
            scope = container.BeginExecutionContextScope();
        }

        public T Get<T>() where T : class => container.GetInstance<T>();

        public void Dispose() => scope.Dispose();
    }
}
