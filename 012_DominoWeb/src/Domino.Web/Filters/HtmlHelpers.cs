/*
 * Razor helpers that render hidden input fields. The anti-forgery helper has two paths. For an
 * anonymous caller it makes a cookie value and a separate form value, caches the pair keyed by the
 * cookie value, and sets the cookie. For a known user it asks ITokenService for the token tied to
 * the user and session id, then refreshes it. CreateRandomId renders a random TabId field and logs
 * each generated value.
 */
using Domino.Cache;
using Domino.Security.Handler;
using Domino.Utility.Helper;
using System;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;

namespace Domino.Web.Filters
{
    public static class HtmlHelpers
    {

        #region Anti forgery token
        public static IHtmlString CreateAntiForgeryToken(this HtmlHelper htmlHelper, string userId)
        {
            string value;
            // On the anonymous path the cookie value and the hidden-field value differ, and the
            // static cache entry keyed by the cookie value is what links them.
            if (string.IsNullOrWhiteSpace(userId))
            {
                string tokenValue = SystemConfigs.SecureMode ? RandomGenerator.GenerateRandomString(92, 1) : string.Empty;
                string aftRefValue = SystemConfigs.SecureMode ? RandomGenerator.GenerateRandomString(92, 1) : string.Empty;
                CacheAftValue(tokenValue, aftRefValue);
                SetAftCookie(tokenValue);
                return MvcHtmlString.Create(CreateHtmlAftTag(aftRefValue));
            }

            // The service is resolved through the Web API dependency resolver, not MVC's, so it
            // has to be registered in the Web API configuration.
            ITokenService tokenService = (ITokenService)GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ITokenService));
            value = tokenService.GetAntiForgeryToken(userId, GetSessionId());
            // If the service returns nothing for this user and session, secure mode substitutes a
            // fresh random value. The value rendered is the one passed to RefreshAntiForgeryToken,
            // so the service and the page see the same token.
            value = string.IsNullOrWhiteSpace(value) && SystemConfigs.SecureMode ? RandomGenerator.GenerateRandomString(92, 1) : value;

            tokenService.RefreshAntiForgeryToken(userId, value, GetSessionId());

            return MvcHtmlString.Create(CreateHtmlAftTag(value));
        }

        private static string CreateHtmlAftTag(string value)
        {
            TagBuilder tag = new TagBuilder("input")
            {
                Attributes = {
               { "name", "__RequestVerificationToken" },
               { "value", value},
               { "type", "hidden"}
           }
            };

            return tag.ToString(TagRenderMode.Normal);
        }
        private static string GetSessionId()
        {
            // Session is null when the current handler does not require session state, and the id
            // then falls back to an empty string.
            return HttpContext.Current.Session?.SessionID ?? string.Empty;
        }
        private static void CacheAftValue(string key, string value)
        {
            StaticCacheProvider.AddToCache(key, value);
        }

        private static void SetAftCookie(string value)
        {
            // HttpOnly keeps page scripts from reading the cookie, and Secure follows the
            // configured HTTPS setting.
            HttpCookie cookie = new HttpCookie("__RequestVerificationToken")
            {
                SameSite = SameSiteMode.Lax,
                HttpOnly = true,
                Secure = SystemConfigs.HttpsEnabled,
                Value = value
            };

            HttpContext.Current.Response.Cookies.Add(cookie);
        }
        #endregion

        public static IHtmlString CreateRandomId(this HtmlHelper htmlHelper)
        {
            string value = RandomGenerator.GenerateRandomString(20, 1);
            Logger.WriteEntry("TabRandomId", string.Format("({0}) Generated at {1}", value, DateTime.Now));
            TagBuilder tag = new TagBuilder("input")
            {
                Attributes = {
                { "name", "TabId" },
                { "value", value },
                { "type", "hidden" }
                }
            };

            return MvcHtmlString.Create(tag.ToString(TagRenderMode.Normal));
        }
    }
}
