// Stand-in for Elmah.Contrib.WebApi.ElmahExceptionLogger (Elmah.Contrib.WebApi, not served by NuGet here):
// a Web API exception logger that hands every unhandled exception of a Web API request to ELMAH's ErrorSignal.
using System.Web.Http.ExceptionHandling;

namespace Elmah.Contrib.WebApi
{
    public class ElmahExceptionLogger : ExceptionLogger
    {
        public override void Log(ExceptionLoggerContext context)
        {
            ErrorSignal.FromCurrentContext().Raise(context.Exception);
        }
    }
}
