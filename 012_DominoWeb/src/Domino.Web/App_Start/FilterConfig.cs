/*
 * Adds no global MVC filters; RegisterGlobalFilters leaves the collection as passed.
 */
using System.Web.Mvc;

namespace Domino.Web
{
    public class FilterConfig
    {
        public static void RegisterGlobalFilters(GlobalFilterCollection filters)
        {
        }
    }
}
