using Domino.CommonResource.Attributes;
using System;

namespace Domino.CommonResource.Enums.TableEnums
{
    [ResourceEnum(ArrayName = "dataType")]
    public enum DataType
    {
        [ResourceEnumField(FaName = "عدد صحیح")]
        Int = 0,
        [ResourceEnumField(FaName = "متن")]
        String = 1,
        [ResourceEnumField(FaName = "عدد اعشاری")]
        Decimal = 2,
        [ResourceEnumField(FaName = "داده مالی")]
        Money = 3,
        [ResourceEnumField(FaName = "تاریخ")]
        DateTime = 4,
        [ResourceEnumField(FaName = "داده منطقی")]
        Bool = 5,
        [ResourceEnumField(FaName = "مجموعه")]
        Enum = 7,
        [ResourceEnumField(FaName = "بیت")]
        Bit = 8,
        [ResourceEnumField(FaName = "داده منطقی")]
        Boolean = 25,
        [ResourceEnumField(FaName = "ارز")]
        Currency = 9,
        [ResourceEnumField(FaName = "تاریخ")]
        Date = 10,
        [ResourceEnumField(FaName = "سند")]
        Document = 11,
        [ResourceEnumField(FaName = "عدد اعشاری")]
        Double = 12,
        [ResourceEnumField(FaName = "عدد اعشاری")]
        Float = 13,
        [ResourceEnumField(FaName = "تاریخ میلادی")]
        GregorianDate = 14,
        [ResourceEnumField(FaName = "فهرست")]
        List = 15,
        [ResourceEnumField(FaName = "انتخاب چندگانه")]
        MultiChoiceSelect = 16,
        [ResourceEnumField(FaName = "متن چند زبانه")]
        MultiLingualText = 17,
        [ResourceEnumField(FaName = "عدد")]
        Number = 18,
        [ResourceEnumField(FaName = "عددی")]
        Numeral = 19,
        [ResourceEnumField(FaName = "عددی")]
        Numeric = 20,
        [ResourceEnumField(FaName = "فیلد انتخابی")]
        SelectField = 21,
        [ResourceEnumField(FaName = "متن")]
        Text = 22,
        [ResourceEnumField(FaName = "زمان")]
        Time = 23,
        [ResourceEnumField(FaName = "شناسه یکتا")]
        Uniqueidentifier = 24
    }

    // The fixed columns of a table template row, by their ColumnId
    public enum TableBaseColumnType
    {
        [ResourceEnumField(FaName = "شرکت تلفیقی")]
        Consolidate = 1,
        [ResourceEnumField(FaName = "مسئولیت")]
        Responsibility = 2
    }
}
