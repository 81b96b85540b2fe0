/*
 * String constants naming clients; each value is spelled exactly like its field name.
 */
using System.Web;

namespace Domino.CommonResource.Constants
{
    public static class Clients
    {
        public const string Daldevel = "Daldevel";
        public const string Ixbefen = "Ixbefen";
        public const string Test = "Test";
    }
}
