using System;
using System.Collections.Generic;

namespace Domino.CommonResource.Constants
{
    /// <summary>
    /// Entries are bare controller names. The set ignores case, so "reports" and "Reports" both
    /// match.
    /// </summary>
    public static class SecurityValues
    {
        // The pages (MVC controllers) a return url may lead to after login, in any case (RouteConfig lowercases the urls)
        public static readonly HashSet<string> ValidUrls = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "BasicInfo", "Notes", "Operation", "Reports", "Trees", "Users", "Tables"
        };
    }
}
