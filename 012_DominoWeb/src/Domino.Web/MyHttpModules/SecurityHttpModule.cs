/*
 * HTTP module that inspects every request at BeginRequest. It handles requests for .xlsx, .pdf,
 * .html or .dbuf files outside pdf/savedfiles. A missing file gets a 404, and a file older than a
 * day is deleted and answered with 404. All other requests have their query-string and cookie
 * values rewritten to strip markup and encode HTML before the application reads them.
 */
namespace Domino.Web
{
    using Domino.Utility.Extensions;
    using System;
    using System.Text.RegularExpressions;
    using System.Web;
    using System.IO;
    using System.Web.Hosting;
    using System.Collections.Specialized;
    using System.Reflection;
    using System.Collections.Generic;

    /// <summary>
    /// security HTTP Request on asp.net application
    /// </summary>
    public class SecurityHttpModule : IHttpModule
    {
        /// <summary>
        /// Matches anything between &lt; and &gt;, so whole tags including attributes are removed
        /// while text between tags stays.
        /// </summary>
        private static readonly Regex CleanAllTags = new Regex("<[^>]+>", RegexOptions.Compiled);
        /// <summary>
        /// NameValueCollection's non-public IsReadOnly, used to unlock the request query string for
        /// writing.
        /// </summary>
        private static readonly PropertyInfo ReadonlyProperty = typeof(NameValueCollection).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly List<string> SpecialQueryKeys = new List<string>(new string[] { "searchkey" });

        public string ModuleName => "SecurityHttpModule";

        // In the Init function, register for HttpApplication 
        // events by adding your handlers.
        /// <inheritdoc />
        public void Init(HttpApplication app)
        {
            app.BeginRequest += (new EventHandler(this._BeginRequest));
        }

        // In the Dispose method release the resources
        // the module instance holds. Do not release the 
        // HttpApplication that instantiates the module
        // instance. You do not store a reference to the 
        // HttpApplication instance in the module, so you 
        // cannot release it.
        /// <inheritdoc />
        public void Dispose() { }

        private void _BeginRequest(Object sender, EventArgs e)
        {
            HttpApplication app = (HttpApplication)sender;
            HttpRequest request = ((HttpApplication)sender).Request;
            
            string url = app.Request.Url.ToString();
            
            ExecuteHandler.TryExecute(() =>
            {

                string path = app.Request.Url.LocalPath.ToLower();
                // Case-insensitive match on the lowercased path, e.g. /files/Report.PDF qualifies.
                if (path.EndsWith(".xlsx") || path.EndsWith(".pdf") || path.EndsWith(".html")
                    || path.EndsWith(".dbuf"))
                {
                    FileInfo file = new FileInfo(HostingEnvironment.MapPath(app.Request.Url.LocalPath));
                    // Files under pdf/savedfiles are exempt from both the existence check and
                    // expiry.
                    if (!string.IsNullOrEmpty(app.Request.Url.LocalPath) && !app.Request.Url.LocalPath.ToLower().Contains("pdf/savedfiles"))
                    {
                        if (file.Exists == false)
                        {
                            app.Response.StatusCode = 404;
                            app.Response.Close();
                        }

                        // A file created more than 24 hours before now is deleted on the first
                        // request for it, e.g. one created two days ago.
                        if (file.CreationTime < DateTime.Now.AddDays(-1))
                        {
                            file.Delete();
                            app.Response.StatusCode = 404;
                            app.Response.Close();
                            return;
                        }
                    }
                }
                else
                {
                    // Only non-file requests are sanitized; the file branch leaves query strings
                    // and cookies untouched.
                    CleanUpAndEncodeQueryStrings(request.QueryString);
                    CleanUpAndEncodeCookies(request.Cookies);
                }
                
            });

        }

        /// <summary>
        /// For each cookie sub-value: trim, strip tags, HTML-encode, and write back only if the
        /// result differs from the trimmed value. E.g. " &lt;b&gt;a&amp;b&lt;/b&gt; " becomes
        /// "a&amp;amp;b", while a value differing only by surrounding spaces is left as is.
        /// </summary>
        private static void CleanUpAndEncodeCookies(HttpCookieCollection cookiesCollection)
        {
            foreach (string key in cookiesCollection.AllKeys)
            {
                var httpCookie = cookiesCollection[key];
                if (httpCookie != null)
                    foreach (string valueKey in httpCookie.Values.AllKeys)
                    {
                        string value = httpCookie.Values[valueKey];
                        if (string.IsNullOrEmpty(value)) continue;
                        value = value.Trim();

                        string cleanEncodedValue = HttpUtility.HtmlEncode(CleanAllTags.Replace(value, string.Empty));
                        if (value != cleanEncodedValue)
                        {
                            httpCookie.Values[valueKey] = cleanEncodedValue;
                        }
                    }
            }
        }

        private static void CleanUpAndEncodeQueryStrings(NameValueCollection queryStringsCollection)
        {
            // Unlock before writing and relock afterwards; writing to the locked collection
            // throws.
            ReadonlyProperty.SetValue(queryStringsCollection, false, null);
            foreach (string key in queryStringsCollection.AllKeys)
            {
                string value = queryStringsCollection[key];
                // Empty values are skipped; others are compared untrimmed, so trimming alone
                // triggers a rewrite.
                if (string.IsNullOrEmpty(value)) continue;

                string cleanEncodedValue = value.Trim().ClearInput(true);
                if (value != cleanEncodedValue)
                {
                    queryStringsCollection[key] = cleanEncodedValue;
                }
            }
            ReadonlyProperty.SetValue(queryStringsCollection, true, null);
        }
    }

}
