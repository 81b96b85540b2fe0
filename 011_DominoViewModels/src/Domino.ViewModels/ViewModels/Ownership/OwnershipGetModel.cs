/*
 * Returns an owner's id and name with the affiliate shares it holds.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class OwnershipGetModel
    {
        public int OwnerId { get; set; }
        public string OwnerName { get; set; }
        public List<OwnershipSetModel> Companies { get; set; }
    }
}
