/*
 * Boots the web application and authenticates each request from its token. Application_Start sets
 * up view engines, areas, Web API, filters, routes, bundles and FluentValidation. It then builds
 * the Simple Injector container and installs it as the resolver for MVC and Web API.
 * Application_PostAuthenticateRequest turns a valid authorization token into a ClaimsPrincipal on
 * HttpContext.Current.User and records the user name in the session under "UserId", the key the
 * session filters check.
 */
using System;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using System.Web.SessionState;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.ServiceLayer.Process;
using Z.BulkOperations;

namespace Domino.Web
{
    using Domino.AppConfig;
    using Domino.ViewModels;
    using Domino.Security.Utility;
    using Domino.Utility.Extensions;
    using FluentValidation.Mvc;
    using Elmah;
    using SimpleInjector;
    using SimpleInjector.Integration.Web.Mvc;
    using SimpleInjector.Integration.WebApi;
    using SimpleInjector.Packaging;
    using System.Reflection;
    using System.Security.Claims;
    using System.Security.Principal;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using Z.EntityFramework.Extensions;
    using System.Data.Entity;

    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            try
            {
                // Suppresses the X-AspNetMvc-Version response header.
                MvcHandler.DisableMvcResponseHeader = true;
                // Leaves Razor as the only view engine, so view lookup no longer probes WebForms
                // locations.
                ViewEngines.Engines.Clear();
                ViewEngines.Engines.Add(new RazorViewEngine());

                AreaRegistration.RegisterAllAreas();
                
                // Runs before InitApp, which registers Web API controllers against the same
                // GlobalConfiguration.Configuration.
                GlobalConfiguration.Configure(WebApiConfig.Register);

                FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
                RouteConfig.RegisterRoutes(RouteTable.Routes);
                BundleConfig.RegisterBundles(BundleTable.Bundles);

                
                // Passing null installs FluentValidation's model validator provider with its
                // default configuration.
                FluentValidationModelValidatorProvider.Configure(null);
                
                //Init SimpleInjector
                InitApp();
                
            }
            catch (Exception ex)
            {
                // Any startup failure, including a failed container verification or license check,
                // is logged to Elmah and not rethrown, so the application keeps running partly
                // configured.
                ErrorSignal.FromCurrentContext().Raise(ex);
            }
        }

        // ReSharper disable once UnusedMember.Local
        protected void Application_EndRequest(Object sender, EventArgs e)
        {
        }

        // ReSharper disable once UnusedMember.Local
        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
        }

        // ReSharper disable once UnusedMember.Local
        // ReSharper disable once InconsistentNaming
        protected void Application_PreSendRequestHeaders(Object sender, EventArgs e)
        {
        }

        // ReSharper disable once UnusedMember.Local
        protected void Application_PostAuthenticateRequest(object sender, EventArgs e)
        {
            try
            {
                var autType = Request.GetAuthorizationType();
                if (autType == AuthorizationType.None) return;
                var token = Request.ReadTokenValue(autType);
                // Requests with no scheme, an invalid token or unreadable token data stay
                // anonymous instead of failing.
                if (!TokenProvider.IsAuthorizationToken(token, autType)) return;
                var tokenData = TokenProvider.ReadTokenAsTokenData(token, autType);
                if (tokenData == null) return;

                // Name carries the user id and NameIdentifier the user name; the full token data
                // travels as JSON in the UserData claim.
                var claims = new List<Claim>
                {
                    new Claim(ClaimTypes.Name, tokenData.User.UserId),
                    new Claim(ClaimTypes.NameIdentifier, tokenData.User.UserName),
                    new Claim(ClaimTypes.UserData, JsonConvert.SerializeObject(tokenData)),
                    new Claim(@"http://schemas.microsoft.com/accesscontrolservice/2010/07/claims/identityprovider", "ASP.NET Identity"),
                };

                // A non-empty authentication type makes the identity report IsAuthenticated as
                // true.
                var identity = new ClaimsIdentity(claims, "Bearer");
                HttpContext.Current.User = new ClaimsPrincipal(identity);

                // Session state may not be available at this stage of the pipeline, so it is
                // written only when present.
                if (HttpContext.Current.Session != null)
                {
                    HttpContext.Current.Session["UserId"] = tokenData.User.UserName;
                }

            }
            catch (Exception ex)
            {
                ErrorSignal.FromCurrentContext().Raise(ex);
                // Rethrown after logging, so a token-processing failure fails the request.
                throw;
            }
        }

        /// <summary>
        /// Order matters: all registrations, packages included, must happen before Verify locks the
        /// container, and the resolvers switch to Simple Injector only after verification and the
        /// license check succeed.
        /// </summary>
        private static void InitApp()
        {
            //init Simple Injector
            var container = ObjectFactory.Container;

            // This is an extension method from the integration package.
            container.RegisterMvcControllers(Assembly.GetExecutingAssembly());
            container.RegisterWebApiControllers(GlobalConfiguration.Configuration);

            container.RegisterMvcIntegratedFilterProvider();

            // Runs the registrations of each Simple Injector package in the assemblies loaded into
            // the app domain.
            container.RegisterPackages();

            // Throws if any registration cannot be built; Application_Start catches and logs it.
            container.Verify();
            
            SetDbInitializer(container);
            
            // Filters resolve ITokenService through this resolver via
            // GlobalConfiguration.Configuration.DependencyResolver.
            GlobalConfiguration.Configuration.DependencyResolver = new SimpleInjectorWebApiDependencyResolver(container);
            DependencyResolver.SetResolver(new SimpleInjectorDependencyResolver(container));
        }

        /// <summary>
        /// Receives the container but only registers the Entity Framework Extensions license.
        /// </summary>
        private static void SetDbInitializer(Container container)
        {
            RegisterEntityFrameworkExtension();
        }

        /// <summary>
        /// Init EntityFramework Extensions Library
        /// </summary>
        private static void RegisterEntityFrameworkExtension()
        {
            const string user = "<LICENSE_NAME>";
            const string key = "<LICENSE_KEY>";
            
            // An invalid SQL Server provider license throws, aborting InitApp before the resolvers
            // are set.
            LicenseManager.AddLicense(user, key);
            if (!LicenseManager.ValidateLicense(ProviderType.SqlServer)) throw new Exception("Invalid License!");
        }

    } // MvcApplication Class
} // Namespace
