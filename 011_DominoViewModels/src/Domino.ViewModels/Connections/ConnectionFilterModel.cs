/*
 * Criteria for selecting connections by controller name, period, company and a list of permission
 * types.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ConnectionFilterModel
    {
        public ConnectionFilterModel()
        {
        }

        public ControllerName ControllerName { get; set; }

        public int PeriodId { get; set; }

        public int CompanyId { get; set; }

        public List<PermissionType> PermissionTypes { get; set; }
    }
}
