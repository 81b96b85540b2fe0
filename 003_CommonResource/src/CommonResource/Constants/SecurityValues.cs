using System.Collections.Generic;

namespace Domino.CommonResource.Constants
{
    public static class SecurityValues
    {
        // The pages (MVC controllers) a return url may lead to after login
        public static readonly List<string> ValidUrls = new List<string>
        {
            "BasicInfo", "Notes", "Operation", "Reports", "Trees", "Users", "Tables"
        };
    }
}
