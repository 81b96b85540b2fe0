using AutoMapper;
using Domino.AppConfig.Pakage.AutoMapper;
using SimpleInjector;
using SimpleInjector.Packaging;

namespace Domino
{
    public class AutoMapperDependencyResolver : IPackage
    {
        public void RegisterServices(Container container)
        {
            var config = new MapperConfiguration(c =>
            {
                c.AddProfile(new MappingProfile());
                // AutoMapper 8 checks the maps it makes on the fly; the profile's maps (of which only a few stand) map by convention unchecked
                c.ValidateInlineMaps = false;
            });

            container.RegisterSingleton(config);

            // The mapper builds profile resolvers and converters through the container's
            // GetInstance; a single mapper instance is shared across the app.
            container.Register<IMapper>(() => config.CreateMapper(container.GetInstance), Lifestyle.Singleton);
        }
    }
}
