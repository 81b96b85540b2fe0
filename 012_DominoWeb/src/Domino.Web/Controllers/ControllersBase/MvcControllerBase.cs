using Domino.Security.Filters;
using System;
using System.Linq;
using System.Web.Mvc;

namespace Domino.Web.Controllers.ControllersBase
{
    /// <summary>
    /// Every MVC controller deriving from this class gets the IP blocker.
    /// </summary>
    [MvcIpBlocker]
    public class MvcControllerBase : Controller
    {
        public MvcControllerBase() : base()
        {

        }

        /// <summary>
        /// Views are found by the route's controller and action names, which come lower-cased from the URLs
        /// (LowercaseUrls): on a case-sensitive file system they are set back to the names the views are kept under.
        /// </summary>
        protected override void OnResultExecuting(ResultExecutingContext filterContext)
        {
            var descriptor = new ReflectedControllerDescriptor(GetType());
            // Replaced with the name taken from the class, so a lower-cased "basicinfo" becomes
            // "BasicInfo".
            filterContext.RouteData.Values["controller"] = descriptor.ControllerName;
            if (filterContext.Result is ViewResultBase view && string.IsNullOrEmpty(view.ViewName))
            {
                var action = filterContext.RouteData.GetRequiredString("action");
                // Only when no view name was given. If no action matches, the route's action name
                // is kept as it is.
                view.ViewName = descriptor.GetCanonicalActions()
                    .FirstOrDefault(a => string.Equals(a.ActionName, action, StringComparison.OrdinalIgnoreCase))?.ActionName ?? action;
            }
            base.OnResultExecuting(filterContext);
        }
    }
}
