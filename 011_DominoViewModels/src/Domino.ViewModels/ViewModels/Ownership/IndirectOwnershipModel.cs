/*
 * Holds an owner's indirect ownership share of one affiliate as a decimal.
 */
namespace Domino.ViewModels
{
    public class IndirectOwnershipModel
    {
        public int OwnerId { get; set; }
        public int AffiliateId { get; set; }
        public decimal IndirectOwnership { get; set; }
    }
}
