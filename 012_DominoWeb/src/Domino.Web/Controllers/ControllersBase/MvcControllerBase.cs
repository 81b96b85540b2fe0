using Domino.Security.Filters;
using System.Web.Mvc;

namespace Domino.Web.Controllers.ControllersBase
{
    [MvcIpBlocker]
    public class MvcControllerBase : Controller
    {
        public MvcControllerBase() : base()
        {

        }
    }
}
