/*
 * Node kinds with Persian labels. Each has an explicit value from Root (0) to main (33), with no
 * gaps and no aliases.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "nodeTypes")]
    public enum NodeType
    {
        /// <summary>
        /// Root is 0 and so the default NodeType.
        /// </summary>
        [ResourceEnumField(FaName = "درخت")]
        Root = 0,

        [ResourceEnumField(FaName = "شاخه")]
        Branch = 1,

        /// <summary>
        /// Root, Branch and Leaf take the first three values. The members after them run in
        /// alphabetical order by name, with lowercase child and main last.
        /// </summary>
        [ResourceEnumField(FaName = "برگ")]
        Leaf = 2,
        [ResourceEnumField(FaName = "حساب")]
        Account = 3,
        [ResourceEnumField(FaName = "ورودی تجمیعی")]
        AggregatedInput = 4,
        [ResourceEnumField(FaName = "گره تراز")]
        BalanceSheetNode = 5,
        [ResourceEnumField(FaName = "دوره ارز پایه")]
        BaseCurrencyPeriod = 6,
        [ResourceEnumField(FaName = "محاسباتی")]
        Calculation = 7,
        [ResourceEnumField(FaName = "دسته")]
        Category = 8,
        /// <summary>
        /// Child (9) and child (32) differ only in case and share one label, yet they are different
        /// values. Case-insensitive parsing of that name cannot be relied on to pick a particular
        /// one.
        /// </summary>
        [ResourceEnumField(FaName = "زیرمجموعه")]
        Child = 9,
        [ResourceEnumField(FaName = "شرکت")]
        Company = 10,
        [ResourceEnumField(FaName = "تلفیق")]
        Consolidate = 11,
        [ResourceEnumField(FaName = "گره والد تلفیق")]
        ConsolidateParentNode = 12,
        [ResourceEnumField(FaName = "جزئیات")]
        Details = 13,
        [ResourceEnumField(FaName = "پوشه")]
        Folder = 14,
        [ResourceEnumField(FaName = "دوره کلان")]
        GrandPeriod = 15,
        [ResourceEnumField(FaName = "گروه")]
        Group = 16,
        [ResourceEnumField(FaName = "سرگروه")]
        GroupHeader = 17,
        [ResourceEnumField(FaName = "دوره گروه")]
        GroupPeriod = 18,
        [ResourceEnumField(FaName = "ورودی انفرادی")]
        IndividualInput = 19,
        [ResourceEnumField(FaName = "نگاشت")]
        Mapping = 20,
        [ResourceEnumField(FaName = "سنجه")]
        Meter = 21,
        [ResourceEnumField(FaName = "گره")]
        Node = 22,
        /// <summary>
        /// Normal is 23 here but 0 in NodeTemplate, so the two enums cannot be cast into each
        /// other.
        /// </summary>
        [ResourceEnumField(FaName = "عادی")]
        Normal = 23,
        [ResourceEnumField(FaName = "عملگر")]
        Operator = 24,
        [ResourceEnumField(FaName = "دوره")]
        Period = 25,
        [ResourceEnumField(FaName = "مجوز")]
        Permission = 26,
        [ResourceEnumField(FaName = "گروه ریشه")]
        RootGroup = 27,
        [ResourceEnumField(FaName = "سرعنوان تکی")]
        SingleHeader = 28,
        [ResourceEnumField(FaName = "گره گروه مالیاتی")]
        TaxGroupNode = 29,
        [ResourceEnumField(FaName = "دوره مالیاتی")]
        TaxPeriod = 30,
        [ResourceEnumField(FaName = "نوع")]
        Type = 31,
        [ResourceEnumField(FaName = "زیرمجموعه")]
        child = 32,
        /// <summary>
        /// main is lowercase like child, so name matching must use the exact case.
        /// </summary>
        [ResourceEnumField(FaName = "اصلی")]
        main = 33
    }
}
