/*
 * Registers ActionLogHandler as the IActionLogHandler implementation in a SimpleInjector container
 * when this package is loaded.
 */
using Domino.ActionLogger.Handler;
using SimpleInjector;
using SimpleInjector.Packaging;

namespace Domino.AppConfig.Pakage.ActionLogger
{
    /// <summary>
    /// Provides Services Configurations for Tracking
    /// </summary>
    public class ActionLoggerDependancyResolver : IPackage
    {
        public void RegisterServices(SimpleInjector.Container container)
        {
            // The scoped lifestyle gives one handler instance per active scope, shared by every
            // resolution within it.
            container.Register(typeof(IActionLogHandler), typeof(ActionLogHandler),Lifestyle.Scoped);
        }
    }
}
