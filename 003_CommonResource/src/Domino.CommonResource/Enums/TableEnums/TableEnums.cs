/*
 * Declares the column data types, which SecurityItem settings also name, and the ids of a template
 * row's fixed columns, with a Persian label on each primary field.
 */
using Domino.CommonResource.Attributes;
using System;

namespace Domino.CommonResource.Enums.TableEnums
{
    /// <summary>
    /// Aliases fold common type names onto one kind: Number is Int (0), Text is String (1), Double,
    /// Float and Numeric are Decimal (2), and Date is DateTime (4). Numeral (19) is separate from
    /// Number, and 6 has no member.
    /// </summary>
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
        /// <summary>
        /// Boolean has its own value, 25, while using the same label as Bool (5), so the two
        /// display alike but compare unequal.
        /// </summary>
        [ResourceEnumField(FaName = "داده منطقی")]
        Boolean = 25,
        [ResourceEnumField(FaName = "ارز")]
        Currency = 9,
        Date = DateTime,
        [ResourceEnumField(FaName = "سند")]
        Document = 11,
        Double = Decimal,
        Float = Decimal,
        [ResourceEnumField(FaName = "تاریخ میلادی")]
        GregorianDate = 14,
        [ResourceEnumField(FaName = "فهرست")]
        List = 15,
        [ResourceEnumField(FaName = "انتخاب چندگانه")]
        MultiChoiceSelect = 16,
        [ResourceEnumField(FaName = "متن چند زبانه")]
        MultiLingualText = 17,
        Number = Int,
        [ResourceEnumField(FaName = "عددی")]
        Numeral = 19,
        Numeric = Decimal,
        [ResourceEnumField(FaName = "فیلد انتخابی")]
        SelectField = 21,
        Text = String,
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
