/*
 * OWIN startup class that only sets SignalR's default message buffer size to 250 messages.
 */
using Microsoft.Owin;
using Owin;

[assembly: OwinStartup(typeof(Domino.Web.Startup))]

namespace Domino.Web
{
    using Microsoft.AspNet.SignalR;

    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            GlobalHost.Configuration.DefaultMessageBufferSize = 250;           
        }
    }
}
