// Stand-in for System.Web.Http.Cors.EnableCorsAttribute (Microsoft.AspNet.WebApi.Cors, not served by NuGet here):
// the controller's CORS policy (allowed origins, headers and methods, comma-separated or "*"). As in the real
// library, the policy takes effect only once config.EnableCors() is called, which Domino does not do.
using System;
using System.Collections.Generic;
using System.Linq;

namespace System.Web.Http.Cors
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class EnableCorsAttribute : Attribute
    {
        public EnableCorsAttribute(string origins, string headers, string methods)
        {
            if (string.IsNullOrEmpty(origins)) throw new ArgumentException("origins", nameof(origins));

            AllowAnyOrigin = origins == "*";
            AllowAnyHeader = headers == "*";
            AllowAnyMethod = methods == "*";
            Origins = Split(origins);
            Headers = Split(headers);
            Methods = Split(methods);
        }

        public bool AllowAnyOrigin { get; private set; }
        public bool AllowAnyHeader { get; private set; }
        public bool AllowAnyMethod { get; private set; }
        public IList<string> Origins { get; private set; }
        public IList<string> Headers { get; private set; }
        public IList<string> Methods { get; private set; }

        private static IList<string> Split(string value)
        {
            if (string.IsNullOrEmpty(value) || value == "*") return new List<string>();
            return value.Split(',').Select(part => part.Trim()).Where(part => part.Length > 0).ToList();
        }
    }
}
