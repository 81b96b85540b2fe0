using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Web.Http;
using Domino.AppConfig;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.ServiceLayer.Process;
using Domino.Tests.Doubles;
using Domino.Tests.FileIO;
using Domino.ViewModels;
using Domino.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleInjector;
using SimpleInjector.Integration.Web.Mvc;
using SimpleInjector.Integration.WebApi;

namespace Domino.Tests.Web.Jobs
{
    /// <summary>
    /// The site as InitApp composes it (behind the licence step), with SQL Server (IUnitOfWork), MongoDB (INoSqlContext) and the
    /// ProcessManager database replaced by in-memory doubles; the real WebApiConfig is hosted in an in-memory HttpServer, and files go to a
    /// temporary site root. SignIn issues a token through the real ITokenService, as the login does.
    /// </summary>
    internal sealed class JobSite : IDisposable
    {
        private readonly TestSite site;
        private readonly Container container;
        private readonly HttpServer server;
        private readonly HttpClient client;

        public InMemoryUnitOfWork Db { get; } = new InMemoryUnitOfWork();

        public InMemoryNoSqlContext Mongo { get; } = new InMemoryNoSqlContext();

        public string Root => site.Root;

        public JobSite()
        {
            SiteSettings.Load();
            site = new TestSite();
            // ConfigSimpleInjector is private and static, so it is reached by name through
            // reflection. If it is renamed, every JobSite fails at construction.
            container = (Container)typeof(ObjectFactory).GetMethod("ConfigSimpleInjector", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            container.RegisterMvcControllers(typeof(MvcApplication).Assembly);
            container.RegisterWebApiControllers(config);
            container.RegisterPackages();
            // Overriding is allowed only while the two doubles are registered and is switched off
            // again. Any other duplicate registration still fails, as it does on the site.
            container.Options.AllowOverridingRegistrations = true;
            container.RegisterSingleton<IUnitOfWork>(Db);
            container.RegisterSingleton<INoSqlContext>(Mongo);
            container.Options.AllowOverridingRegistrations = false;
            // The ProcessManager database (PM), which ProcessInfoProvider and ProcessService reach through their own MongoClient, is
            // replaced like SQL Server and MongoDB: both read and write its "ProcessingItem" collection in the MongoDB double.
            var processes = Mongo.Set<ProcessingItem>("ProcessingItem", DataBaseInfo.GetProcessDataBaseName());
            // processcol is a static field, so it is set for the whole process. Each new JobSite
            // overwrites it with its own double's collection.
            typeof(ProcessInfoProvider).GetField("processcol", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, processes);
            // Every ProcessService the container builds gets the double's collection after
            // construction. The field name "_collection" has to match the real field.
            container.RegisterInitializer<ProcessService>(s => typeof(ProcessService).GetField("_collection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(s, processes));

            config.DependencyResolver = new SimpleInjectorWebApiDependencyResolver(container);
            // The Web API and MVC resolvers are process-wide. The JobSite created last wins, which
            // is why the tests share the "TestSite" collection and xUnit runs them one at a time.
            GlobalConfiguration.Configuration.DependencyResolver = config.DependencyResolver;
            System.Web.Mvc.DependencyResolver.SetResolver(new SimpleInjectorDependencyResolver(container));
            // Full error details put the server's exception in the response body, so a failing
            // assert prints it.
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            // Initialization happens before HttpServer is created, so routes and filters are built
            // once, up front.
            config.EnsureInitialized();
            server = new HttpServer(config);
            client = new HttpClient(server) { BaseAddress = new Uri("http://localhost/") };
        }

        public T Get<T>() where T : class => container.GetInstance<T>();

        /// <summary>
        /// Issues the user's tokens through ITokenService.GenerateToken, as the login does, and sends the mini token (the one
        /// the login hands the client) in its header from now on.
        /// </summary>
        public string SignIn(TokenUserInfo user, TokenCompanyInfo company, TokenPeriodInfo period, params PermissionType[] permissions)
        {
            // A null company or period sends 0 as its id.
            var request = new TokenRequest
            {
                UserId = user.UserId,
                UserName = user.UserName,
                TokenData = new TokenData { User = user, Company = company, Period = period },
                CompanyId = company?.Id ?? 0,
                PeriodId = period?.Id ?? 0,
                Permissions = permissions.ToList()
            };
            // The mini-token data is filled before GenerateToken runs. Item2 of the result is the
            // mini token.
            request.FillMiniTokenData();
            var miniToken = Get<ITokenService>().GenerateToken(request).Item2;
            UseToken(miniToken);
            return miniToken;
        }

        /// <summary>Sends this mini token in its header from now on (as the client does with the one its login got).</summary>
        public void UseToken(string miniToken)
        {
            // Add would append a second value for the header, so the old token is removed first.
            // Otherwise a second SignIn would send both tokens.
            client.DefaultRequestHeaders.Remove("Dmo_cur_ucp");
            client.DefaultRequestHeaders.Add("Dmo_cur_ucp", miniToken);
        }

        /// <summary>
        /// An MVC controller from the site's container, with a ControllerContext over the current request and a session,
        /// as the MVC host gives it; the test calls the action directly.
        /// </summary>
        public T Mvc<T>() where T : System.Web.Mvc.Controller
        {
            var context = System.Web.HttpContext.Current;
            // A session is attached only once per HttpContext. Later calls reuse it and keep its
            // state: InProc, cookie mode, 20-minute timeout.
            if (context.Session == null)
                System.Web.SessionState.SessionStateUtility.AddHttpSessionStateToContext(context, new System.Web.SessionState.HttpSessionStateContainer(
                    Guid.NewGuid().ToString("N"), new System.Web.SessionState.SessionStateItemCollection(), new System.Web.HttpStaticObjectsCollection(),
                    20, true, System.Web.HttpCookieMode.UseCookies, System.Web.SessionState.SessionStateMode.InProc, false));
            var controller = Get<T>();
            var routeData = new System.Web.Routing.RouteData();
            // "ReportsController" becomes the route value "Reports".
            routeData.Values["controller"] = typeof(T).Name.Replace("Controller", "");
            controller.ControllerContext = new System.Web.Mvc.ControllerContext(new System.Web.HttpContextWrapper(context), routeData, controller);
            return controller;
        }

        public HttpResponseMessage Send(HttpMethod method, string path, object body = null)
        {
            // The web host gives every request a body, an empty one for a GET.
            var request = new HttpRequestMessage(method, path)
            {
                Content = body == null ? (HttpContent)new ByteArrayContent(new byte[0]) : new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            };
            // ...and hands the request's HttpContext along (the filters read the client's address from it).
            if (System.Web.HttpContext.Current != null)
                request.Properties["MS_HttpContext"] = new System.Web.HttpContextWrapper(System.Web.HttpContext.Current);
            // The call blocks until the in-memory server has answered.
            return client.SendAsync(request).GetAwaiter().GetResult();
        }

        public HttpResponseMessage GetFrom(string path) => Send(HttpMethod.Get, path);

        public HttpResponseMessage Post(string path, object body) => Send(HttpMethod.Post, path, body);

        /// <summary>The response's JSON (camelCased by WebApiConfig).</summary>
        public static JToken Json(HttpResponseMessage response) => JToken.Parse(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());

        public void Dispose()
        {
            // The client and server are disposed first, and the site, which holds the temporary
            // root, last.
            client.Dispose();
            server.Dispose();
            site.Dispose();
        }
    }
}
