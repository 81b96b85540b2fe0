/*
 * Supports user-defined tables stored in MongoDB as BsonDocuments whose columns are properties
 * named by each field's order number. The code builds filters for period, table role, keyword
 * search and condition phrases; account formulas inside a condition are computed before the phrase
 * is translated. It also builds sort, skip and limit stages and runs aggregation pipelines to
 * count matching rows and read them a page at a time, turning rows into display strings.
 * Separately, it resolves values to write into destination fields and compiles arithmetic formulas
 * over bracketed column references into aggregation expressions using two stacks. Apart from the
 * injected services, no state is shared between calls.
 */
using AutoMapper;
using Domino.DataLayer.Contracts;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver.Linq;
using Domino.CommonResource.Enums;
using MongoDB.Bson;
using MongoDB.Driver;
using Domino.Utility.Helper;
using Domino.Utility.Extensions;
using Domino.CommonResource.Constants;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.FileIO.Excel;
using System.Text.RegularExpressions;
using MongoDB.Driver.Core.Operations;
using static System.Net.Mime.MediaTypeNames;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Bson.Serialization;
using Newtonsoft.Json;
using Domino.CommonResource.Patterns;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using SortDirection = Domino.CommonResource.Enums.SortDirection;
using TableEnums = Domino.CommonResource.Enums.TableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {
        #region Refrences

        private readonly INoSqlContext noSqlContext;
        private readonly IUnitOfWork unitOfWork;
        private readonly IPeriodService periodService;
        private readonly ITreeService treeService;
        private readonly IMappingService mappingService;
        private readonly IConditionTranslator conditionTranslator;
        private readonly IFluentValidationService validationService;
        private readonly IProcessService processService;
        private readonly IFolderService folderService;
        private readonly IExcelReader excelReader;

        #endregion

        #region Constructor
        /// <summary>
        /// Only stores the injected services; the mapper goes to the base class, and context and
        /// uow are kept as noSqlContext and unitOfWork.
        /// </summary>
        public DynamicTableService(IMapper mapper,
                                   IMappingService mappingService,
                                   IConditionTranslator conditionTranslator,
                                   IFluentValidationService validationService,
                                   ITreeService treeService,
                                   INoSqlContext context,
                                   IProcessService processService,
                                   IFolderService folderService,
                                   IExcelReader excelReader,
                                   IUnitOfWork uow,
                                   IPeriodService periodService) : base(mapper)
        {
            this.mappingService = mappingService;
            this.conditionTranslator = conditionTranslator;
            this.validationService = validationService;
            this.treeService = treeService;
            noSqlContext = context;
            this.processService = processService;
            this.folderService = folderService;
            this.excelReader = excelReader;
            unitOfWork = uow;
            this.periodService = periodService;
        }
        #endregion

        /// <summary>
        /// Draws six-digit codes from 100000 to 999998 (Next excludes its upper bound) until no
        /// document in the collection for tableCode has the same Code in the same period, so codes
        /// are unique per period only. Each draw costs one Any query, and a new Random is created
        /// on every call.
        /// </summary>
        private int GenerateUniqueTableCode(int tableCode, int periodId)
        {
            Random rnd = new Random();
            var code = rnd.Next(100000, 999999);
            var isRepeatCode = GetTableCollection(tableCode)
                                .AsQueryable()
                                .Any(t => t.Code == code &&
                                          t.PeriodId == periodId);

            while (isRepeatCode)
            {
                code = rnd.Next(100000, 999999);
                isRepeatCode = GetTableCollection(tableCode)
                                .AsQueryable()
                                .Any(t => t.Code == code &&
                                          t.PeriodId == periodId);
            }

            return code;
        }

        #region BuildFilters

        /// <summary>
        /// Uses the lowercased PeriodId name, which is the same name BuildPeriodIdElement writes,
        /// and compares it with the period as a 32-bit BSON integer.
        /// </summary>
        FilterDefinition<BsonDocument> BuildPeriodIdFilter(int periodId)
        {
            return Builders<BsonDocument>.Filter.Eq(DynamicTitles.PeriodId.ToLower(), new BsonInt32(periodId));
        }

        /// <summary>
        /// Rows in Completed state always pass because the alternatives are joined with OR. Account
        /// tables also let through rows whose property "1" is true, and Program tables rows whose
        /// property "11" is true. Any other role gets only the Completed test.
        /// </summary>
        FilterDefinition<BsonDocument> BuildRoleFilter(DynamicTableRole role)
        {
            var fb = Builders<BsonDocument>.Filter;
            FilterDefinition<BsonDocument> filter = fb.Eq(DynamicTitles.StateType, StateType.Completed);

            switch (role)
            {
                case DynamicTableRole.Account:
                    {
                        filter |= fb.Eq("1", true);
                        break;
                    }
                case DynamicTableRole.Program:
                    {
                        filter |= fb.Eq("11", true);
                        break;
                    }
            }

            return filter;
        }
        #endregion

        #region TurnConditionPhraseToBsonFilters

        /// <summary>
        /// Valid means the translator returned null; any returned object marks the condition as
        /// invalid. The secondary field lists are passed on unchanged.
        /// </summary>
        bool IsFormulaValid(string condition, List<FieldViewModel> tableFields, params List<FieldViewModel>[] secondaryTableFields)
        {
            return conditionTranslator.IsValidExpression(condition, tableFields, secondaryTableFields) == null;
        }

        /// <summary>
        /// Account formulas are evaluated first and replaced with values. The rewritten phrase then
        /// goes to the translator with the table fields and secondary tables. Formulas of other
        /// categories stay in the phrase untouched.
        /// </summary>
        FilterDefinition<BsonDocument> BuildConditionFilter(string phrase, int periodId, List<FieldViewModel> tableFields, params BsonDocument[] secondaryTables)
        {
            #region Replace formulas to values

            List<string> formulaConditions = FormulaExtractor.ExtractFormulas(phrase);
            if (CollectionHelpers.HasItems(formulaConditions))
            {
                //key: formula
                //value: business return type(important)
                Dictionary<string, string> formulaValues = new Dictionary<string, string>();
                foreach (var formulaCondition in formulaConditions.Where(fc => FormulaExtractor.IsFormulaCategory(fc, FormulaCategories.Account))
                                                                  .ToList())
                {
                    // Each Account formula is computed for this period with AccountType.Normal. A
                    // missing result becomes its type's default through GetValueOrDefault, and
                    // that text is what the filter compares against.
                    var value = treeService.CalculateCompanyFormula(formulaCondition,
                                                    periodId,
                                                    AccountType.Normal);
                    // Dictionary.Add throws if the same formula text appears twice in the
                    // extracted list.
                    formulaValues.Add(formulaCondition, value.GetValueOrDefault().ToString());
                }

                phrase = FormulaCalculator.ReplaceFormulaPlaceholdersWithValues(phrase, formulaValues);
            }

            #endregion

            return conditionTranslator.TurnConditionPhraseToBsonFilters(phrase, tableFields, secondaryTables);
        }

        /// <summary>
        /// Builds one case-insensitive regex per String-typed field, each on the property named by
        /// that field's order, and joins them with OR. The keyword is escaped, so "a.b" searches
        /// for a literal dot. The result is null when the keyword is null or empty or no field is a
        /// String, so callers must treat null as no search filter.
        /// </summary>
        FilterDefinition<BsonDocument> BuildSearchFilter(List<FieldViewModel> fields, string searchKeyWord)
        {
            var fb = Builders<BsonDocument>.Filter;
            FilterDefinition<BsonDocument> filter = null;

            if (!string.IsNullOrEmpty(searchKeyWord))
            {
                foreach (var field in fields.Where(f => f.DataType == TableEnums.DataType.String))
                {
                    // The first String field starts the filter, and each later one is OR-ed onto
                    // it.
                    if (filter == null)
                    {
                        filter = fb.Regex(field.Order.ToString(), BsonRegularExpression.Create(new Regex(Regex.Escape(searchKeyWord), RegexOptions.IgnoreCase)));
                    }
                    else
                    {
                        filter |= fb.Regex(field.Order.ToString(), BsonRegularExpression.Create(new Regex(Regex.Escape(searchKeyWord), RegexOptions.IgnoreCase)));
                    }
                }
            }

            return filter;
        }
        #endregion

        #region BuildSort
        SortDefinition<BsonDocument> BuildSortDefinition(string sortProperty, SortDirection sortDirection)
        {
            // A null or empty property falls back to RowId. The direction is ascending only for
            // Ascending; any other value sorts descending.
            sortProperty = string.IsNullOrEmpty(sortProperty) ? DynamicTitles.RowId : sortProperty;

            return sortDirection == SortDirection.Ascending ?
                   Builders<BsonDocument>.Sort.Ascending(sortProperty) :
                   Builders<BsonDocument>.Sort.Descending(sortProperty);
        }
        #endregion

        #region GetMatchedCount

        /// <summary>
        /// Counts matching rows with a two-stage pipeline. The first stage is a match stage. The
        /// second is a document keyed by DynamicTitles.Count whose value is the
        /// AggregationGroupOperations.Sum text. Only the value of matchPhrase's first element is
        /// kept, and it is put under MongoQueryManagement.Match. The count comes from the first
        /// element of the first result document read as Int32. No result gives 0, and a non-Int32
        /// value makes AsInt32 throw.
        /// </summary>
        public long GetMatchedCount(int tableCode, int periodId, int referencePeriodId, BsonDocument matchPhrase)
        {
            var bson_projectPhrase = new BsonDocument()
                {
                    { $"{DynamicTitles.Count}", $"{AggregationGroupOperations.Sum}" }
                };

            // the phrase's one element holds the condition, under $match, $and or matchFilter as its builders name it
            var dynamicTablePhrases = new BsonDocument[] { new BsonDocument(MongoQueryManagement.Match, matchPhrase[0]), bson_projectPhrase };

            // AllowDiskUse lets the server spill large pipeline stages to disk instead of failing
            // at its memory limit.
            var items = GetDynamicCollection(tableCode, periodId, referencePeriodId)
                        .Aggregate<BsonDocument>(dynamicTablePhrases, new AggregateOptions { AllowDiskUse = true }).FirstOrDefault();

            return items == null ? 0 : items.ElementAt(0).Value.AsInt32;
        }

        #endregion

        #region GetDataSegment

        /// <summary>
        /// Ceiling division: 200 records in segments of 50 give 4, 201 give 5, and 0 records give
        /// 0. A segmentSize of 0 throws DivideByZeroException, and a result above int.MaxValue
        /// makes Convert.ToInt32 throw OverflowException.
        /// </summary>
        public int GetDataSegmentCount(long recordsCount, int segmentSize)
        {
            long segmentNumber = recordsCount / segmentSize;
            if (recordsCount % segmentSize > 0)
            {
                segmentNumber = segmentNumber + 1;//Example 100/17= 6.32 segmentNo= 7
            }

            return Convert.ToInt32(segmentNumber);
        }

        /// <summary>
        /// Reads one page of matching rows. Here matchPhrase is used as a whole stage, not
        /// unwrapped as in GetMatchedCount, and it is followed by skip and limit. Segments are
        /// numbered from 1: with segmentSize 50, segment 3 skips 100 rows and returns up to 50,
        /// which are rows 101 to 150. GetDataSegmentCount gives the last segment number for a row
        /// count.
        /// </summary>
        public List<BsonDocument> GetDataSegment(int tableCode, int periodId, int referencePeriodId, int segmentNumber, int segmentSize, BsonDocument matchPhrase)
        {

            var bson_skipPhrase = BuildSkipElement(segmentNumber, segmentSize);
            var bson_limitPhrase = BuildLimitElement(segmentSize);
            var dynamicTablePhrases = new BsonDocument[]
            {
                matchPhrase,
                bson_skipPhrase,
                bson_limitPhrase
            };

            var records = GetDynamicCollection(tableCode, periodId, referencePeriodId)
                         .Aggregate<BsonDocument>(dynamicTablePhrases, new AggregateOptions { AllowDiskUse = true });

            return records.ToList();
        }
        #endregion

        #region GetTableRows
        /// <summary>
        /// Turns one page from QueryTablePage into string arrays, one array per document. Cells
        /// follow the displayed fields sorted by Order, not the order of displayedFields: the list
        /// [5, 2] gives field 2 first, then field 5. Each array has displayedFields.Count slots, so
        /// an order the table lacks, or a repeated order, leaves trailing slots null.
        /// </summary>
        List<string[]> GetTableRows(TableViewModel table, FilterDefinition<BsonDocument> dataFilters, FilterModel filters, List<int> displayedFields, int periodId, int referencePeriodId)
        {
            var displayedFieldViewModels = table.Fields.OrderBy(field => field.Order).Where(field => displayedFields.Contains(field.Order)).ToList();
            var outputData = new List<string[]>();

            var data = QueryTablePage(table.Code, periodId, referencePeriodId, dataFilters, filters, displayedFields);

            // No data gives an empty list, not null.
            if (!CollectionHelpers.HasItems(data))
            {
                return outputData;
            }

            foreach (var bsonDocument in data)
            {
                string[] outputRow = new string[displayedFields.Count];
                int i = 0;

                foreach (var field in displayedFieldViewModels)
                {
                    // A document without the property for this order yields an empty string.
                    // Otherwise the value is formatted by the field's type and format, with
                    // DataFormats turned into a Value-to-Text map, or null when the field has
                    // none. A duplicate Value makes ToDictionary throw.
                    bool isFindOrderProperty = bsonDocument.TryGetValue($"{field.Order}", out BsonValue bsonValue);
                    outputRow[i] = isFindOrderProperty ?
                                    bsonValue.BsonToDisplayingString(field.DataType, field.DataFormat, field.DataFormats?.ToDictionary(_ => _.Value, _ => _.Text)) :
                                     string.Empty;
                    i++;
                }

                outputData.Add(outputRow);
            }

            return outputData;
        }

        #endregion

        #region BsonSerilizer tools
        /// <summary>
        /// Builds a complete {"$sort": {property: 1 or -1}} stage. The direction is -1 only for
        /// Descending and 1 otherwise, and the property has the same RowId fallback as
        /// BuildSortDefinition.
        /// </summary>
        public BsonDocument BuildSortDocument(string sortProperty, SortDirection sortDirection)
        {
            sortProperty = string.IsNullOrEmpty(sortProperty) ? DynamicTitles.RowId : sortProperty;
            var sortCondition = sortDirection == SortDirection.Descending ? -1 : 1;

            return new BsonDocument()
                 {
                        {
                            "$sort",
                            new BsonDocument
                            {
                                {
                                    sortProperty??string.Empty,  //column order
                                    sortCondition //1: -1
                                }
                            }
                        }
                 };
        }

        /// <summary>
        /// Same key and direction as BuildSortDocument, but returned as a bare element so it can be
        /// added to a larger sort document.
        /// </summary>
        public BsonElement BuildSortElement(string sortProperty, SortDirection sortDirection)
        {
            sortProperty = string.IsNullOrEmpty(sortProperty) ? DynamicTitles.RowId : sortProperty;
            var sortCondition = sortDirection == SortDirection.Descending ? -1 : 1;


            return new BsonElement(sortProperty ?? string.Empty, sortCondition);
        }

        /// <summary>
        /// A single-key stage named by GetDynamicPropertyValue(AggregationSingleCalculations.Limit)
        /// with the segment size as its value. GetDataSegment places it after the skip stage, so it
        /// caps the returned page, not the skipped rows.
        /// </summary>
        public BsonDocument BuildLimitElement(int segmentSize)
        {
            return new BsonDocument()
                {
                    {
                        GetDynamicPropertyValue(AggregationSingleCalculations.Limit), segmentSize
                    }
                };
        }

        /// <summary>
        /// Built the same way as the limit stage, with its count from CalculateSkipCount.
        /// </summary>
        public BsonDocument BuildSkipElement(int segmentNumber, int segmentSize)
        {
            return new BsonDocument()
                    {
                        {
                            GetDynamicPropertyValue(AggregationSingleCalculations.Skip), CalculateSkipCount(segmentNumber, segmentSize)
                        }
                     };
        }

        /// <summary>
        /// Turns a 1-based segment number into a count of rows to skip: segment 1 gives 0, and
        /// segment 4 of size 25 gives 75. Segment 0 would give -segmentSize, and the int product is
        /// not range-checked.
        /// </summary>
        private int CalculateSkipCount(int segmentNumber, int segmentSize)
        {
            if (segmentNumber == 1)
            {
                return 0;
            }

            return (segmentNumber - 1) * segmentSize;
        }

        /// <summary>
        /// Uses the same lowercased name as BuildPeriodIdFilter, so rows written with it match that
        /// filter.
        /// </summary>
        public BsonElement BuildPeriodIdElement(int periodId)
        {
            return new BsonElement(DynamicTitles.PeriodId.ToLower(), periodId);
        }

        /// <summary>
        /// With a DocumentId name of the form a.b this yields the element a: { b: documentId }.
        /// Only the first two dot-separated parts are used, and a name without a dot makes the [1]
        /// index throw.
        /// </summary>
        public BsonElement BuildDocumentIdElement(string documentId)
        {
            // the rows are found by the path transaction.documentid (RecordsExistInTable, RemoveDocumentData): the id is written under it, not as a dotted name
            return new BsonElement(DynamicTitles.DocumentId.Split('.')[0], new BsonDocument(DynamicTitles.DocumentId.Split('.')[1], documentId));
        }

        /// <summary>
        /// The state is stored as its integer value, not its name.
        /// </summary>
        public BsonElement BuildStateTypeElement(StateType state)
        {
            return new BsonElement(DynamicTitles.StateType, (int)state);
        }

        public BsonElement BuildTempElement(bool temp)
        {
            return new BsonElement(DynamicTitles.Temp, temp);
        }
        #endregion

        #region Fill Used Fields Values
        /// <summary>
        /// Resolves the value to write into the reference table's destination field, picking the
        /// source by CalculationValueType. It returns that value together with the IsRoleFieldFalse
        /// result. It returns null when the destination field is not in the table, when the source
        /// has no value or holds BSON null, and for any other CalculationValueType, which leaves
        /// isFind false.
        /// </summary>
        private Tuple<BsonValue, bool> GetDestinationValue(DestinationValueProperty valueProperty,
                                                     TableViewModel referenceTable,
                                                     BsonDocument simpleFields,
                                                     BsonDocument aggregaitonOutput,
                                                     BsonDocument linkedAccountOutput)
        {
            var field = referenceTable.Fields.FirstOrDefault(f => f.Order == valueProperty.DestinationField);
            if (field == null)
            {
                return null;
            }

            BsonValue fieldValue = BsonNull.Value;
            bool isFind = false;

            switch (valueProperty.CalculationValueType)
            {
                #region CalculationValueType.Field
                case CalculationValueType.Field:
                    {
                        isFind = simpleFields.TryGetValue(valueProperty.Value.ToString(), out fieldValue);
                        if (isFind && HasValueRange(valueProperty))
                        {
                            // The range is 1-based and inclusive: ValueFrom 3 and ValueTo 5 become
                            // Substring(2, 3), which is characters 3 to 5. The result is stored as
                            // a string whatever the source type was. A range past the end of the
                            // text throws ArgumentOutOfRangeException.
                            fieldValue = fieldValue.ToString().Substring(valueProperty.ValueFrom - 1,
                                                                         valueProperty.ValueTo - valueProperty.ValueFrom + 1);
                        }
                        break;
                    }
                #endregion

                #region CalculationValueType.DefinedValue
                case CalculationValueType.DefinedValue:
                    {
                        // The configured constant is converted to the destination field's type and
                        // format and counts as found without reading any source.
                        fieldValue = valueProperty.Value.CheckToBsonValue(field.DataType, field.DataFormat);
                        isFind = true;
                        break;
                    }
                #endregion

                #region CalculationValueType.LinkedTable

                case CalculationValueType.LinkedTable:
                case CalculationValueType.LinkedAccount:
                case CalculationValueType.LinkedTraceAccount:
                    {
                        // All three linked types read the linked output by the destination field's
                        // order, not by Value, and require that output to be non-null.
                        isFind = linkedAccountOutput != null && 
                                 linkedAccountOutput.TryGetValue($"{valueProperty.DestinationField}", out fieldValue);
                        break;
                    }

                #endregion

                #region CalculationValueType.InnerTable
                case CalculationValueType.InnerTable:
                    {
                        // Reads the aggregation output by Value and applies the same 1-based range
                        // as the Field case.
                        isFind = aggregaitonOutput != null && aggregaitonOutput.TryGetValue($"{valueProperty.Value}", out fieldValue);
                        if (isFind && HasValueRange(valueProperty))
                        {
                            fieldValue = fieldValue.ToString().Substring(valueProperty.ValueFrom - 1,
                                                                         valueProperty.ValueTo - valueProperty.ValueFrom + 1);
                        }
                        break;
                    }
                    #endregion
            }

            // A failed TryGetValue leaves fieldValue null, but isFind is then false. So only a
            // stored BSON null needs the explicit check.
            if (isFind && fieldValue != BsonNull.Value)
            {
                bool isRecordTemp = IsRoleFieldFalse(referenceTable, field, fieldValue);

                return new Tuple<BsonValue, bool>(fieldValue, isRecordTemp);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True only when the table's role has a temp field, this field is that temp field, and the
        /// value equals BSON false. Program tables use the ProcessTemp order, while Account and
        /// Report both use ReportTemp. Every other role returns false at once.
        /// </summary>
        private bool IsRoleFieldFalse(TableViewModel table, FieldViewModel field, BsonValue value)
        {
            List<DynamicTableRole> rolesHasTempField = new List<DynamicTableRole> { DynamicTableRole.Account,
                                                                                    DynamicTableRole.Program,
                                                                                    DynamicTableRole.Report};

            if (!rolesHasTempField.Contains(table.TableRole))
                return false;

            var tempOrder = table.TableRole == DynamicTableRole.Program ?
                            DynamicTablesSystemFieldOrder.ProcessTemp :
                            DynamicTablesSystemFieldOrder.ReportTemp;

            return field.Order == int.Parse(tempOrder) && value == new BsonBoolean(false);
        }

        #endregion

        #region Build dynamic equation to bson equation

        /// <summary>
        /// Compiles a phrase into one element named by the FieldId format of customField.Order.
        /// Whitespace is removed first, so the parser's positions count no spaces. With
        /// existingColumns {"[1]": 5, "[3]": 7}, "[1] * 2 + [3]" becomes the field-5 lookup
        /// multiplied by 2, then joined by '+' with the field-7 lookup.
        /// </summary>
        BsonElement BuildFormulaElement(string calculationPhrase, FieldViewModel customField, Dictionary<string, int> existingColumns)
        {
            calculationPhrase = Regex.Replace(calculationPhrase, @"\s+", string.Empty); //remove all white space
            calculationPhrase = Regex.Replace(calculationPhrase, @"True", "\"true\""); //replace True 

            var breakedEquations = ParseFormulaTokens(calculationPhrase, existingColumns);

            return ReduceFormulaToElement(breakedEquations.Item1, breakedEquations.Item2, customField);
        }

        /// <summary>
        /// Makes a single pass that fills an operand stack and an operator stack. Operands are
        /// numbers as decimals, lookup documents for column references, and finished
        /// subexpressions. An operator * or / is applied at once when a number or [ reference
        /// follows it, replacing the last operand with the result. An operator + or - waits on the
        /// stack. Characters that match no case, such as letters or quotes, are skipped.
        /// </summary>
        Tuple<Stack<char>, Stack<BsonValue>> ParseFormulaTokens(string calculationPhrase, Dictionary<string, int> existingColumns)
        {
            BsonValue bsonValue = null;

            Stack<char> operators = new Stack<char>();
            Stack<BsonValue> operands = new Stack<BsonValue>();

            for (int i = 0; i < calculationPhrase.Length;)
            {
                char ch = calculationPhrase[i];

                switch (ch)
                {
                    case CalculationParenthesisOpertors.OpenParenthesis:
                    case CalculationBasicOpertors.Plus:
                        {
                            operators.Push(ch);
                            i++;
                            break;
                        }
                    case CalculationBasicOpertors.Minus:
                        {
                            //e.g. "a + (-1 * b)"

                            if (i == 0 || calculationPhrase[i - 1] == CalculationParenthesisOpertors.OpenParenthesis)
                            {
                                // A minus at the start or right after ( is a sign: the following
                                // number is pushed negated, and i moves past the sign and its
                                // digits. Digits must follow the sign; for "-[1]", decimal.Parse
                                // throws FormatException.
                                int digitsCharsNumber;
                                decimal number = ParseNumber(calculationPhrase, i + 1, out digitsCharsNumber);
                                operands.Push(number * (-1));
                                i += digitsCharsNumber + 1;
                            }
                            else
                            {
                                operators.Push(ch);
                                i++;
                            }
                            break;
                        }
                    case char _ when char.IsDigit(ch):
                        {
                            // Reads the whole number, decimal point included, and moves past all
                            // its characters.
                            bsonValue = ParseNumber(calculationPhrase, i, out int digitsCharsNumber);
                            operands.Push(bsonValue);
                            i += digitsCharsNumber;
                            break;
                        }
                    case CalculationPunctuationOpertors.Bropen:
                        {
                            //e.g. "[1] : [2]"

                            bsonValue = ParseFieldReference(calculationPhrase, i, existingColumns, out int summationBracketCoundNumbers);
                            // Pushes the lookup for the bracketed column and skips the whole [..]
                            // token.
                            operands.Push(bsonValue);
                            i += summationBracketCoundNumbers;
                            break;
                        }
                    case CalculationParenthesisOpertors.CloseParenthesis:
                        {
                            //e.g. "([1] + 2)"

                            //a + (b):
                            //a -> operand:operands.Push
                            //+ -> operator:operators.Push
                            //b -> operand:operands.Push
                            //) -> CloseParenthesis

                            char charOperatator = operators.Pop();
                            // Pops operators down to the matching (, which is discarded.
                            // groupOperators ends up with the group's first operator on top, and
                            // groupOperands with its first operand on top. The fold therefore runs
                            // left to right: (1+2+3) builds 1+2, then adds 3.
                            Stack<char> groupOperators = new Stack<char>();
                            while (charOperatator != CalculationParenthesisOpertors.OpenParenthesis)
                            {
                                groupOperators.Push(charOperatator);
                                charOperatator = operators.Pop();
                            }
                            Stack<BsonValue> groupOperands = new Stack<BsonValue>();
                            // A group with n operators consumes n+1 operands, so this loop runs
                            // Count+1 times.
                            for (int k = groupOperators.Count; k >= 0; k--)
                            {
                                groupOperands.Push(operands.Pop());
                            }
                            bsonValue = groupOperands.Pop();
                            while (groupOperators.Count > 0)
                            {
                                bsonValue = BuildOperatorExpression(groupOperators.Pop(), bsonValue, groupOperands.Pop());
                            }
                            operands.Push(bsonValue);
                            i++;//skeep ')' character
                            break;
                        }

                    case CalculationBasicOpertors.Multiply:
                    case CalculationBasicOpertors.Divide:
                        {
                            // e.g "a * b" 
                            // e.g "a * 2" 
                            // e.g "a * (b + c)" 
                            // e.g "a * [2]"

                            #region  e.g "a * (b + c)" 
                            var nextChar = calculationPhrase[i + 1];
                            // Before a ( the operator is only stacked; it is applied during the
                            // final reduction, after ) has built the group. An operator at the
                            // very end of the phrase makes the i + 1 index throw.
                            if (nextChar == CalculationParenthesisOpertors.OpenParenthesis)
                            {
                                operators.Push(ch);
                                i++;
                                break;
                            }

                            #endregion

                            #region e.g "a * 2" 
                            if (char.IsDigit(nextChar))
                            {
                                var number = ParseNumber(calculationPhrase, i + 1, out int digitsLength);

                                // lastOperand is the value just before the operator, so in 2*3 the
                                // 2 is multiplied by 3 at once. Afterwards i moves past both the
                                // digits and the operator.
                                var lastOperand = operands.Pop();
                                operands.Push(ch == CalculationBasicOpertors.Multiply ?
                                                    MultiplyExpression(lastOperand, number) :
                                                    DivideExpression(lastOperand, number));
                                i += digitsLength;
                                i++;//skip operator
                            }
                            #endregion

                            #region e.g "a * [2]"
                            else if (nextChar == CalculationPunctuationOpertors.Bropen)
                            {
                                bsonValue = ParseFieldReference(calculationPhrase, i + 1, existingColumns, out int summationBracketCoundNumbers);

                                var lastOperand = operands.Pop();

                                operands.Push(ch == CalculationBasicOpertors.Multiply ?
                                                  MultiplyExpression(lastOperand, bsonValue) :
                                                  DivideExpression(lastOperand, bsonValue));
                                // Skips both the operator and the whole [..] token.
                                i += summationBracketCoundNumbers + 1;
                            }
                            else
                            {
                                // Any other following character, such as -, leaves the operator
                                // for the final reduction.
                                operators.Push(ch);
                                i++;
                            }
                            #endregion

                            break;
                        }
                    default:
                        {
                            i++;
                            break;
                        }
                }
            }

            return new Tuple<Stack<char>, Stack<BsonValue>>(operators, operands);
        }

        /// <summary>
        /// Takes the text from the [ position, cuts it just after its first ], and looks up that
        /// token, brackets included, in existingColumns. A token missing from the map throws
        /// KeyNotFoundException. The out value is the token length, so the caller can skip the
        /// token. The result is a single-key document named by
        /// GetDynamicPropertyValue(OperatorMongodb.GetFieldValue). Its arguments are the "$" path
        /// from the FieldId format with the mapped order, and 0.
        /// </summary>
        BsonValue ParseFieldReference(string calculationPhrase, int iterator, Dictionary<string, int> existingColumns, out int bracOpenIndex)
        {
            string str = calculationPhrase.Substring(iterator);
            if (str.IndexOf(CalculationPunctuationOpertors.Brclose) < str.Length - 1)
            {
                str = str.Remove(str.IndexOf(CalculationPunctuationOpertors.Brclose) + 1);
            }
            var orderValue = existingColumns[str];

            bracOpenIndex = str.Length;

            return new BsonDocument()
                {
                    {
                        GetDynamicPropertyValue(OperatorMongodb.GetFieldValue),
                        new BsonArray
                            {
                                {
                                    $"${string.Format(FormatConstants.FieldId, orderValue)}"
                                },
                                {0}
                            }
                    }
                };
        }

        /// <summary>
        /// Reverses both stacks so the first operand and operator are on top, then folds left to
        /// right. For [20]+[2]-[3], '+' joins [20] and [2], then '-' joins that result with [3],
        /// always passing the earlier operand first. A leftover ( is skipped without consuming
        /// operands.
        /// </summary>
        BsonElement ReduceFormulaToElement(Stack<char> operators, Stack<BsonValue> operands, FieldViewModel customField)
        {
            // e.g "[20]+[2]-[3]"

            #region reverse operators and opernads

            Stack<char> rotatedOperators = new Stack<char>();
            Stack<BsonValue> rotatedOpernads = new Stack<BsonValue>();

            while (operators.Count > 0)
                rotatedOperators.Push(operators.Pop());

            while (operands.Count > 0)
                rotatedOpernads.Push(operands.Pop());

            #endregion

            operators = null;
            operands = null;

            BsonValue lastExpression;
            while (rotatedOperators.Count > 0)
            {
                char beforeOperator = rotatedOperators.Pop();
                switch (beforeOperator)
                {
                    case CalculationParenthesisOpertors.OpenParenthesis: break;
                    default:
                        {
                            BsonValue item = rotatedOpernads.Pop();
                            BsonValue beforeOpernad = rotatedOpernads.Pop();
                            rotatedOpernads.Push(BuildOperatorExpression(beforeOperator, item, beforeOpernad));
                            break;
                        }
                }
            }


            // Number and Numeric fields, and Money fields whose format matches
            // AcceptableMoneyFormat, get the expression wrapped in a single-argument Sum document.
            // Other types keep the bare expression.
            if (customField.DataType == TableEnums.DataType.Number || customField.DataType == TableEnums.DataType.Numeric
              || (customField.DataType == TableEnums.DataType.Money && Regex.IsMatch(customField.DataFormat, DynamicTablesPatterns.AcceptableMoneyFormat)))
            {
                var poperationResult = new BsonDocument();

                poperationResult.Add($"${AggregationMultipleCalculations.Sum}", rotatedOpernads.Pop());
                lastExpression = poperationResult;
            }
            else
            {
                lastExpression = rotatedOpernads.Pop();
            }

            // String fields wrap the expression in the substring operator with start 0 and length
            // -1.
            if (customField.DataType == TableEnums.DataType.String)
            {
                var stringResult = new BsonDocument();

                stringResult.Add(GetDynamicPropertyValue(OperatorMongodb.SubString), new BsonArray { lastExpression, 0, -1 });

                return new BsonElement($"{string.Format(FormatConstants.FieldId, customField.Order)}", stringResult);
            }

            return new BsonElement($"{string.Format(FormatConstants.FieldId, customField.Order)}", lastExpression);
        }

        /// <summary>
        /// Reads digits and dots from iterator onward, and digitsLength is the number of characters
        /// read so the caller can skip them. For example, "12.5+3" read from 0 gives 12.5 with
        /// length 4. An empty run or a run like "1.2.3" makes decimal.Parse throw FormatException.
        /// </summary>
        decimal ParseNumber(string exp, int iterator, out int digitsLength)
        {
            string exp2 = exp.Substring(iterator);
            int j = 0;
            string currentOrder = string.Empty;

            digitsLength = 0;

            while (j < exp2.Length && (char.IsDigit(exp2[j]) || exp2[j] == '.'))
            {
                currentOrder += exp2[j] + "";
                j++;
            }

            digitsLength = currentOrder.Length;

            return decimal.Parse(currentOrder);
        }

        /// <summary>
        /// Builds {"$&lt;Sum name&gt;": [first, last]}, adding the $ prefix to the
        /// AggregationMultipleCalculations.Sum name.
        /// </summary>
        BsonDocument BuildSumExpression(BsonValue firstItem, BsonValue lastItem)
        {
            #region calc Sum 

            BsonDocument sumPoperatorPhrase = new BsonDocument();
            sumPoperatorPhrase.Add($"${AggregationMultipleCalculations.Sum}", new BsonArray { firstItem, lastItem, });

            #endregion
            return sumPoperatorPhrase;
        }

        /// <summary>
        /// Builds {"$subtract": [first, last]}, which yields first minus last.
        /// </summary>
        BsonDocument BuildDifferenceExpression(BsonValue firstItem, BsonValue lastItem)
        {
            BsonDocument sumPoperatorPhrase = new BsonDocument();
            sumPoperatorPhrase.Add("$subtract", new BsonArray { firstItem, lastItem, });

            return sumPoperatorPhrase;
        }

        #endregion
    }
}
