/*
 * A titled tag tied to a ControllerName and optionally to one CompanyType through the nullable
 * DefaultForCompanyType.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;

namespace Domino.DomainClasses
{
    public class Tag : CreateInfoBase , ISqlEntity
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public ControllerName ControllerName { get; set; }
        public CompanyType? DefaultForCompanyType { get; set; }
    }
}
