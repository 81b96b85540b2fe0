/*
 * Serves the BasicInfo page; when an earlier request left a return address in session, it instead
 * redirects once to the Index action named by that address's first path segment, if that segment
 * is listed in SecurityValues.ValidUrls, and otherwise to BasicInfo.
 */
using System.Web.Mvc;
using System.Web.UI;
using Domino.CommonResource.Constants;
using Domino.Utility.Helper;
using Domino.Web.Controllers.ControllersBase;

namespace Domino.Web.Controllers
{
    public class BasicInfoController : MvcControllerBase
    {
        [OutputCache(Duration = 1200, VaryByParam = "none", Location = OutputCacheLocation.None)]
        public virtual ActionResult Index(string message)
        {
            ViewBag.ShowCaptcha = SystemConfigs.ShowCaptcha;
            var returnUrl = Session["returnUrl"];
            var returnUrlString = returnUrl == null ? string.Empty : returnUrl.ToString();
            if (!string.IsNullOrEmpty(returnUrlString))
            {
                // The address is removed before redirecting, so the next visit renders the page
                // instead of redirecting again.
                Session.Remove("returnUrl");

                returnUrlString = returnUrlString.StartsWith("/") ? returnUrlString.Substring(1) : returnUrlString;
                string firstPart = returnUrlString.Split('/')[0];

                return RedirectToAction("Index", SecurityValues.ValidUrls.Contains(firstPart) ? firstPart : "BasicInfo");
            }

            return View();
        }
    }
}
