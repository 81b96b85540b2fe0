using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "periodCopyType")]
    public enum PeriodCopyType
    {
        [ResourceEnumField(FaName = "کپی به دوره مالی جدید")]
        Create = 0,

        [ResourceEnumField(FaName = "کپی به دوره مالی منتخب")]
        Select = 1,
        [ResourceEnumField(FaName = "کپی به دوره مالی دیگر")]
        CopyToOtherPeriod = 2,
        [ResourceEnumField(FaName = "حذف")]
        Erase = 3,
        [ResourceEnumField(FaName = "صریح")]
        Explicit = 4,
        [ResourceEnumField(FaName = "جدید")]
        New = 5,
        [ResourceEnumField(FaName = "بازنویسی")]
        Override = 6,
        [ResourceEnumField(FaName = "قالب های منتخب")]
        SelectedTemplates = 7
    }
}
