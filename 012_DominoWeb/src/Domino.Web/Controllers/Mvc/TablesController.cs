/*
 * Renders the tables page with the captcha setting placed in ViewBag.
 */
using System;
using System.Web.Mvc;
using Domino.CommonResource.Enums;
using Domino.ServiceLayer;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;

namespace Domino.Web.Controllers.Mvc
{
    public class TablesController : MvcControllerBase
    {
        /// <summary>
        /// The rendered page is cached for 1200 seconds, with one copy shared by all query strings
        /// because VaryByParam is none.
        /// </summary>
        [OutputCache(Duration = 1200, VaryByParam = "none")]
        public ActionResult Index()
        {
            ViewBag.ShowCaptcha = SystemConfigs.ShowCaptcha;
            return View();
        }
    }
}
