using AutoMapper;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.Utility.Extensions;
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;

namespace Domino.AppConfig.Pakage.AutoMapper
{

    /// <summary>
    /// Creates the corresponding maps between two possibly unrelated objects by coventions defined þy the developer
    /// </summary>
    public partial class MappingProfile : Profile
    {
        public MappingProfile()
        {
            CreateMap<Ownership, OwnershipViewModel>()
                .ForMember(x => x.DirectOwnership,
                opt => opt.MapFrom(src => 
                    decimal.Round(src.DirectOwnership * 100, 2)))
                .ForMember(x => x.IndirectOwnership,
                opt => opt.MapFrom(src => 
                    decimal.Round(src.IndirectOwnership * 100, 2)))
                .ForMember(x => x.TotalOwnership,
                opt => opt.MapFrom(src => 
                    decimal.Round(src.TotalOwnership * 100, 2)));


            CreateMap<UserActivity, UserActivityViewModel>()
                .ForMember(x => x.ControllerName,
                    opt => opt.MapFrom(src => ((ControllerName)(src.ControllerName)).GetResourceField().FaName
                            ))
                .ForMember(x => x.ActionName,
                    opt => opt.MapFrom(src => ((ActionName)(src.ActionName)).GetResourceField().FaName))
                ;

            CreateMap<AccountHistory, AccountHistoryViewModel>()
             .ForMember(x => x.ControllerName,
                 opt => opt.MapFrom(src => ((ControllerName)(src.ControllerName)).GetResourceField().FaName
                         ))
             .ForMember(x => x.ActionName,
                 opt => opt.MapFrom(src => ((ActionName)(src.ActionName)).GetResourceField().FaName))
             ;

        }

    }
}
