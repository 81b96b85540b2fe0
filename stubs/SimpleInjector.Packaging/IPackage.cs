// Stand-in for SimpleInjector.Packaging.IPackage (SimpleInjector.Packaging 3.x, not served by NuGet here):
// a unit of registrations that RegisterPackages() finds and runs.
namespace SimpleInjector.Packaging
{
    public interface IPackage
    {
        void RegisterServices(Container container);
    }
}
