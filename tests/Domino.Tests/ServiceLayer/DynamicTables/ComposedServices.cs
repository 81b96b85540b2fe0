using System;
using System.IO;
using System.Linq;
using Domino.Cache;
using Domino.ChartHandler;
using Domino.ConnectedService.Contract;
using Domino.DataLayer.Contracts;
using Domino.FileIO.Excel;
using Domino.FileStorage;
using Domino.FileStorage.Storage;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.Tests.Doubles;
using Domino.Tests.FileIO;
using Domino.Utility.Helper;
using Domino.AppConfig.Pakage.ActionLogger;
using Domino.Utility;
using Microsoft.Extensions.Caching.Memory;
using AutoMapper;
using Domino.AppConfig.Pakage.AutoMapper;
using SimpleInjector;
using SimpleInjector.Extensions.ExecutionContextScoping;
using SimpleInjector.Integration.WebApi;

namespace Domino.Tests.ServiceLayer
{
    /// <summary>
    /// The program's container (002 ObjectFactory + its packages: AutoMapper, ActionLogger, FluentValidation, MongoDB) with the
    /// SQL Server unit of work replaced by the in-memory double; one container (and unit of work) per test.
    /// Classes using it join the "TestSite" collection (a TestSite is set while the security settings are first read).
    /// </summary>
    public sealed class ComposedServices
    {
        // Once System.Web hosting has been touched (a TestSite), Mono reads every setting through the (empty) site
        // configuration: the services that read the database settings in their constructors are made when the test
        // assembly loads (ReadDatabaseSettings), and the security settings (SystemConfigs, read by TokenService from
        // ~/SecurityConfig.json of the site) are read later under a TestSite.
        private static INoSqlContext NoSql;
        private static IProcessService Process;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ReadDatabaseSettings()
        {
            NoSql = new Domino.DataLayer.Context.NoSqlContext();
            Process = new ProcessService(new MapperConfiguration(c => c.AddProfile(new MappingProfile())).CreateMapper());
        }

        static ComposedServices()
        {
            using (var site = new TestSite())
            {
                File.WriteAllText(site.MapPath("~/SecurityConfig.json"), "{}");
                SystemConfigs.GetSecurityConfigs();
            }
        }

        public InMemoryUnitOfWork Uow { get; } = new InMemoryUnitOfWork();
        private readonly Container container = new Container();
        private static readonly object NoSqlLock = new object();

        public ComposedServices()
        {
            var c = container;
            // the program's scope outside a web request (WebApiRequestLifestyle), one scope per composition
            c.Options.DefaultScopedLifestyle = new WebApiRequestLifestyle();
            c.Options.SuppressLifestyleMismatchVerification = true;
            c.RegisterSingleton<IUnitOfWork>(Uow);
            c.RegisterSingleton<IMemoryCache>(new MemoryCache(Microsoft.Extensions.Options.Options.Create(new MemoryCacheOptions())));
            c.Register<IChartService, ChartService>(Lifestyle.Scoped);
            c.Register<ICacheProvider, CacheProvider>(Lifestyle.Scoped);
            c.Register<ITokenService, TokenService>(Lifestyle.Scoped);
            c.Register<IExcelWriter, ExcelWriter>(Lifestyle.Scoped);
            c.Register<IExcelReader, ExcelReader>(Lifestyle.Scoped);
            c.Register<ISimpleFileStorage, SimpleFileStorage>(Lifestyle.Scoped);
            c.Register<ICacheableFileStorage, CacheableFileStorage>(Lifestyle.Scoped);
            c.Register<IBinaryFileStorage, BinaryFileStorage>(Lifestyle.Scoped);
            c.Register<IMonthlyFileStorage, MonthlyFileStorage>(Lifestyle.Scoped);
            c.Register<ISSOService, SSOService>(Lifestyle.Scoped);
            foreach (var type in typeof(IUserService).Assembly.GetExportedTypes()
                         .Where(t => t.Namespace == Domino.CommonResource.Constants.Titles.ServicesPath && t.GetInterfaces().Any()))
                c.Register(type.GetInterfaces().Single(), type, Lifestyle.Scoped);
            new AutoMapperDependencyResolver().RegisterServices(c);
            new ActionLoggerDependancyResolver().RegisterServices(c);
            // FluentValidationDependencyResolver's registrations, scanning the project's own assemblies: under the
            // test runner the AppDomain also holds System.Web.Mvc, whose types Mono cannot load (its MVC provider set-up is left out)
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name.StartsWith("Domino.")).ToList();
            c.Register<FluentValidation.IValidatorFactory, FluentValidatorFactory>(Lifestyle.Singleton);
            c.Register(typeof(FluentValidation.IValidator<>), assemblies);
            c.RegisterConditional(typeof(FluentValidation.IValidator<>), typeof(Domino.ViewModels.Validators.UndefinedValidator<>), Lifestyle.Singleton, ctx => !ctx.Handled);
            lock (NoSqlLock)
                new Domino.AppConfig.Pakage.MongoDbDependancyResolver().RegisterServices(c);
            // the NoSqlContext and ProcessService made at load (the same classes the registrations above would make)
            c.Options.AllowOverridingRegistrations = true;
            c.RegisterSingleton(NoSql);
            c.RegisterSingleton(Process);
        }

        public T Get<T>() where T : class
        {
            scope = scope ?? container.BeginExecutionContextScope();
            return container.GetInstance<T>();
        }

        private Scope scope;
    }
}

namespace System.Runtime.CompilerServices
{
    // net48 lacks the attribute; the compiler only needs its name to run ComposedServices.ReadDatabaseSettings at load
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
