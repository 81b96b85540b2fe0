/*
 * Request that sets an owner's shares in several companies within a group period. Creator info and
 * a name come through two contracts.
 */
using Domino.CommonResource.Contracts;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class OwnershipAddModel : ICreatedByInfo, INameHolder
    {
        public int GroupPeriodId { get; set; }

        public int OwnerId { get; set; }

        public List<OwnershipSetModel> Companies { get; set; }

        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }

        public string Name { get; set; }
    }
}
