using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum]
    public enum CellInfoType
    {
        /// <summary>
        /// بدون اطلاعات
        /// </summary>
        None = 0,
        [ResourceEnumField(FaName = "دوره مالی/جاری")]
        CurrentPeriod = 4,
        FirstComparativePeriod = 5,
        SecondComparativePeriod = 6,
        ThirdComparativePeriod = 30,
        [ResourceEnumField(FaName = "ریال/میلیون ریال")]
        MonetaryUnit = 7,
        [ResourceEnumField(FaName = "نام شرکت/گروه")]
        CompanyName = 8,
        [ResourceEnumField(FaName = "تاریخ/دوره جاری")]
        PeriodDate = 9,
        [ResourceEnumField(FaName = "تاریخ/سال دوره جاری")]
        Year = 10,
        TotalSum = 11,
        PartialSum = 12,
        Average = 13,
        Max = 14,
        Min = 15,
        Formula = 16,
        NodeInCell = 17,
        LinkedCell = 18,
        Consolidate = 19,
        PeriodDateFCP = 20,
        PeriodDateSCP = 21,
        PeriodDateTCP = 31,
        YearFCP = 22,
        YearSCP = 23,
        YearTCP = 32,
        Column = 24,
        [ResourceEnumField(FaName = "شماره سطر")]
        RowNumber = 25,
        GroupSum = 26,
        ColumnSum = 27,
        Adjustment = 28,
        [ResourceEnumField(FaName = "دوره مالی/مقایسه ای")]
        ComparativePeriod = 33,
        [ResourceEnumField(FaName = "تاریخ/دوره مقایسه ای")]
        ComparativeDate = 34,
        [ResourceEnumField(FaName = "تاریخ /سال دوره مقایسه ای")]
        ComparativeYear = 35,
        NodeNameInCell = 36
    }
}
