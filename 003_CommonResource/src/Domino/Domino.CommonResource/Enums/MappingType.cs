using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{

    [ResourceEnum(ArrayName = "mappingType")]
    public enum MappingType
    {
        None = 0,

        [ResourceEnumField(FaName = "نگاشت فایل تراز")]
        BalanceSheetMapping,

        [ResourceEnumField(FaName = "نگاشت درخت")]
        TreeMapping,
        [ResourceEnumField(FaName = "تراز")]
        BalanceSheet = 3,
        [ResourceEnumField(FaName = "کدینگ حساب ها")]
        ChartOfAccount = Tree,
        [ResourceEnumField(FaName = "تجمیعی")]
        Cumulative = 5,
        [ResourceEnumField(FaName = "فایل")]
        File = BalanceSheet,
        [ResourceEnumField(FaName = "قانون")]
        Rule = Tree,
        [ResourceEnumField(FaName = "کاربرگ")]
        Sheet = BalanceSheet,
        [ResourceEnumField(FaName = "درختواره")]
        Tree = 9
    }
}
