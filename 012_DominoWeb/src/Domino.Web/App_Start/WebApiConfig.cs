/*
 * Configures Web API at startup, called once through GlobalConfiguration.Configure in
 * MvcApplication. In secure mode it first swaps the route handler used for controller routes. It
 * then maps attribute and conventional routes and tunes the JSON formatter. Finally it relaxes the
 * MVC anti-forgery identity checks and adds the server-date filter, plus Elmah exception logging
 * in development or when enabled.
 */
using System;
using System.Web.Http;
using System.Web.Http.ExceptionHandling;
using System.Web.Http.Filters;
using Domino.Utility.Extensions;
using Newtonsoft.Json.Serialization;

namespace Domino.Web
{
    using System.Reflection;
    using System.Net.Http.Headers;
    using System.Web.Helpers;
    using System.Web.Http.WebHost;
    using Domino.CommonResource.Constants;
    using Domino.Utility.Helper;
    using Domino.Web.Filters;
    using Newtonsoft.Json;

    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            if (SystemConfigs.SecureMode)
            {
                // In secure mode, the private static lazy singleton of HttpControllerRouteHandler
                // is overwritten so web-hosted Web API routes get
                // SessionHttpControllerRouteHandler; the filters here read
                // HttpContext.Current.Session. If the field is not found, the default handler
                // stays.
                var field = typeof(HttpControllerRouteHandler).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic);
                if (field != null)
                    field.SetValue(null, new Lazy<HttpControllerRouteHandler>(() => new SessionHttpControllerRouteHandler(), true));
            }

            //WebApi Routings
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );

            // json camelCase
            config.Formatters.JsonFormatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();

            // StringConverter
            config.Formatters.JsonFormatter.SerializerSettings.Converters.Add(new Utility.Helper.JsonStringConverter());

            // json  webapi2 fix
            config.Formatters.JsonFormatter.UseDataContractJsonSerializer = false;

            // json but as Content-Type: application/octet-stream
            config.Formatters.JsonFormatter.SupportedMediaTypes.Add(new MediaTypeHeaderValue("application/octet-stream"));

            // Turns off the MVC anti-forgery system's heuristic checks on the current identity;
            // this affects MVC form validation, not the Web API filters.
            AntiForgeryConfig.SuppressIdentityHeuristicChecks = true;

            // filters
            config.Filters.Add(new DateHeaderActionFilter());

            //Elmah Log
            if (EnvironmentData.IsDevelopment || SystemConfigs.EnableElmah)
            {
                config.Services.Add(typeof(IExceptionLogger), new Elmah.Contrib.WebApi.ElmahExceptionLogger());
            }
        }
    }
}
