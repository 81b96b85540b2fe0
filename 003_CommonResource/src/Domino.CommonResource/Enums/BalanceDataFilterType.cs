/*
 * Filter fields for balance data, declared without FaName labels.
 */
namespace Domino.CommonResource.Enums
{
    public enum BalanceDataFilterType
    {
        None = 0,
        Code = 1,
        Title = 2,
        Creditor = 3,
        Debtor = 4,
        NodeCode = 5,
        NodeName = 6,
        /// <summary>
        /// All and Mapping equal None (0), so Mapping is distinct from Mapped (13).
        /// </summary>
        All = None,
        Credit = Creditor,
        CreditRemain = 9,
        Debit = Debtor,
        DebitRemain = 11,
        /// <summary>
        /// DestinationNodeMappedBalanceData and SourceNodeMappedBalanceData both equal NodeName
        /// (6), so they cannot be told apart.
        /// </summary>
        DestinationNodeMappedBalanceData = NodeName,
        Mapped = 13,
        Mapping = None,
        Name = Title,
        NotMapped = 16,
        SourceNodeMappedBalanceData = NodeName
    }

}
