/*
 * Extension methods that pull authentication tokens, the HTTP verb, the client IP, controller and
 * action names, action arguments, request and response bodies, and route data out of Web API, MVC
 * and classic ASP.NET request and filter contexts. Most lookups have one overload per context
 * type, because each stack exposes headers differently. GetAuthorizationType checks for the full
 * token before the mini token, and ReadTokenValue uses that result to choose a getter. Private
 * Has* helpers decide whether a token is present, and public Get* helpers return its raw value.
 * The only shared state is the constant header, property and argument names.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Mvc;

namespace Domino.Utility.Extensions
{
    public static class HttpContextExtensions
    {
        #region Properties & Fields - Non-Public

        /// <summary>
        /// Request property key that GetClientIpAddress tries second, when no hosting HttpContext
        /// wrapper was found. Its value's Address member is read dynamically.
        /// </summary>
        private const string RemoteEndpointMessage = "System.ServiceModel.Channels.RemoteEndpointMessageProperty";
        /// <summary>
        /// Request property key under which the hosting HttpContext wrapper is stored.
        /// GetClientIpAddress tries it first to read UserHostAddress.
        /// </summary>
        private const string HttpContext = "MS_HttpContext";
        /// <summary>
        /// Full-token header name, also used as the query-string key by the HttpRequest overloads.
        /// The Web API overloads read the typed Headers.Authorization property instead of this
        /// name.
        /// </summary>
        private static readonly string TokenHeader = "Authorization";
        /// <summary>
        /// Mini-token header name, also used as the query-string key by the HttpRequest overloads.
        /// </summary>
        private static readonly string MiniTokenHeader = "Dmo_cur_ucp";
        /// <summary>
        /// Action-argument key of the bound request model, read by ReadControllerName and
        /// ReadModelFromRequestBody.
        /// </summary>
        private static readonly string InputObjectName = "model";

        #endregion

        #region Methods - Public

        /// <summary>
        /// Full wins when both tokens are present, and Empty means neither was found. Here presence
        /// only means the typed Authorization header is non-null, or the mini header name exists,
        /// even with a blank value.
        /// </summary>
        public static AuthorizationType GetAuthorizationType(this HttpActionContext actionContext)
        {
            if (HasTokenHeader(actionContext))
                return AuthorizationType.Full;

            if (HasMiniTokenHeader(actionContext))
                return AuthorizationType.Mini;

            return AuthorizationType.Empty;
        }

        /// <summary>
        /// Both checks only compare the header against null, so a header that is present but empty
        /// still selects Full or Mini.
        /// </summary>
        public static AuthorizationType GetAuthorizationType(this ActionExecutingContext actionContext)
        {
            if (HasTokenHeader(actionContext))
                return AuthorizationType.Full;

            if (HasMiniTokenHeader(actionContext))
                return AuthorizationType.Mini;

            return AuthorizationType.Empty;
        }

        /// <summary>
        /// Unlike the executing-context overload, this one needs a non-whitespace value. For
        /// example, an Authorization header holding spaces is skipped and the mini header is
        /// checked instead.
        /// </summary>
        public static AuthorizationType GetAuthorizationType(this ActionExecutedContext actionContext)
        {
            if (HasTokenHeader(actionContext))
                return AuthorizationType.Full;

            if (HasMiniTokenHeader(actionContext))
                return AuthorizationType.Mini;

            return AuthorizationType.Empty;
        }

        /// <summary>
        /// Same rules as the HttpActionContext overload: a non-null typed Authorization header, or
        /// a mini header name that is present.
        /// </summary>
        public static AuthorizationType GetAuthorizationType(this HttpActionExecutedContext context)
        {
            if (HasTokenHeader(context))
                return AuthorizationType.Full;

            if (HasMiniTokenHeader(context))
                return AuthorizationType.Mini;

            return AuthorizationType.Empty;
        }

        public static AuthorizationType GetAuthorizationType(this HttpRequestMessage request)
        {
            if (request.HasTokenHeader())
                return AuthorizationType.Full;

            if (request.HasMiniTokenHeader())
                return AuthorizationType.Mini;

            return AuthorizationType.Empty;
        }

        /// <summary>
        /// Values made only of whitespace count as absent for both tokens.
        /// </summary>
        public static AuthorizationType GetAuthorizationType(this HttpRequestBase request)
        {
            if (request.HasTokenHeader())
                return AuthorizationType.Full;

            if (request.HasMiniTokenHeader())
                return AuthorizationType.Mini;

            return AuthorizationType.Empty;
        }

        /// <summary>
        /// Each token may arrive in the query string or in a header. The query value is checked
        /// first, and the header only when the query value is null or empty.
        /// </summary>
        public static AuthorizationType GetAuthorizationType(this HttpRequest request)
        {
            if (request.HasTokenHeader())
                return AuthorizationType.Full;

            if (request.HasMiniTokenHeader())
                return AuthorizationType.Mini;

            return AuthorizationType.Empty;
        }

        /// <summary>
        /// Anything other than Full, Empty included, goes to the mini getter. With neither header
        /// present, the Web API mini getter returns null because TryGetValues finds nothing.
        /// </summary>
        public static string ReadTokenValue(this HttpActionContext actionContext)
        {
            if (actionContext.GetAuthorizationType() == AuthorizationType.Full)
                return actionContext.GetTokenFromHeader();
            else
                return actionContext.GetMiniTokenFromHeader();
        }

        /// <summary>
        /// The detection and the getters both read HttpContext.Request.Headers, so a header judged
        /// present is the one returned.
        /// </summary>
        public static string ReadTokenValue(this ActionExecutingContext actionContext)
        {
            if (actionContext.GetAuthorizationType() == AuthorizationType.Full)
                return actionContext.GetTokenFromHeader();
            else
                return actionContext.GetMiniTokenFromHeader();
        }

        public static string ReadTokenValue(this ActionExecutedContext actionContext)
        {
            if (actionContext.GetAuthorizationType() == AuthorizationType.Full)
                return actionContext.GetTokenFromHeader();
            else
                return actionContext.GetMiniTokenFromHeader();
        }

        public static string ReadTokenValue(this HttpActionExecutedContext actionContext)
        {
            if (actionContext.GetAuthorizationType() == AuthorizationType.Full)
                return actionContext.GetTokenFromHeader();
            else
                return actionContext.GetMiniTokenFromHeader();
        }

        /// <summary>
        /// Detection and reading both use the typed HttpRequestMessage headers, so Full always has
        /// a non-null Authorization value to format.
        /// </summary>
        public static string ReadTokenValue(this HttpRequestMessage request)
        {
            if (request.GetAuthorizationType() == AuthorizationType.Full)
                return request.GetTokenFromHeader();
            else
                return request.GetMiniTokenFromHeader();
        }

        public static string ReadTokenValue(this HttpRequestBase request)
        {
            if (request.GetAuthorizationType() == AuthorizationType.Full)
                return request.GetTokenFromHeader();
            else
                return request.GetMiniTokenFromHeader();
        }

        /// <summary>
        /// The value returned comes from the same query-then-header order that detection used.
        /// </summary>
        public static string ReadTokenValue(this HttpRequest request)
        {
            if (request.GetAuthorizationType() == AuthorizationType.Full)
                return request.GetTokenFromHeader();
            else
                return request.GetMiniTokenFromHeader();
        }

        /// <summary>
        /// Skips detection and trusts the caller. If Full is passed when no Authorization header
        /// exists, GetTokenFromHeader calls ToString on a null value and throws
        /// NullReferenceException.
        /// </summary>
        public static string ReadTokenValue(this HttpActionContext actionContext, AuthorizationType authorizationType)
        {
            if (authorizationType == AuthorizationType.Full)
                return actionContext.GetTokenFromHeader();
            else
                return actionContext.GetMiniTokenFromHeader();
        }

        public static string ReadTokenValue(this ActionExecutedContext actionContext, AuthorizationType authorizationType)
        {
            if (authorizationType == AuthorizationType.Full)
                return actionContext.GetTokenFromHeader();
            else
                return actionContext.GetMiniTokenFromHeader();
        }

        public static string ReadTokenValue(this HttpActionExecutedContext actionContext, AuthorizationType authorizationType)
        {
            if (authorizationType == AuthorizationType.Full)
                return actionContext.GetTokenFromHeader();
            else
                return actionContext.GetMiniTokenFromHeader();
        }

        /// <summary>
        /// As with the other explicit-type overloads, passing Full requires a non-null
        /// Authorization header.
        /// </summary>
        public static string ReadTokenValue(this HttpRequestMessage request, AuthorizationType authorizationType)
        {
            if (authorizationType == AuthorizationType.Full)
                return request.GetTokenFromHeader();
            else
                return request.GetMiniTokenFromHeader();
        }

        public static string ReadTokenValue(this HttpRequestBase request, AuthorizationType authorizationType)
        {
            if (authorizationType == AuthorizationType.Full)
                return request.GetTokenFromHeader();
            else
                return request.GetMiniTokenFromHeader();
        }

        public static string ReadTokenValue(this HttpRequest request, AuthorizationType authorizationType)
        {
            if (authorizationType == AuthorizationType.Full)
                return request.GetTokenFromHeader();
            else
                return request.GetMiniTokenFromHeader();
        }

        /// <summary>
        /// Returns AuthenticationHeaderValue.ToString(), which joins the scheme and parameter with
        /// a space, giving for example "Bearer abc". The header must be non-null.
        /// </summary>
        public static string GetTokenFromHeader(this HttpActionContext actionContext)
        {
            return actionContext.Request.Headers.Authorization.ToString();
        }

        /// <summary>
        /// NameValueCollection.Get returns null when the header is missing, and joins repeated
        /// values with commas.
        /// </summary>
        public static string GetTokenFromHeader(this ActionExecutedContext actionContext)
        {
            return actionContext.HttpContext.Request.Headers.Get(TokenHeader);
        }

        public static string GetTokenFromHeader(this ActionExecutingContext actionContext)
        {
            return actionContext.HttpContext.Request.Headers.Get(TokenHeader);
        }

        /// <summary>
        /// Same precondition as the HttpActionContext overload: Authorization must be set.
        /// </summary>
        public static string GetTokenFromHeader(this HttpActionExecutedContext actionContext)
        {
            return actionContext.Request.Headers.Authorization.ToString();
        }

        public static string GetTokenFromHeader(this HttpRequestMessage request)
        {
            return request.Headers.Authorization.ToString();
        }

        public static string GetTokenFromHeader(this HttpRequestBase request)
        {
            return request.Headers.Get(TokenHeader);
        }

        /// <summary>
        /// The query string takes priority. For example, with query Authorization=x and header
        /// value y, the result is x. The header is read only when the query value is null or empty.
        /// </summary>
        public static string GetTokenFromHeader(this HttpRequest request)
        {
            var token = request.QueryString.Get(TokenHeader);
            if (string.IsNullOrEmpty(token))
                token = request.Headers.Get(TokenHeader);
            return token;
        }

        /// <summary>
        /// TryGetValues leaves result null when the header is missing, so the null-conditional
        /// returns null. When the header is repeated, only its first value is returned.
        /// </summary>
        public static string GetMiniTokenFromHeader(this HttpActionContext actionContext)
        {
            IEnumerable<string> result;
            actionContext.Request.Headers.TryGetValues(MiniTokenHeader, out result);
            return result?.FirstOrDefault();
        }

        public static string GetMiniTokenFromHeader(this ActionExecutedContext actionContext)
        {
            // Returns null when the header is absent, and comma-joins repeated values.
            return actionContext.HttpContext.Request.Headers.Get(MiniTokenHeader);
        }

        public static string GetMiniTokenFromHeader(this ActionExecutingContext actionContext)
        {
            return actionContext.HttpContext.Request.Headers.Get(MiniTokenHeader);
        }

        public static string GetMiniTokenFromHeader(this HttpActionExecutedContext actionContext)
        {
            IEnumerable<string> result;
            actionContext.Request.Headers.TryGetValues(MiniTokenHeader, out result);
            return result?.FirstOrDefault();
        }

        /// <summary>
        /// Same missing-header and first-value behavior as the HttpActionContext overload.
        /// </summary>
        public static string GetMiniTokenFromHeader(this HttpRequestMessage request)
        {
            IEnumerable<string> result;
            request.Headers.TryGetValues(MiniTokenHeader, out result);
            return result?.FirstOrDefault();
        }

        public static string GetMiniTokenFromHeader(this HttpRequestBase request)
        {
            return request.Headers.Get(MiniTokenHeader);
        }

        /// <summary>
        /// The query string comes first, then the header, matching HasMiniTokenHeader(HttpRequest).
        /// </summary>
        public static string GetMiniTokenFromHeader(this HttpRequest request)
        {
            var token = request.QueryString.Get(MiniTokenHeader);
            if (string.IsNullOrEmpty(token))
                token = request.Headers.Get(MiniTokenHeader);
            return token;
        }

        public static ActionMethod GetActionMethod(this ActionExecutedContext context)
        {
            // The verb string, such as "GET", is converted to ActionMethod by ParseEnum.
            var method = context.HttpContext.Request.HttpMethod.ParseEnum<ActionMethod>();
            return method;
        }

        public static ActionMethod GetActionMethod(this HttpActionExecutedContext context)
        {
            // HttpMethod.Method holds the verb text, such as "POST", which is then passed through
            // ParseEnum.
            var method = context.Request.Method.Method.ParseEnum<ActionMethod>();
            return method;
        }

        public static ActionMethod GetActionMethod(this HttpActionContext context)
        {
            var method = context.Request.Method.Method.ParseEnum<ActionMethod>();
            return method;
        }

        public static string GetClientIp(this ActionExecutedContext context)
        {
            // MVC exposes the client address directly on the request, so no property lookup is
            // needed.
            var ip = context.HttpContext.Request.UserHostAddress;
            return ip;
        }

        public static string GetClientIp(this ActionExecutingContext context)
        {
            var ip = context.HttpContext.Request.UserHostAddress;
            return ip;
        }

        public static string GetClientIp(this HttpActionExecutedContext context)
        {
            // Web API requests carry no direct client address, so GetClientIpAddress looks through
            // the request properties instead.
            var ip = GetClientIpAddress(context.Request);
            return ip;
        }

        public static string GetClientIp(this HttpActionContext context)
        {
            var ip = GetClientIpAddress(context.Request);
            return ip;
        }

        public static string GetRequestUrl(this HttpActionExecutedContext context)
        {
            // AbsolutePath leaves out the host and the query. A request for path /api/orders with
            // query id=1 yields "/api/orders".
            return context.Request.RequestUri.AbsolutePath;
        }

        public static string GetRequestUrl(this HttpActionContext context)
        {
            return context.Request.RequestUri.AbsolutePath;
        }

        public static ControllerName ReadControllerNameFromContext(this HttpActionContext actionContext)
        {
            // The descriptor's controller name is passed to ParseEnum to map it onto
            // ControllerName.
            return actionContext.ControllerContext.ControllerDescriptor.ControllerName.ParseEnum<ControllerName>();
        }

        public static ControllerName ReadControllerNameFromContext(this ActionExecutedContext context)
        {
            return context.ActionDescriptor.ControllerDescriptor.ControllerName.ParseEnum<ControllerName>();
        }

        public static ControllerName ReadControllerNameFromContext(this HttpActionExecutedContext context)
        {
            return context.ActionContext.ActionDescriptor.ControllerDescriptor.ControllerName.ParseEnum<ControllerName>();
        }

        public static ControllerName ReadControllerName(this HttpActionContext actionContext)
        {
            // Prefers the ControllerName carried by the bound "model" argument when that argument
            // implements IControllerNameHolder and its value is not the enum default. Otherwise
            // the descriptor's name is used. For example, a model whose ControllerName is
            // default(ControllerName) falls back to the route's controller.
            return actionContext.ActionArguments.ContainsKey(InputObjectName) && actionContext.ActionArguments[InputObjectName] is IControllerNameHolder
                ? (actionContext.ActionArguments[InputObjectName] is IControllerNameHolder requestObject
                    ? requestObject.ControllerName == default(ControllerName) ? actionContext.ReadControllerNameFromContext() : requestObject.ControllerName
                    : actionContext.ReadControllerNameFromContext())
                : actionContext.ReadControllerNameFromContext();
        }

        public static ControllerName ReadControllerName(this HttpActionExecutedContext actionContext)
        {
            // Same preference order as the HttpActionContext overload, read through the executed
            // context's ActionContext.
            return actionContext.ActionContext.ActionArguments.ContainsKey(InputObjectName) && actionContext.ActionContext.ActionArguments[InputObjectName] is IControllerNameHolder
                ? (actionContext.ActionContext.ActionArguments[InputObjectName] is IControllerNameHolder requestObject
                    ? requestObject.ControllerName == default(ControllerName) ? actionContext.ReadControllerNameFromContext() : requestObject.ControllerName
                    : actionContext.ReadControllerNameFromContext())
                : actionContext.ReadControllerNameFromContext();
        }

        /// <summary>
        /// Returns the raw action name string, while GetActionNameEnum returns the parsed enum.
        /// </summary>
        public static string GetActionName(this HttpActionContext actionContext)
        {
            return actionContext.ActionDescriptor.ActionName;
        }

        public static ActionName GetActionNameEnum(this HttpActionContext actionContext)
        {
            return actionContext.ActionDescriptor.ActionName.ParseEnum<ActionName>();
        }

        public static ActionName GetActionName(this ActionExecutingContext context)
        {
            return context.ActionDescriptor.ActionName.ParseEnum<ActionName>();
        }

        public static ActionName GetActionName(this ActionExecutedContext context)
        {
            var actionName = context.ActionDescriptor.ActionName.ParseEnum<ActionName>();
            return actionName;
        }

        public static ActionName GetActionName(this HttpActionExecutedContext context)
        {
            return context.ActionContext.ActionDescriptor.ActionName.ParseEnum<ActionName>();
        }

        /// <summary>
        /// Blocks on ReadAsStringAsync().Result and deserializes the response body with Json.NET
        /// into T. Returns null when the response has no content object.
        /// </summary>
        public static T GetContextInfo<T>(this HttpActionExecutedContext actionContext) where T : class
        {
            if (actionContext.Response.Content != null)
            {
                var result = JsonConvert.DeserializeObject<T>(actionContext.Response.Content.ReadAsStringAsync().Result);
                return result;
            }
            return null;
        }

        public static Dictionary<string, object> GetActionArguments(this HttpActionExecutedContext actionContext)
        {
            return actionContext.ActionContext.ActionArguments;
        }

        public static Dictionary<string, object> GetActionArguments(this ActionExecutingContext actionContext)
        {
            // ActionParameters is typed as IDictionary, so this cast throws InvalidCastException
            // if the runtime object is not a Dictionary<string, object>.
            return (Dictionary<string, object>)actionContext.ActionParameters;
        }

        public static Dictionary<string, object> GetActionArguments(this HttpActionContext actionContext)
        {
            return actionContext.ActionArguments;
        }

        /// <summary>
        /// Null is returned both when no "model" argument exists and when the bound model itself is
        /// null. Callers cannot tell these two cases apart.
        /// </summary>
        public static object ReadModelFromRequestBody(this HttpActionExecutedContext actionContext)
        {
            var actionArguments = actionContext.GetActionArguments();

            if (actionArguments.ContainsKey(InputObjectName))
            {
                return actionArguments[InputObjectName];
            }
            else
            {
                return null;
            }
        }

        public static object ReadModelFromRequestBody(this ActionExecutingContext actionContext)
        {
            var actionArguments = actionContext.GetActionArguments();

            if (actionArguments.ContainsKey(InputObjectName))
            {
                return actionArguments[InputObjectName];
            }
            else
            {
                return null;
            }
        }

        public static object ReadModelFromRequestBody(this HttpActionContext actionContext)
        {
            var actionArguments = actionContext.GetActionArguments();

            if (actionArguments.ContainsKey(InputObjectName))
            {
                return actionArguments[InputObjectName];
            }
            else
            {
                return null;
            }
        }

        public static string ReadRequestContent(this HttpActionExecutedContext actionExecutedContext)
        {
            string requestContent = string.Empty;
            // Multipart form bodies are never read and yield an empty string. A request whose
            // content headers are empty falls through to the read branch.
            if (
                actionExecutedContext.Request.Content.Headers != null
                && actionExecutedContext.Request.Content.Headers.Any()
                && actionExecutedContext.Request.Content.Headers.ContentType != null
                && Equals(actionExecutedContext.Request.Content.Headers.ContentType.MediaType, "multipart/form-data"))
            {
                return requestContent;
            }
            else
            {
                // The stream is rewound when it can seek, because model binding may already have
                // read the body. Without the rewind, ReadAsStringAsync could return less than the
                // full body.
                using (var st = actionExecutedContext.Request.Content.ReadAsStreamAsync().Result)
                {
                    if (st.CanSeek)
                    {
                        st.Position = 0;
                    }
                    requestContent = actionExecutedContext.Request.Content.ReadAsStringAsync().Result;
                }
            }
            return requestContent;
        }

        public static string GetRequestUrl(this ActionExecutedContext actionContext)
        {
            // Path is the MVC request's virtual path, without the query string.
            return actionContext.HttpContext.Request.Path;
        }

        public static List<KeyValuePair<string, string>> GetQueryString(this HttpActionExecutedContext actionContext)
        {
            // Duplicate query keys stay as separate pairs, and ToList materializes the parsed
            // sequence.
            var result = actionContext.Request.GetQueryNameValuePairs().ToList();
            return result;
        }

        /// <summary>
        /// Joins every route value as "key=value;". The result stays null when there are no route
        /// values.
        /// </summary>
        public static string GetRouteData(this HttpActionExecutedContext actionContext)
        {
            string result = null;
            foreach (var item in actionContext.ActionContext.ControllerContext.RouteData.Values)
            {
                result += $"{item.Key}={item.Value};";
            }
            // Length times 2 approximates UTF-16 bytes, and integer division by 1024 gives
            // kilobytes. At 20,991 characters, 41,982/1024 is 40, so the value is kept. At 20,992
            // characters it is 41, so the placeholder message replaces it.
            if (!string.IsNullOrEmpty(result) && result.Length > 1000 && ((result.Length * 2) / 1024) > 40)
            {
                result = "Route value was too long";
            }
            return result;
        }

        #endregion

        #region Methods - Non-Public

        private static bool HasTokenHeader(this HttpActionContext actionContext)
        {
            // Only the presence of a parsed Authorization header matters, not its content.
            return (actionContext.Request.Headers.Authorization != null);
        }

        private static bool HasTokenHeader(this ActionExecutingContext actionContext)
        {
            // Uses the literal header name rather than TokenHeader and only rejects null, so an
            // empty value counts as present.
            return (actionContext.HttpContext.Request.Headers.Get("Authorization") != null);
        }

        private static bool HasTokenHeader(this ActionExecutedContext actionContext)
        {
            return !string.IsNullOrWhiteSpace(actionContext.HttpContext.Request.Headers.Get(TokenHeader));
        }

        private static bool HasTokenHeader(this HttpActionExecutedContext actionContext)
        {
            return (actionContext.Request.Headers.Authorization != null);
        }

        private static bool HasTokenHeader(this HttpRequestMessage request)
        {
            return (request.Headers.Authorization != null);
        }

        private static bool HasTokenHeader(this HttpRequestBase request)
        {
            return !string.IsNullOrWhiteSpace(request.Headers.Get(TokenHeader));
        }

        /// <summary>
        /// Mirrors GetTokenFromHeader(HttpRequest): the query first, then the header, and
        /// whitespace-only values count as absent.
        /// </summary>
        private static bool HasTokenHeader(this HttpRequest request)
        {
            var token = request.QueryString.Get(TokenHeader);
            if (string.IsNullOrEmpty(token))
                token = request.Headers.Get(TokenHeader);
            return !string.IsNullOrWhiteSpace(token);
        }

        private static bool HasMiniTokenHeader(this HttpActionContext actionContext)
        {
            // Contains is true whenever the header name exists, even with an empty value.
            return (actionContext.Request.Headers.Contains(MiniTokenHeader));
        }

        private static bool HasMiniTokenHeader(this ActionExecutingContext actionContext)
        {
            // A null check only, so an empty mini header still selects Mini.
            return (actionContext.HttpContext.Request.Headers.Get(MiniTokenHeader) != null);
        }

        private static bool HasMiniTokenHeader(this ActionExecutedContext actionContext)
        {
            return !string.IsNullOrWhiteSpace(actionContext.HttpContext.Request.Headers.Get(MiniTokenHeader));
        }

        private static bool HasMiniTokenHeader(this HttpActionExecutedContext actionContext)
        {
            return (actionContext.Request.Headers.Contains(MiniTokenHeader));
        }

        private static bool HasMiniTokenHeader(this HttpRequestMessage request)
        {
            return (request.Headers.Contains(MiniTokenHeader));
        }

        private static bool HasMiniTokenHeader(this HttpRequestBase request)
        {
            return !string.IsNullOrWhiteSpace(request.Headers.Get(MiniTokenHeader));
        }

        /// <summary>
        /// Checks the query string first, then the header, and treats whitespace-only values as
        /// absent.
        /// </summary>
        private static bool HasMiniTokenHeader(this HttpRequest request)
        {
            var token = request.QueryString.Get(MiniTokenHeader);
            if (string.IsNullOrEmpty(token))
                token = request.Headers.Get(MiniTokenHeader);
            return !string.IsNullOrWhiteSpace(token);
        }

        /// <summary>
        /// Tries the hosting HttpContext wrapper first, then the remote endpoint property, reading
        /// members through dynamic. Returns null when neither property exists. Any exception,
        /// including a runtime binder failure when the member is missing, also returns null.
        /// </summary>
        private static string GetClientIpAddress(this HttpRequestMessage request)
        {
            try
            {
                object httpContextWrapperObject;
                if (request.Properties.TryGetValue(HttpContext, out httpContextWrapperObject))
                {
                    if (httpContextWrapperObject != null)
                    {
                        string ip = ((dynamic)httpContextWrapperObject).Request.UserHostAddress;
                        return ip;
                    }
                }
                object remoteEndpointMessageProperty;
                if (request.Properties.TryGetValue(RemoteEndpointMessage, out remoteEndpointMessageProperty))
                {
                    if (remoteEndpointMessageProperty != null)
                    {
                        string ip = ((dynamic)remoteEndpointMessageProperty).Address;
                        return ip;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }

        public static Tuple<int, ActionResultState> GetActionResponseInfo(this HttpActionContext context)
        {
            // A missing response is reported as status 500 with an Error state.
            if (context.Response == null)
            {
                return new Tuple<int, ActionResultState>(500, ActionResultState.Error);
            }

            var statusCode = (int)context.Response.StatusCode;
            try
            {
                // Only exactly 200 OK counts as Success. Any other code, such as 204 or 201, is
                // reported as Error along with that code.
                return (context.Response.StatusCode == System.Net.HttpStatusCode.OK) ? new Tuple<int, ActionResultState>(statusCode, ActionResultState.Success) : new Tuple<int, ActionResultState>(statusCode, ActionResultState.Error);
            }
            catch (Exception)
            {
                // If the comparison throws, the already captured status code is returned with
                // Success.
                return new Tuple<int, ActionResultState>(statusCode, ActionResultState.Success);
            }
        }

        #endregion
    }
}
