/*
 * Direct and indirect ownership of one affiliate by one owner in a group period.
 */
namespace Domino.ViewModels
{
    public class OwnershipPercentageModel
    {
        public int GroupPeriodId { get; set; }
        public int OwnerId { get; set; }
        public int AffiliateId { get; set; }
        public decimal Direct { get; set; }
        public decimal Indirect { get; set; }
    }
}
