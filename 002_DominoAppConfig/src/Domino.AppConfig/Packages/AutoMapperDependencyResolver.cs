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
            });

            container.RegisterSingleton(config);

            container.Register<IMapper>(() => config.CreateMapper(container.GetInstance), Lifestyle.Singleton);
        }
    }
}
