// Stand-in for Elmah.ErrorSignal of ELMAH (Elmah.dll), which no package registry here serves.
// Only what Domino calls: ErrorSignal.FromCurrentContext().Raise(Exception). Instead of handing the error to
// ELMAH's error log module, Raise writes it, with the request's URL when there is one, through System.Diagnostics.Trace.
using System;
using System.Diagnostics;
using System.Web;

namespace Elmah
{
    public sealed class ErrorSignal
    {
        private readonly HttpContext _context;

        private ErrorSignal(HttpContext context)
        {
            _context = context;
        }

        public static ErrorSignal FromCurrentContext()
        {
            return new ErrorSignal(HttpContext.Current);
        }

        public void Raise(Exception e)
        {
            if (e == null)
                throw new ArgumentNullException(nameof(e));

            string url = null;
            try
            {
                url = _context?.Request.Url?.ToString();
            }
            catch (HttpException)
            {
                // the request is not available (e.g. during application start)
            }

            Trace.TraceError("[ELMAH] {0:u} {1}{2}{3}", DateTime.UtcNow, url == null ? string.Empty : url + Environment.NewLine,
                e, Environment.NewLine);
        }
    }
}
