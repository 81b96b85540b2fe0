/*
 * None (0) is unlabelled. BalanceSheetMapping (1) and TreeMapping (2) follow by position, and
 * Cumulative is set to 5.
 */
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
        /// <summary>
        /// BalanceSheet, File and Sheet alias 1, and ChartOfAccount, Rule and Tree alias 2. Values
        /// 3 and 4 are unused.
        /// </summary>
        BalanceSheet = BalanceSheetMapping,
        ChartOfAccount = TreeMapping,
        [ResourceEnumField(FaName = "تجمیعی")]
        Cumulative = 5,
        File = BalanceSheetMapping,
        Rule = TreeMapping,
        Sheet = BalanceSheetMapping,
        Tree = TreeMapping
    }
}
