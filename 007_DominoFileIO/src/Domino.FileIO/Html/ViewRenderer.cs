/*
 * Renders MVC views to text by holding one ControllerContext for the renderer's lifetime. The
 * context is either the one the caller passes or one built around an empty controller. Both public
 * methods go through RenderViewToStringInternal. It finds the view in the registered view engines,
 * writes the model into the shared controller ViewData, renders into a StringWriter and releases
 * the view. Because ViewData belongs to the held context, each render replaces the model left by
 * the previous one.
 */
using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Domino.FileIO.Html
{
    //رندر کردن ویوها و پارشال ویوهای ریزر به رشته، خارج از کنترلر (برای ساخت پی دی اف و ایمیل)
    public class ViewRenderer
    {
        protected ControllerContext Context { get; set; }

        /// <summary>
        /// If no context is passed, a new one is built, so one renderer can be created without a
        /// controller.
        /// </summary>
        public ViewRenderer(ControllerContext controllerContext = null)
        {
            Context = controllerContext ?? CreateControllerContext();
        }

        public string RenderViewToString(string viewPath, object model = null)
        {
            return RenderViewToStringInternal(viewPath, model, false);
        }

        public string RenderPartialViewToString(string viewPath, object model = null)
        {
            return RenderViewToStringInternal(viewPath, model, true);
        }

        protected string RenderViewToStringInternal(string viewPath, object model, bool partial)
        {
            // FindView gets a null master name, so the layout comes from the view itself.
            var viewEngineResult = partial
                ? ViewEngines.Engines.FindPartialView(Context, viewPath)
                : ViewEngines.Engines.FindView(Context, viewPath, null);

            // The ?. covers a null result as well as a result whose View is null, which is how
            // engines report a view that was not found.
            if (viewEngineResult?.View == null)
            {
                throw new FileNotFoundException("View could not be found.", viewPath);
            }

            var view = viewEngineResult.View;
            // The model stays in ViewData after the call; nothing resets it.
            Context.Controller.ViewData.Model = model;

            using (var writer = new StringWriter())
            {
                var viewContext = new ViewContext(Context, view, Context.Controller.ViewData, Context.Controller.TempData, writer);
                view.Render(viewContext, writer);
                // The view is released only after rendering, and the writer already holds the
                // output that is returned next.
                viewEngineResult.ViewEngine.ReleaseView(Context, view);
                return writer.ToString();
            }
        }

        //جاب های پس زمینه درخواست جاری ندارند: یک درخواست ساختگی روی همین ماشین ساخته می شود
        private static ControllerContext CreateControllerContext()
        {
            // The stub request has an empty file name and query and a loopback URL. The stub
            // response writes into a StringWriter that nothing reads.
            var httpContext = HttpContext.Current ??
                              new HttpContext(new HttpRequest(string.Empty, "http://127.0.0.1/", string.Empty),
                                              new HttpResponse(new StringWriter()));

            var controller = new RendererController();
            var routeData = new RouteData();
            // The controller route value lets view engines search the Renderer and Shared view
            // folders for names that are not full paths.
            routeData.Values.Add("controller", "Renderer");
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(httpContext), routeData, controller);
            return controller.ControllerContext;
        }

        /// <summary>
        /// This empty controller only supplies the ViewData and TempData that rendering needs.
        /// </summary>
        private class RendererController : Controller
        {
        }
    }
}
