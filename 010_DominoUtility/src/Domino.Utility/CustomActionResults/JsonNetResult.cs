/*
 * Writes an object to the MVC response as JSON using Newtonsoft.Json, and lets callers override
 * the serializer settings, encoding and content type. ExecuteResult sets the headers, then
 * serializes ResponseBody. If anything throws, it logs the request path and the error through
 * Logger and rethrows.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Web.Mvc;
using Domino.Utility.Helper;
using Newtonsoft.Json;

namespace Domino.Utility.CustomActionResults
{
    public class JsonNetResult : ActionResult
    {
        public JsonSerializerSettings Settings { get; set; }
        public Encoding ContentEncoding { get; set; }
        public string ContentType { get; set; }
        public object ResponseBody { get; set; }

        /// <summary>
        /// Output is indented only while a debugger is attached, which keeps responses readable
        /// during debugging and compact otherwise.
        /// </summary>
        private Formatting Formatting =>
            Debugger.IsAttached ? Formatting.Indented : Formatting.None;



        public JsonNetResult()
        {
        }

        public JsonNetResult(object responseBody)
        {
            ResponseBody = responseBody;
        }

        public JsonNetResult(object responseBody, JsonSerializerSettings settings)
        {
            ResponseBody = responseBody;
            Settings = settings;
        }

        public override void ExecuteResult(ControllerContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            try
            {
                var response = context.HttpContext.Response;

                response.BufferOutput = true;
                // A null or empty ContentType falls back to application/json.
                response.ContentType = !string.IsNullOrEmpty(ContentType) ? ContentType : "application/json";

                if (ContentEncoding != null)
                    response.ContentEncoding = ContentEncoding;
                // A null body leaves the response with headers but no content. Settings may be
                // null, in which case Json.NET uses its default serializer settings.
                if (ResponseBody != null)
                {
                    response.Write(JsonConvert.SerializeObject(ResponseBody, Formatting, Settings));
                }
                
            }
            catch (Exception ex)
            {
                Logger.WriteEntry("Bug0407015", new[]
                {
                    "ApiIpTrackerAttribute",
                    "api=" + context.HttpContext.Request.Url?.AbsolutePath,
                    "Message=" + ex.Message,
                    "StackTrace=" + ex.StackTrace
                });

                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }
    }
}
