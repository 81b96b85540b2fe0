using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "accountTypes")]
    public enum AccountType
    {
        [ResourceEnumField(FaName = "-")]
        None = 0,
        [ResourceEnumField(FaName = "بستانکار")]
        Creditor = 1,
        [ResourceEnumField(FaName = "بدهکار")]
        Debtor = 2,
        [ResourceEnumField(FaName = "حساب معین")]
        Account_Definite = 3,
        [ResourceEnumField(FaName = "حسابداری")]
        Accounting = 4,
        [ResourceEnumField(FaName = "حساب تجمیعی")]
        AggregatedAccount = 5,
        [ResourceEnumField(FaName = "دارایی")]
        Asset = 6,
        [ResourceEnumField(FaName = "دارایی ها")]
        Assets = 7,
        [ResourceEnumField(FaName = "بدهکار")]
        BedKar = 8,
        [ResourceEnumField(FaName = "بستانکار")]
        BesKar = 9,
        [ResourceEnumField(FaName = "بدهکار/بستانکار")]
        Both = 10,
        [ResourceEnumField(FaName = "کدینگ حساب")]
        CodingAccount = 11,
        [ResourceEnumField(FaName = "بستانکار")]
        Credit = Creditor,
        [ResourceEnumField(FaName = "بستانکار/بدهکار")]
        CreditorDebtor = 12,
        [ResourceEnumField(FaName = "بدهکار")]
        Debit = Debtor,
        [ResourceEnumField(FaName = "بدهکار")]
        Debt = Debtor,
        [ResourceEnumField(FaName = "بدهکار/بستانکار")]
        DebtorCreditor = 13,
        [ResourceEnumField(FaName = "پیش فرض")]
        Default = 14,
        [ResourceEnumField(FaName = "کل")]
        General = 15,
        [ResourceEnumField(FaName = "گروه")]
        Group = 16,
        [ResourceEnumField(FaName = "عادی")]
        Normal = 17,
        [ResourceEnumField(FaName = "-")]
        Null = None,
        [ResourceEnumField(FaName = "حساب انتظامی")]
        OffBalanceSheet = 18,
        [ResourceEnumField(FaName = "بدهی")]
        Passive = 19,
        [ResourceEnumField(FaName = "سود و زیان")]
        Profit = 20
    }
}
