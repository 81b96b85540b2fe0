/*
 * Renders the users page with the captcha setting in ViewBag, caching output for 1200 seconds; the
 * action also carries the UserMenuReLogin filter.
 */
using System.Web.Mvc;
using Domino.Security.Filters;
using Domino.Utility.Helper;
using Domino.Web.Controllers.ControllersBase;

namespace Domino.Web.Controllers
{
    public class UsersController : MvcControllerBase
    {
        [OutputCache(Duration = 1200, VaryByParam = "none")]
        [UserMenuReLogin]
        public virtual ActionResult Index()
        {
            ViewBag.ShowCaptcha = SystemConfigs.ShowCaptcha;
            return View();
        }
    }
}
