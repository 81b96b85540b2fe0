// Stand-in for Microsoft.AspNet.SignalR.GlobalHost (Microsoft.AspNet.SignalR.Core, not served by NuGet here):
// the host-wide SignalR configuration that Domino's Startup sets (DefaultMessageBufferSize, SignalR's default 1000).
// Domino maps no hubs, so nothing else of SignalR is needed.
namespace Microsoft.AspNet.SignalR
{
    public interface IConfigurationManager
    {
        int DefaultMessageBufferSize { get; set; }
    }

    public class DefaultConfigurationManager : IConfigurationManager
    {
        private int _defaultMessageBufferSize = 1000;

        public int DefaultMessageBufferSize
        {
            get { return _defaultMessageBufferSize; }
            set
            {
                if (value <= 0) throw new System.ArgumentOutOfRangeException(nameof(value));
                _defaultMessageBufferSize = value;
            }
        }
    }

    public static class GlobalHost
    {
        private static readonly IConfigurationManager _configuration = new DefaultConfigurationManager();

        public static IConfigurationManager Configuration
        {
            get { return _configuration; }
        }
    }
}
