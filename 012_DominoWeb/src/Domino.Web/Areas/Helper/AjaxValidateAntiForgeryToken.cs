using System.Linq;
using System.Web;
using System.Web.Mvc;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;

namespace Domino.Helper.Filters
{
    /// <summary>
    /// MVC filter that checks the antiforgery token only on POSTs and only in SecureMode. Ajax
    /// posts use the cookie, header and cache; form posts use the built-in validator.
    /// </summary>
    public class AjaxValidateAntiForgeryToken : AuthorizeAttribute
    {
        private static readonly string HeaderName = "__RequestVerificationToken";

        public override void OnAuthorization(AuthorizationContext filterContext)
        {
            if (!Utility.Helper.SystemConfigs.SecureMode)
                return;

            var request = filterContext.HttpContext.Request;

            //  Only validate POSTs
            if (request.HttpMethod == "POST")
            {
                // Ajax POSTs and normal Form Posts require diffrent ways of validating the Anti-Forgery token
                // so we have to do it by hand. 
                if (request.IsAjaxRequest())
                {
                    //Check if the RequestVerificationToken cookie was set.
                    var cookieValue = GetAftCookieValue(filterContext);

                    //Check if header had the custom RequestVerificationToken set.
                    var headerValue = GetAftHeaderValue(filterContext);

                    //Get the cached token.
                    var cachedValue = GetCachedAft(cookieValue);

                    //Cookie, header and cached token should be set.
                    //Header should equal the cached token.
                    if (!ValidateAft(cookieValue, headerValue, cachedValue))
                    {
                        // Setting Result stops the action from running. The custom InvalidAft code
                        // is also put on the response status.
                        filterContext.HttpContext.Response.StatusCode = (int)CustomHttpStatusCodes.InvalidAft;
                        filterContext.Result = new HttpStatusCodeResult((int)CustomHttpStatusCodes.InvalidAft);
                        return;
                    }
                }
                else
                {
                    // The built-in validator throws on a bad or missing token; it does not set a
                    // Result.
                    ValidateAntiForgeryTokenAttribute baseAttr = new ValidateAntiForgeryTokenAttribute();
                    baseAttr.OnAuthorization(filterContext);
                }
            }
        }
        /// <summary>
        ///     Get the cookie value from the HTTP Request and remove it from the current http cookies collection
        /// </summary>
        private string GetAftCookieValue(AuthorizationContext filterContext)
        {
            var request = filterContext.HttpContext.Request;
            var cookieValue = request.Cookies[HeaderName]?.Value;
            // The cookie is removed after reading, so later code in this request no longer sees
            // it.
            request.Cookies.Remove(HeaderName);
            return cookieValue;
        }
        /// <summary>
        /// Get the HttpHeader value from the filter context
        /// </summary>
        private string GetAftHeaderValue(AuthorizationContext filterContext)
        {
            return filterContext.HttpContext.Request.Headers[HeaderName];
        }

        private string GetCachedAft(string key)
        {
            // The cookie value is the cache key; the cached entry is the expected header token.
            return Cache.StaticCacheProvider.GetFromCache(key);
        }
        /// <summary>
        /// Validate the antiforgery token against the value retrieved from the cookieValue header and ensure the valid key exist in the cache 
        /// </summary>
        private bool ValidateAft(string cookieValue, string headerValue, string cachedValue)
        {
            // Whitespace-only values count as missing.
            if (string.IsNullOrWhiteSpace(cookieValue) || string.IsNullOrWhiteSpace(headerValue) || string.IsNullOrWhiteSpace(cachedValue))
                return false;

            // The cookie only selects the cache entry; the header must match the cached token
            // exactly, using an ordinal, case-sensitive comparison.
            return headerValue == cachedValue;
        }

    }
}
