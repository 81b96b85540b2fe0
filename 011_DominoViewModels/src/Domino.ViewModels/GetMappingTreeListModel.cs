/*
 * Controller name and mapping type for fetching a mapping tree list.
 */
namespace Domino.ViewModels
{
    using Domino.CommonResource.Enums;
    using Domino.ViewModels.Contracts;
    public class GetMappingTreeListModel : IControllerNameHolder
    {
        public ControllerName ControllerName { get; set; }

        public MappingType MappingType { get; set; }
    }
}
