    /*
     * Entity for a titled, ordered folder tied to a controller and, when PeriodId is set, to one
     * period.
     */
    using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;

namespace Domino.DomainClasses
{
    public class Folder : CreateInfoBase, IPriorityHolder, ISqlEntity
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public int Priority { get; set; }
        public int? PeriodId { get; set; }
        public ControllerName ControllerName { get; set; }
    }
}
