/*
 * Operand kinds in a conditional phrase, with Persian FaName labels; Formula is zero, so it is the
 * default of an uninitialized field.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "conditionalPhraseType")]
    public enum ConditionalPhraseType
    {
        [ResourceEnumField(FaName = "فرمول")]
        Formula = 0,
        [ResourceEnumField(FaName = "ستون جدول")]
        TableColumn = 1,
        [ResourceEnumField(FaName = "تاریخ")]
        Date = 2,
        [ResourceEnumField(FaName = "عبارت متنی")]
        Text = 3,
        [ResourceEnumField(FaName = "عدد ثابت")]
        Number = 4
    }
}
