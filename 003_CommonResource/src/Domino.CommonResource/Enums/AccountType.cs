/*
 * Account kinds with Persian FaName labels; every member without an attribute is an alias that
 * shares a value with an attributed member, so the two cannot be told apart at runtime.
 */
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
        /// <summary>
        /// Account_Definite, Default, Normal and Null all equal None (0), which is also the value
        /// of an uninitialized AccountType.
        /// </summary>
        Account_Definite = None,
        [ResourceEnumField(FaName = "حسابداری")]
        Accounting = 4,
        [ResourceEnumField(FaName = "حساب تجمیعی")]
        AggregatedAccount = 5,
        Asset = Debtor,
        Assets = Debtor,
        BedKar = Debtor,
        BesKar = Creditor,
        [ResourceEnumField(FaName = "بدهکار/بستانکار")]
        Both = 10,
        [ResourceEnumField(FaName = "کدینگ حساب")]
        CodingAccount = 11,
        Credit = Creditor,
        [ResourceEnumField(FaName = "بستانکار/بدهکار")]
        CreditorDebtor = 12,
        Debit = Debtor,
        Debt = Debtor,
        /// <summary>
        /// DebtorCreditor aliases Both (10), while CreditorDebtor has its own value, 12.
        /// </summary>
        DebtorCreditor = Both,
        Default = None,
        [ResourceEnumField(FaName = "کل")]
        General = 15,
        [ResourceEnumField(FaName = "گروه")]
        Group = 16,
        Normal = None,
        Null = None,
        /// <summary>
        /// OffBalanceSheet and Asset both resolve to Debtor (2).
        /// </summary>
        OffBalanceSheet = Debtor,
        Passive = Creditor,
        [ResourceEnumField(FaName = "سود و زیان")]
        Profit = 20
    }
}
