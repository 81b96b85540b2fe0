// Stand-in for Owin.IAppBuilder (package Owin, not served by NuGet here): the builder handed to a Startup's
// Configuration method; Domino's Startup only receives it.
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }
}
