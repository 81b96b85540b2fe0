using Domino.CommonResource.Attributes;
using System;
using System.Collections.Generic;

namespace Domino.CommonResource.Enums.DynaimcTableEnums
{
    [ResourceEnum(ArrayName = "calculationValueTypes")]
    public enum CalculationValueType
    {
        [ResourceEnumField(FaName = "شماره ردیف")]
        RowNumber = 1,
        [ResourceEnumField(FaName = "تعداد ردیف")]
        RowsCount = 2,
        [ResourceEnumField(FaName = "ستون جدول مبدا")]
        SourceTableColumn = 3,
        [ResourceEnumField(FaName = "ستون جدول محاسبات")]
        CalculationtableColumn = 4,
        [ResourceEnumField(FaName = "جمع")]
        Sum = 5,
        [ResourceEnumField(FaName = "میانگین")]
        Average = 6,
        [ResourceEnumField(FaName = "مقدار ثابت")]
        Value = 7,
        [ResourceEnumField(FaName = "کمترین")]
        Min = 8,
        [ResourceEnumField(FaName = "بیشترین")]
        Max = 9
    }

    [ResourceEnum(ArrayName = "columnFunctions")]
    public enum ColumnFunction
    {
        [ResourceEnumField(Name = "count", FaName = "تعداد")]
        Count = 1,
        [ResourceEnumField(Name = "sum", FaName = "مجموع")]
        Sum = 2,
        [ResourceEnumField(Name = "avg", FaName = "میانگین")]
        Average = 3,
    }

    [ResourceEnum(ArrayName = "computeTypes")]
    public enum ComputeType
    {
        [ResourceEnumField(FaName = "فرمول")]
        Formula = 0,
        [ResourceEnumField(FaName = "ستون جدول")]
        Column = 1
    }

    public enum DocumentConditionalPhraseType
    {
        Int = 0,
        String = 1,
        Decimal = 2,
        Money = 3,
        DateTime = 4,
        Bool = 5,
        Others = 6,
        Enum = 7,
        TableColumn = 8,
        List = 10,
        Unknown = 13,
        Pattern = 15,
        Value = 16,
        SourceTable = 17,
        CalculationTable = 18,
        LikePattern = 20,
        Formula = 21,
    }

    [ResourceEnum(ArrayName = "dynamicDocumentTypes")]
    public enum DynamicDocumentType
    {
        [ResourceEnumField(FaName = "محاسباتی سطری")]
        Computational = 1,
        [ResourceEnumField(FaName = "تسهیم")]
        Apportionment = 2,
        [ResourceEnumField(FaName = "انتقال")]
        Transferor = 3,
        [ResourceEnumField(FaName = "تجمیع")]
        Aggregation = 4,
        [ResourceEnumField(FaName = "ستونی")]
        Column = 5,
        [ResourceEnumField(FaName = "حذف هزینه")]
        DeleteCost = 6
    }

    public enum DynamicTableRole
    {
        None = 0,
        SourceBalanceTable = 1,
        DestinationBalanceTable = 2,
        ExpenseCenterTable = 3,
        AccountCodeRepository = 4,
        ApportionmentDocumentsTable = 5,
    }
}
