/*
 * Sends the site root to the BasicInfo page and offers a WakeUp action that records a return
 * address only when its first path segment is listed in SecurityValues.ValidUrls.
 */
using System.Web.Mvc;
using Domino.CommonResource.Constants;
using Domino.Utility.Helper;
using Domino.Web.Controllers.ControllersBase;

namespace Domino.Web.Controllers
{
    public class HomeController : MvcControllerBase
    {
        public virtual ActionResult Index()
        {
            ViewBag.ShowCaptcha = SystemConfigs.ShowCaptcha;
            return RedirectToAction("Index", "BasicInfo");
        }

        [AllowAnonymous]
        public virtual ActionResult WakeUp(string returnUrl)
        {
            if (string.IsNullOrEmpty(returnUrl))
            {
                return null;
            }

            // One leading slash is stripped before the first segment is taken, so "/Reports/Index"
            // and "Reports/Index" both give "Reports".
            string firstPart = (returnUrl.StartsWith("/") ? returnUrl.Substring(1) : returnUrl).Split('/')[0];
            if (SecurityValues.ValidUrls.Contains(firstPart))
            {
                ViewBag.ReturnUrl = returnUrl;
            }

            return null;
        }
    }
}
