/*
 * Builds the Simple Injector container the application resolves its services from. Scoped
 * registrations last for one web request: the MVC request lifestyle is used when
 * HttpContext.Current exists, and the Web API request lifestyle otherwise. Hand-listed
 * infrastructure services are registered scoped, and a single memory cache is shared. Every public
 * type in the services namespace of IUserService's assembly that has an interface is then
 * registered scoped against that interface.
 */
using Domino.CommonResource;
using Domino.ChartHandler;
using Domino.Cache;
using Domino.DataLayer.Context;
using Domino.DataLayer.Contracts;
using Domino.FileIO.Excel;
using Domino.FileStorage;
using Domino.FileStorage.Storage;
using Domino.ServiceLayer;
using Domino.Utility;
using Domino.Security.Handler;
using Domino.ConnectedService.Contract;
using SimpleInjector;
using SimpleInjector.Advanced;
using SimpleInjector.Advanced.Extensions;
using SimpleInjector.Integration.Web;
using SimpleInjector.Integration.WebApi;
using System.Linq;
using System.Web;
using Microsoft.Extensions.Caching.Memory;

namespace Domino.AppConfig
{
    public static class ObjectFactory
    {
        /// <summary>
        /// The container is built by the static initializer on first access to ObjectFactory, so an
        /// exception while building surfaces as a TypeInitializationException.
        /// </summary>
        public static readonly Container Container = ConfigSimpleInjector();

        private static Container ConfigSimpleInjector()
        {
            var container = new Container();

            // Turns off Simple Injector's check that reports a component depending on one with a
            // shorter lifestyle, such as a singleton holding a scoped service.
            container.Options.SuppressLifestyleMismatchVerification = true;

            var webRequestOrWebApiRequest = Lifestyle.CreateHybrid(
                () => HttpContext.Current != null,
                new WebRequestLifestyle(),
                new WebApiRequestLifestyle());

            container.Options.DefaultScopedLifestyle = webRequestOrWebApiRequest;

            container.Register(typeof(IUnitOfWork), typeof(DominoDbContext), Lifestyle.Scoped);

            var memCacheOption = new MemoryCacheOptions();
            var memoryCache = new MemoryCache(Microsoft.Extensions.Options.Options.Create(memCacheOption));
            // One MemoryCache with default options is created here and handed to every resolve,
            // across all requests.
            container.RegisterSingleton(typeof(IMemoryCache), memoryCache);

            container.Register(typeof(IChartService), typeof(ChartService), Lifestyle.Scoped);
            container.Register(typeof(ICacheProvider), typeof(CacheProvider), Lifestyle.Scoped);
            container.Register(typeof(ITokenService), typeof(TokenService), Lifestyle.Scoped);
            container.Register(typeof(IExcelWriter), typeof(ExcelWriter), Lifestyle.Scoped);
            container.Register(typeof(IExcelReader), typeof(ExcelReader), Lifestyle.Scoped);
            container.Register(typeof(ISimpleFileStorage), typeof(SimpleFileStorage), Lifestyle.Scoped);
            container.Register(typeof(ICacheableFileStorage), typeof(CacheableFileStorage), Lifestyle.Scoped);
            container.Register(typeof(IBinaryFileStorage), typeof(BinaryFileStorage), Lifestyle.Scoped);
            container.Register(typeof(IMonthlyFileStorage), typeof(MonthlyFileStorage), Lifestyle.Scoped);
            container.Register(typeof(ISSOService), typeof(SSOService), Lifestyle.Scoped);

            // Keeps exported types whose namespace equals the ServicesPath constant and that
            // implement at least one interface, inherited ones included; Single() throws if a type
            // has more than one, because each is registered against exactly one interface.
            var services = typeof(IUserService).Assembly
                                               .GetExportedTypes().Where(type => type.Namespace == CommonResource.Constants.Titles.ServicesPath)
                                               .Where(type => type.GetInterfaces().Any())
                                               .Select(type => new { Service = type.GetInterfaces().Single(), Implementation = type });

            foreach (var services1 in services)
            {
                container.Register(services1.Service, services1.Implementation, Lifestyle.Scoped);
            }

            container.RegisterLazy();

            return container;
        }
    }
}
