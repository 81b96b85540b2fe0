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
        ChartOfAccount = 4,
        [ResourceEnumField(FaName = "تجمیعی")]
        Cumulative = 5,
        [ResourceEnumField(FaName = "فایل")]
        File = 6,
        [ResourceEnumField(FaName = "قانون")]
        Rule = 7,
        [ResourceEnumField(FaName = "کاربرگ")]
        Sheet = 8,
        [ResourceEnumField(FaName = "درختواره")]
        Tree = 9
    }
}
