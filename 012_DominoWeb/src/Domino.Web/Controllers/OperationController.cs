/*
 * Renders the operation page with the captcha setting in ViewBag, caching output for 1200 seconds
 * regardless of query parameters.
 */
using System.Web.Mvc;
using Domino.Utility.Helper;
using Domino.Web.Controllers.ControllersBase;

namespace Domino.Web.Controllers
{
    public class OperationController : MvcControllerBase
    {
        [OutputCache(Duration = 1200, VaryByParam = "none")]
        public virtual ActionResult Index()
        {
            ViewBag.ShowCaptcha = SystemConfigs.ShowCaptcha;
            return View();
        }
    }
}
