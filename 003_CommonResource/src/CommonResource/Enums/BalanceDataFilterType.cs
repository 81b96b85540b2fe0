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
        All = 7,
        Credit = 8,
        CreditRemain = 9,
        Debit = 10,
        DebitRemain = 11,
        DestinationNodeMappedBalanceData = 12,
        Mapped = 13,
        Mapping = 14,
        Name = 15,
        NotMapped = 16,
        SourceNodeMappedBalanceData = 17
    }

}
