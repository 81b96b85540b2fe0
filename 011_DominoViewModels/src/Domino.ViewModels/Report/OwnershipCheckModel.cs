/*
 * Pairs an owner with an affiliate and carries their direct and indirect ownership as strings.
 */
using Domino.CommonResource;

namespace Domino.ViewModels
{
    public class OwnershipCheckModel
    {
        public int OwnerId { get; set; }
        public int AffiliateId { get; set; }
        public string DirectOwnership { get; set; }
        public string IndirectOwnership { get; set; }
    }
}
