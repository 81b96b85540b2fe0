/*
 * Declares the enums that describe dynamic tables: where calculation values come from, column
 * aggregate functions, compute kinds, conditional phrase types, dynamic document kinds and table
 * roles. As in the common enums, many members are aliases that reuse another member's value, so
 * distinct names compare equal and a stored number cannot show which alias was chosen. The
 * labelled enums carry a ResourceEnum array name and per-field ResourceEnumField labels, which sit
 * only on the primary members.
 */
using Domino.CommonResource.Attributes;
using System;
using System.Collections.Generic;

namespace Domino.CommonResource.Enums.DynaimcTableEnums
{
    /// <summary>
    /// Nine primary sources run 1 to 9, each labelled; the aliases carry no label, so an attribute
    /// lookup on an alias field finds none, and converting a value back to a name may return an
    /// alias instead of the labelled member.
    /// </summary>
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
        Max = 9,
        Avg = Average,
        Count = RowsCount,
        CalculationTableField = CalculationtableColumn,
        Column = CalculationtableColumn,
        ConstantValue = Value,
        CountOfSourceRows = RowsCount,
        DefinedValue = Value,
        Field = SourceTableColumn,
        FieldOfSource = SourceTableColumn,
        FixedNumber = Value,
        /// <summary>
        /// Formula, LinkedTable, Count and CountOfSourceRows all equal 2 (RowsCount), so parsing
        /// "Formula" yields RowsCount; likewise Text, ConstantValue and FixedNumber all equal 7
        /// (Value).
        /// </summary>
        Formula = RowsCount,
        FromCalculationTable = CalculationtableColumn,
        FromSourceTable = SourceTableColumn,
        InnerTable = CalculationtableColumn,
        LinkedAccount = Sum,
        LinkedTable = RowsCount,
        LinkedTraceAccount = Average,
        Maximum = Max,
        Minimum = Min,
        Number = RowNumber,
        SerialNumber = RowNumber,
        SourceRow = RowNumber,
        SourceTableField = SourceTableColumn,
        Text = Value,
        ValueOfSource = CalculationtableColumn
    }

    /// <summary>
    /// Count, Sum and Average set a lowercase Name beside the label, while Max and Min set only
    /// FaName. The numbers differ from CalculationValueType: Sum is 2 here but 5 there, so casting
    /// between the two by number changes the meaning.
    /// </summary>
    [ResourceEnum(ArrayName = "columnFunctions")]
    public enum ColumnFunction
    {
        [ResourceEnumField(Name = "count", FaName = "تعداد")]
        Count = 1,
        [ResourceEnumField(Name = "sum", FaName = "مجموع")]
        Sum = 2,
        [ResourceEnumField(Name = "avg", FaName = "میانگین")]
        Average = 3,
        [ResourceEnumField(FaName = "بیشترین")]
        Max = 4,
        [ResourceEnumField(FaName = "کمترین")]
        Min = 5
    }

    /// <summary>
    /// Starts at 0, so the default value is Formula.
    /// </summary>
    [ResourceEnum(ArrayName = "computeTypes")]
    public enum ComputeType
    {
        [ResourceEnumField(FaName = "فرمول")]
        Formula = 0,
        [ResourceEnumField(FaName = "ستون جدول")]
        Column = 1,
        [ResourceEnumField(FaName = "محاسبه استهلاک")]
        ArmotizationCalculation = 2,
        [ResourceEnumField(FaName = "جمع")]
        Sum = 3
    }

    /// <summary>
    /// This enum has no aliases and no labels. Int through Bool (0 to 5) and Enum (7) match
    /// TableEnums.DataType by number, but Others (6) does not, since DataType has no 6, and
    /// TableColumn (8) meets DataType.Bit; List is 10 here and 15 there. The values 9, 11, 12, 14
    /// and 19 have no member.
    /// </summary>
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
        ChildTablesCellList = 22,
        Column = 23,
        Date = 24,
        Field = 25,
        Numeric = 26,
        Regex = 27,
        SelfColumns = 28,
        SelfTableList = 29,
        Text = 30,
        Undefined = 31
    }

    /// <summary>
    /// Six primary document kinds run 1 to 6, each labelled, and every other member is an
    /// unlabelled alias. Names that look alike may land on different values: Allocate, Apportion
    /// and ClassicApportionment equal Apportionment (2), while ApportionDocument and
    /// DrivenApportionment equal Transferor (3).
    /// </summary>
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
        DeleteCost = 6,
        Accounting = Computational,
        AccountingPeriodClosing = Aggregation,
        AccountingPeriodOpening = Transferor,
        Accurate = Apportionment,
        Aggergation = Aggregation,
        AggregationDocument = Aggregation,
        Allocate = Apportionment,
        Apportion = Apportionment,
        ApportionDocument = Transferor,
        ApportionmentDocument = Apportionment,
        Assign = Transferor,
        BalanceSheetNoteSchedule = Column,
        BudgetDefinition = Apportionment,
        BudgetLimitation = Computational,
        CashFlowNoteSchedule = DeleteCost,
        ChangeApportionmentWeightDocument = Transferor,
        ChangeInWorkingCapitalSchedule = Computational,
        ClassicApportionment = Apportionment,
        ColumnComputational = Column,
        ColumnDocument = Column,
        ColumnValue = Column,
        ComputationalDocument = Computational,
        Compute = Computational,
        Cost = Column,
        Currency = DeleteCost,
        Delete = DeleteCost,
        DeleteCostDocument = DeleteCost,
        Delivery = Apportionment,
        DrivenApportionment = Transferor,
        DynamicDeclaration = DeleteCost,
        DynamicList = Column,
        FinancialConditions = Column,
        Group = Aggregation,
        Income = DeleteCost,
        IncomeStatementNoteSchedule = Aggregation,
        Inspection = Aggregation,
        Journal = Computational,
        Lookup = Aggregation,
        Menu = Transferor,
        Note = Transferor,
        OtherSupplementaryAnalysisSchedule = Transferor,
        Panel = Computational,
        Pivot = DeleteCost,
        Row = Apportionment,
        RowComputational = Computational,
        SPK = Transferor,
        StayAggregationInfo = Aggregation,
        SubFormulaLevel2 = DeleteCost,
        SubLedger = Apportionment,
        Template = Apportionment,
        Temporary = Aggregation,
        Test = Computational,
        View = Apportionment,
        ViewGroup = Transferor,
        YearlyRollForwardAnalysisSchedule = Apportionment,
        CapableApportionment = Transferor,
        DirectExpenseApportionment = Apportionment,
        IndirectExpenseApportionment = Transferor
    }

    /// <summary>
    /// Six core roles run 0 to 5, plus standalone roles Configuration (16), Deleted (17),
    /// GeneralInfo (24), Indicator (26), Report (36) and the five lowercase-led members at 42 to
    /// 46. Every other member is an alias of a core role; for example Normal, NormalTable and Other
    /// equal None (0), and ExpenseTable, MainTable and Public equal ExpenseCenterTable (3).
    /// </summary>
    public enum DynamicTableRole
    {
        None = 0,
        SourceBalanceTable = 1,
        DestinationBalanceTable = 2,
        ExpenseCenterTable = 3,
        AccountCodeRepository = 4,
        ApportionmentDocumentsTable = 5,
        Account = ExpenseCenterTable,
        AccountRepository = AccountCodeRepository,
        Accounting = SourceBalanceTable,
        Apportionment = ApportionmentDocumentsTable,
        ApportionmentDocumentTable = ApportionmentDocumentsTable,
        Calculation = ApportionmentDocumentsTable,
        CommandCenter = ExpenseCenterTable,
        Company = AccountCodeRepository,
        Composit = DestinationBalanceTable,
        ConditionalDocumentRepository = ApportionmentDocumentsTable,
        Configuration = 16,
        Deleted = 17,
        DeprecationTable = ExpenseCenterTable,
        DocumentTablePattern = ApportionmentDocumentsTable,
        ExpenseCenter = ExpenseCenterTable,
        ExpenseTable = ExpenseCenterTable,
        FirstSegail = ExpenseCenterTable,
        General = SourceBalanceTable,
        GeneralInfo = 24,
        Hybrid = DestinationBalanceTable,
        Indicator = 26,
        MainTable = ExpenseCenterTable,
        ModeratorC = ExpenseCenterTable,
        ModeratorF = ExpenseCenterTable,
        Normal = None,
        NormalTable = None,
        Other = None,
        Program = SourceBalanceTable,
        Public = ExpenseCenterTable,
        RemoteSegment = DestinationBalanceTable,
        Report = 36,
        RepositoryDocumentTable = AccountCodeRepository,
        RepositoryPos = AccountCodeRepository,
        SingleSchema = ExpenseCenterTable,
        Source = SourceBalanceTable,
        Tolerance = SourceBalanceTable,
        /// <summary>
        /// Enum.Parse is case-sensitive unless told otherwise, so the text "Converts" does not
        /// parse to this member.
        /// </summary>
        converts = 42,
        puc_ProductCharecteristicsBank = 43,
        puc_ProductPrices = 44,
        salary_Benefits = 45,
        warehousingInformation = 46
    }
}
