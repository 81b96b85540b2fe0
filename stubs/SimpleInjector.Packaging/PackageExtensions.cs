// Stand-in for SimpleInjector.PackageExtensions (SimpleInjector.Packaging 3.x, not served by NuGet here):
// RegisterPackages() creates every non-abstract IPackage with a default constructor found in the assemblies
// loaded into the AppDomain and calls its RegisterServices.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SimpleInjector.Packaging;

namespace SimpleInjector
{
    public static class PackageExtensions
    {
        public static void RegisterPackages(this Container container)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic);

            var packageTypes =
                from assembly in assemblies
                from type in GetExportedTypes(assembly)
                where typeof(IPackage).IsAssignableFrom(type)
                where !type.IsAbstract && !type.IsGenericTypeDefinition
                where type.GetConstructor(Type.EmptyTypes) != null
                select type;

            foreach (var packageType in packageTypes)
            {
                ((IPackage)Activator.CreateInstance(packageType)).RegisterServices(container);
            }
        }

        private static Type[] GetExportedTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(type => type != null && type.IsPublic).ToArray();
            }
            catch (NotSupportedException)
            {
                return Type.EmptyTypes;
            }
            catch (FileNotFoundException)
            {
                return Type.EmptyTypes;
            }
        }
    }
}
