/*
 * Checks the web startup in three places: the SimpleInjector container with the MVC and Web API
 * registrations and packages, the routes and JSON formatter that WebApiConfig.Register sets up,
 * and the CheckPeriodAttribute filter. The container and the Web API config both call
 * SiteSettings.Load first, so configuration is read from the site root. The container is composed
 * and verified once through a static Lazy and shared by every theory case. The filter test builds
 * its action context by hand and needs no site settings.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using System.Web.Http.Hosting;
using System.Web.Http.Routing;
using Domino.AppConfig;
using Domino.CommonResource.Enums;
using Domino.Web;
using Domino.Web.Controllers;
using Domino.Web.Controllers.Api;
using Domino.Web.Filters;
using Newtonsoft.Json.Serialization;
using SimpleInjector;
using SimpleInjector.Extensions.ExecutionContextScoping;
using SimpleInjector.Integration.Web.Mvc;
using SimpleInjector.Integration.WebApi;
using Xunit;

namespace Domino.Tests.Web
{
    /// <summary>The container as MvcApplication.InitApp composes it, behind the licence step.</summary>
    [Collection("TestSite")]
    public class ContainerTests
    {
        /// <summary>
        /// ObjectFactory.Container is a shared static instance. The Lazy keeps registration and
        /// Verify to a single run, however many cases use it.
        /// </summary>
        private static readonly Lazy<Container> Composed = new Lazy<Container>(() =>
        {
            SiteSettings.Load();
            var container = ObjectFactory.Container;
            container.RegisterMvcControllers(typeof(MvcApplication).Assembly);
            container.RegisterWebApiControllers(GlobalConfiguration.Configuration);
            container.RegisterMvcIntegratedFilterProvider();
            container.RegisterPackages();
            // Verify builds every registration, so a missing dependency fails here rather than
            // when a controller is resolved.
            container.Verify();
            return container;
        });

        [Theory]
        [InlineData(typeof(TreeController))]
        [InlineData(typeof(ChangeLogController))]
        [InlineData(typeof(BasicInfoController))]
        public void ComposedContainerVerifiesAndBuildsControllers(Type controllerType)
        {
            var container = Composed.Value;

            // Controllers are resolved inside an execution-context scope, so that registrations
            // with a scoped lifestyle can be built outside a web request.
            using (container.BeginExecutionContextScope())
            {
                Assert.IsType(controllerType, container.GetInstance(controllerType));
            }
        }
    }

    [Collection("TestSite")]
    public class WebApiConfigTests
    {
        /// <summary>
        /// Each call builds a fresh configuration. EnsureInitialized completes the routes and
        /// formatters before tests read them.
        /// </summary>
        private static HttpConfiguration Configure()
        {
            SiteSettings.Load();
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            config.EnsureInitialized();
            return config;
        }

        [Theory]
        [InlineData("GET", "api/changelog/filterby", "ChangeLog", "FilterBy")]
        [InlineData("GET", "api/tree/filterby", "Tree", "FilterBy")]
        [InlineData("POST", "api/tree/post", "Tree", "Post")]
        public void ApiRoutesReachTheirActions(string method, string path, string controller, string action)
        {
            var config = Configure();
            var request = new HttpRequestMessage(new HttpMethod(method), "http://localhost/" + path);
            // This only matches a route; a null result means no route accepts the path.
            var routeData = config.Routes.GetRouteData(request);
            Assert.NotNull(routeData);
            // The controller selector reads the configuration and route data from the request, so
            // both are attached before selection.
            request.Properties[HttpPropertyKeys.HttpConfigurationKey] = config;
            request.SetRouteData(routeData);

            // For example, POST api/tree/post should select controller Tree and action Post.
            var descriptor = new DefaultHttpControllerSelector(config).SelectController(request);
            var context = new HttpControllerContext(config, routeData, request) { ControllerDescriptor = descriptor };
            var selected = new ApiControllerActionSelector().SelectAction(context);

            Assert.Equal(controller, descriptor.ControllerName);
            Assert.Equal(action, selected.ActionName);
        }

        [Fact]
        public void JsonIsCamelCasedAndCleansIncomingStrings()
        {
            var json = Configure().Formatters.JsonFormatter;

            Assert.IsType<CamelCasePropertyNamesContractResolver>(json.SerializerSettings.ContractResolver);
            // The JSON formatter must also accept application/octet-stream bodies.
            Assert.Contains(json.SupportedMediaTypes, m => m.MediaType == "application/octet-stream");

            // The incoming value has surrounding spaces and ends in Arabic yeh. The assertion
            // below expects it trimmed and ending in Persian yeh.
            var read = Newtonsoft.Json.JsonConvert.DeserializeObject<Holder>("{\"name\":\"  علي  \"}", json.SerializerSettings);
            // Holder's property Name must serialize as the camel-cased "name".
            Assert.Contains("\"name\"", Newtonsoft.Json.JsonConvert.SerializeObject(new Holder { Name = "x" }, json.SerializerSettings));
            Assert.Equal("علی", read.Name);
        }

        public class Holder
        {
            public string Name { get; set; }
        }
    }

    public class StartupFilterTests
    {
        [Theory]
        [InlineData("Tree", true)]
        [InlineData("Mapping", false)]
        public void CheckPeriodRefusesRequestsWithoutAPeriodToken(string controller, bool refused)
        {
            // The request carries no token at all, so the filter sees no period token.
            var config = new HttpConfiguration();
            var context = new HttpActionContext
            {
                ControllerContext = new HttpControllerContext
                {
                    Configuration = config,
                    Request = new HttpRequestMessage(HttpMethod.Post, "http://localhost/api/x/post"),
                    ControllerDescriptor = new HttpControllerDescriptor(config, controller, typeof(ApiController))
                }
            };

            // By this theory's cases, a controller named in the attribute (Tree) is refused and
            // one not named (Mapping) is let through.
            new CheckPeriodAttribute(ControllerName.Tree, ControllerName.Period).OnActionExecuting(context);

            // A null response means the filter did not stop the request.
            Assert.Equal(refused ? (HttpStatusCode)CustomHttpStatusCodes.InvalidAft : (HttpStatusCode?)null, context.Response?.StatusCode);
        }
    }
}
