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
        NodeName = 6
    }

}
