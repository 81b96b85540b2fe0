/*
 * Priority-aware page of ConnectionViewModel items that also carries the connection permissions.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ConnectionPageModel : PageWithPriorityModel<ConnectionViewModel>
    {
        public ConnectionPageModel()
        {

        }
        public List<ConnectionPermission> Permissions { get; set; }
    }
}
