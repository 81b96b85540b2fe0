/*
 * Priority change request that also carries a controller name and a company id.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class ConnectionChangePriorityModel : ChangePriorityInPeriodModel<int>
    {
        public ControllerName ControllerName { get; set; }
        public int CompanyId { get; set; }
    }
}
