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
        Enum = 7
    }
}
