/*
 * Validates condition expressions written in a small bracketed language over table columns and
 * turns them into MongoDB queries. GetConditionsNearPharse walks the text and uses the
 * ConditionPatterns regexes to cut out each bracketed condition. It keeps a skeleton made only of
 * parentheses, & and |, with one key standing in for each condition. Validation checks every
 * condition's left column, its operator and its right side against the static lookup tables and
 * the supplied column lists. Translation builds one filter per condition, then folds them along
 * the skeleton with two stacks, so the filter list must stay in the same order as the conditions
 * were parsed.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.CommonResource.Enums.TableEnums;
using Domino.CommonResource.Patterns;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using MongoDB.Bson;

using MongoDB.Driver;


using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Holds no instance state; every method works only on its arguments and the static read-only
    /// tables, so one instance can serve many calls. Checks such as IsValidText, IsValidNumber,
    /// IsValidIntNumber and the base date check come from Translator.
    /// </summary>
    public class ConditionTranslator : Translator, IConditionTranslator
    {

        #region Fields And Constructors
        public ConditionTranslator()
        {
        }


        /// <summary>
        /// For each left-side column data type, lists the kinds of right-side phrase a condition
        /// may use, where the kind is read from the marker inside the right side by
        /// GetRightSidePhraseType. A data type with no entry here skips the kind check in
        /// ValidateRightPhraseType. For example, a Bool column accepts only another column
        /// reference or a plain value, and never a list or a date literal.
        /// </summary>
        private static readonly Dictionary<DataType, List<DocumentConditionalPhraseType>> AllowedRightPhraseBasedOnDataType =
           new Dictionary<DataType, List<DocumentConditionalPhraseType>>
           {
                    {DataType.Date,new List<DocumentConditionalPhraseType>{ DocumentConditionalPhraseType.Date,DocumentConditionalPhraseType.SelfColumns,DocumentConditionalPhraseType.List,DocumentConditionalPhraseType.SelfTableList,DocumentConditionalPhraseType.ChildTablesCellList,DocumentConditionalPhraseType.String}},
                    {DataType.List,new List<DocumentConditionalPhraseType>{ DocumentConditionalPhraseType.Text, DocumentConditionalPhraseType.List, DocumentConditionalPhraseType.SelfColumns, DocumentConditionalPhraseType.SelfTableList, DocumentConditionalPhraseType.ChildTablesCellList, DocumentConditionalPhraseType.String, DocumentConditionalPhraseType.Enum}},
                    {DataType.Bool,new List<DocumentConditionalPhraseType>{ DocumentConditionalPhraseType.SelfTableList, DocumentConditionalPhraseType.ChildTablesCellList, DocumentConditionalPhraseType.String}},
                    {DataType.Numeric,new List<DocumentConditionalPhraseType>{DocumentConditionalPhraseType.Numeric, DocumentConditionalPhraseType.Int, DocumentConditionalPhraseType.SelfColumns, DocumentConditionalPhraseType.SelfTableList, DocumentConditionalPhraseType.ChildTablesCellList, DocumentConditionalPhraseType.String, DocumentConditionalPhraseType.Formula}},
                    {DataType.Int,new List<DocumentConditionalPhraseType>{DocumentConditionalPhraseType.Int, DocumentConditionalPhraseType.SelfColumns, DocumentConditionalPhraseType.List, DocumentConditionalPhraseType.SelfTableList, DocumentConditionalPhraseType.ChildTablesCellList, DocumentConditionalPhraseType.String, DocumentConditionalPhraseType.Formula}},
                    {DataType.Money,new List<DocumentConditionalPhraseType>{DocumentConditionalPhraseType.Money, DocumentConditionalPhraseType.SelfColumns, DocumentConditionalPhraseType.SelfTableList, DocumentConditionalPhraseType.ChildTablesCellList, DocumentConditionalPhraseType.String, DocumentConditionalPhraseType.Formula}},
                    {DataType.String,new List<DocumentConditionalPhraseType>{DocumentConditionalPhraseType.Text, DocumentConditionalPhraseType.List, DocumentConditionalPhraseType.SelfColumns, DocumentConditionalPhraseType.Regex, DocumentConditionalPhraseType.SelfTableList, DocumentConditionalPhraseType.ChildTablesCellList, DocumentConditionalPhraseType.String, DocumentConditionalPhraseType.LikePattern}},
           };

        /// <summary>
        /// For each left-side column data type, lists the operators allowed with it;
        /// ValidatePhrasesCombination rejects any other operator. Only String columns allow the
        /// regex operators (match, like, notlike). Only Bool columns allow IsTrue and IsFalse.
        /// Numeric and Money columns do not allow in and notin.
        /// </summary>
        private static readonly Dictionary<DataType, List<DynamicConditionalOperator>> AllowedOperatorsBasedOnLeftPhraseDataType =
           new Dictionary<DataType, List<DynamicConditionalOperator>>
           {
                 {DataType.Bool,new List<DynamicConditionalOperator>{DynamicConditionalOperator.IsTrue,DynamicConditionalOperator.IsFalse,DynamicConditionalOperator.IsNull,DynamicConditionalOperator.IsNotNull,DynamicConditionalOperator.Equal} },
                 {DataType.Date,new List<DynamicConditionalOperator>{DynamicConditionalOperator.IsNull,DynamicConditionalOperator.IsNotNull,DynamicConditionalOperator.Equal,DynamicConditionalOperator.NotEqual,DynamicConditionalOperator.GreatThan,DynamicConditionalOperator.GreaterThanAndEqual,DynamicConditionalOperator.LessThan,DynamicConditionalOperator.LessThanAndEqual,DynamicConditionalOperator.IncludeList,DynamicConditionalOperator.NotIncludeList} },
                 {DataType.Numeric,new List<DynamicConditionalOperator>{DynamicConditionalOperator.IsNull,DynamicConditionalOperator.IsNotNull,DynamicConditionalOperator.Equal,DynamicConditionalOperator.NotEqual,DynamicConditionalOperator.GreatThan,DynamicConditionalOperator.GreaterThanAndEqual,DynamicConditionalOperator.LessThan,DynamicConditionalOperator.LessThanAndEqual} },
                 {DataType.Int,new List<DynamicConditionalOperator>{DynamicConditionalOperator.IsNull,DynamicConditionalOperator.IsNotNull,DynamicConditionalOperator.Equal,DynamicConditionalOperator.NotEqual,DynamicConditionalOperator.GreatThan,DynamicConditionalOperator.GreaterThanAndEqual,DynamicConditionalOperator.LessThan,DynamicConditionalOperator.LessThanAndEqual,DynamicConditionalOperator.IncludeList,DynamicConditionalOperator.NotIncludeList}  },
                 {DataType.Money,new List<DynamicConditionalOperator>{DynamicConditionalOperator.IsNull,DynamicConditionalOperator.IsNotNull,DynamicConditionalOperator.Equal,DynamicConditionalOperator.NotEqual,DynamicConditionalOperator.GreatThan,DynamicConditionalOperator.GreaterThanAndEqual,DynamicConditionalOperator.LessThan,DynamicConditionalOperator.LessThanAndEqual}  },
                 {DataType.List,new List<DynamicConditionalOperator>{DynamicConditionalOperator.IsNull,DynamicConditionalOperator.IsNotNull,DynamicConditionalOperator.Equal,DynamicConditionalOperator.NotEqual,DynamicConditionalOperator.IncludeString,DynamicConditionalOperator.IncludeList,DynamicConditionalOperator.NotIncludeList}},
                 {DataType.String,new List<DynamicConditionalOperator>{DynamicConditionalOperator.IsNull,
                                                                       DynamicConditionalOperator.IsNotNull,
                                                                       DynamicConditionalOperator.Equal,
                                                                       DynamicConditionalOperator.NotEqual,
                                                                       DynamicConditionalOperator.GreatThan,
                                                                       DynamicConditionalOperator.GreaterThanAndEqual,
                                                                       DynamicConditionalOperator.LessThan,
                                                                       DynamicConditionalOperator.LessThanAndEqual,
                                                                       DynamicConditionalOperator.IncludeString,
                                                                       DynamicConditionalOperator.IncludeRegex,
                                                                       DynamicConditionalOperator.IncludeList,
                                                                       DynamicConditionalOperator.NotIncludeList,
                                                                       DynamicConditionalOperator.IncludeListRegex,DynamicConditionalOperator.NotIncludeListRegex}  }
           };

        /// <summary>
        /// Operators that must have no right side. They are the only ones for which
        /// ValidateNullCheckPhrase demands an empty right side, and for which IsValidRightPhrase
        /// skips every right-side type check.
        /// </summary>
        private static readonly List<DynamicConditionalOperator> NullCheckOperators = new List<DynamicConditionalOperator> {
            DynamicConditionalOperator.IsFalse,
            DynamicConditionalOperator.IsTrue,
            DynamicConditionalOperator.IsNull,
            DynamicConditionalOperator.IsNotNull
        };

        #endregion
        #region Public Methods

        /// <summary>
        /// This method checks whether the condition phrase is correct Logical formula
        /// phrase format sample (([2] > '2' & ([2] < '123' | [6] > '512' )) | [555] LIKE '%abc%') -- correct format
        /// phrase format sample2 ((2 > '2' & ([2] < '123' | [6] > '512' )) | [555] LIKE '%abc%') -- incorrect format
        ///  phrase format sample3 (2 > '2' & ([2] < '123' | [6] > '512' )) | [555] LIKE '%abc%' ) -- incorrect format
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public override bool IsValidExpression(string expression)
        {
            // Only checks the overall shape of the expression against the aggregation pattern.
            // Column existence and the type of each operand are checked by the overload that takes
            // field lists.
            return RegexHandler.IsMatch(expression, ConditionPatterns.ConditionAggregationPhrase, true);
        }

        /// <summary>
        /// This method validates gregorian date format
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public override bool IsValidGregorianDate(string expression)
        {
            // The trimmed value is also what the length check and the base validation see, so
            // surrounding spaces do not make a date invalid.
            expression = expression.Trim();

            // Only two shapes are accepted: eight compact digits or a ten-character form with
            // separators. Any other length fails before parsing is tried.
            if (expression.Length != 8 && expression.Length != 10)
            {
                return false;
            }

            var convertedDate = expression;
            // The compact form is rewritten with dashes so the base check sees one layout; for
            // example yyyyMMdd becomes yyyy-MM-dd. A ten-character value is passed through
            // unchanged.
            if (expression.Length == 8)
            {
                convertedDate = expression.Substring(0, 4) + "-" + expression.Substring(4, 2) + "-" + expression.Substring(6, 2);
            }

            return base.IsValidGregorianDate(convertedDate);
        }


        /// <summary>
        /// This method validates persian date format
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public override bool IsValidPersainDate(string expression)
        {
            // The length test runs first, so the pattern match is skipped for values that are too
            // short or too long. Unlike the Gregorian check, the value is not trimmed here.
            return ((expression.Length == 8 || expression.Length == 10) && (RegexHandler.IsMatch(expression, ConditionPatterns.PersianDatePattern, false)));
        }

        /// <summary>
        /// This method validates money format
        /// </summary>
        protected override bool IsValidPrice(string expression)
        {
            // Money values are checked with the general number pattern, so the same rule applies
            // to every money right side that reaches this override.
            return RegexHandler.IsMatch(expression, GeneralPatterns.NumberPattern, false);
        }


        /// <summary>
        /// This method validates formula format
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        protected override bool IsValidFormula(string expression)
        {
            // Delegates formula syntax checks to FormulaValidator; this is used when a right side
            // is marked as a formula.
            return FormulaValidator.IsValidFormulaForDynamicItems(expression);
        }

        private bool PriceOrIntegerNumber(string number, string dataFormat)
        {
            // The column's data format decides how strict a money value is. If the format matches
            // DecimalMoneyFormat, any value passing IsValidPrice is accepted. Otherwise only
            // values matching the integer pattern pass, so a decimal amount is rejected for a
            // format without decimals.
            return RegexHandler.IsMatch(dataFormat, DynamicTablesPatterns.DecimalMoneyFormat, false) ? IsValidPrice(number)
                : RegexHandler.IsMatch(number, GeneralPatterns.IntNumberPattern, false);
        }
        #endregion

        /// <summary>
        /// The method splits the expression into its conditions and validates each of them
        /// against the left side columns and the right side columns.
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="leftSideFields">available dynamic table columns</param>
        /// <param name="rightSideFields">all availble dynamic tables columns as double dimension list second for children</param>
        /// <returns></returns>
        public ErrorMessage IsValidExpression(string expression, List<FieldViewModel> leftSideFields, params List<FieldViewModel>[] rightSideFields)
        {

            // An empty or null expression counts as valid and yields no error, so a table with no
            // condition is not rejected.
            if (string.IsNullOrEmpty(expression))
            {
                return null;
            }

            string singleConditionPhrase;
            // Parsing cuts the expression into one key/value pair per bracketed condition, in the
            // order they appear in the text. The aggregation skeleton written to the out parameter
            // is not used here.
            var conditionsNear = GetConditionsNearPharse(expression, out singleConditionPhrase);

            // A null list means some condition starting with '[' matched none of the known
            // condition patterns, so the whole expression is reported as malformed instead of
            // naming one condition.
            if (conditionsNear == null)
            {
                return new ErrorMessage()
                {
                    Code = ErrorCodes.DocumentConditionNotCorrect
                };
            }


            // The counter is 1-based and counts parsed conditions, not characters. The first
            // failing condition stops the loop, so at most one error is returned and its position
            // is attached under RowNumberOfCondition.
            var index = 0;
            foreach (var item in conditionsNear)
            {
                index++;
                // Each condition is checked on its own against the left-side columns and the
                // right-side column lists. The & and | structure plays no part in validation.
                var error = IsValidPharse(item.Value, leftSideFields, rightSideFields);
                if (error != null)
                {
                    // The error object comes from the condition check and already carries its own
                    // code. The position is added to its existing KeyValues collection so a
                    // message can name the failing condition.
                    error.KeyValues.Add(new KeyValuePair
                    {
                        Key = DictionaryItemPlaceHolders.RowNumberOfCondition,
                        Value = index.ToString()
                    });

                    return error;
                }
            }

            return null;
        }

        /// <summary>
        /// The method returns formatted aggration phrase from original
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public string GetAggregationPhrase(string expression)
        {
            var finalCollection = string.Empty;

            // Walks the expression left to right. Parentheses and the & and | operators are copied
            // as they are. Each condition starting at '[' is replaced by its key from
            // GetColumnIndexInNearPhrase. Any other character outside a condition, such as a
            // space, is dropped.
            for (var i = 0; i < expression.Length; i++)
            {
                if (expression[i] == '(' || expression[i] == ')' || expression[i] == '|' || expression[i] == '&')
                {
                    finalCollection += expression[i];
                    continue;
                }


                if (expression[i] == '[')
                {
                    string concatCollection;
                    // The helper returns the index of the last character of the matched condition.
                    // Setting i to it lets the loop's own increment land on the first character
                    // after the condition. For a ten-character condition starting at index 3,
                    // counter is 12 and scanning resumes at 13.
                    var counter = GetColumnIndexInNearPhrase(expression, i, out concatCollection);
                    // When no pattern matches, the key is empty and the returned index equals i.
                    // Only the '[' is skipped, and the following characters are scanned as
                    // ordinary text; this method does not fail the way the validating parser does.
                    if (!string.IsNullOrEmpty(concatCollection))
                    {
                        finalCollection += concatCollection;
                    }
                    i = counter;
                }
            }
            return finalCollection;
        }

        /// <summary>
        /// checks whehter the pattern is contains valid aggergation condition
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public bool IsValidAggregation(string expression)
        {
            // Checks the skeleton form of the expression, as produced by GetAggregationPhrase,
            // against its own pattern instead of the full condition text.
            return RegexHandler.IsMatch(expression, ConditionPatterns.ConditionAggregation, true);
        }

        /// <summary>
        /// THe method gets original expression and turns it to key value of conditions
        /// Phrase sample = ((2 > '2' & ([2] < '123' | [6] > '512' & [7] >('1200+33*2' / col3)  )) | [555] LIKE '%abc%' )
        /// returns 3 key value:
        /// KEY= 2  value=COL2 > '2'
        /// KEY= 555  value=COL555 LIKE '%abc%'
        /// KEY= 6  value= COl6 > '512'
        /// KEY= 7  value= COl6 > '1200+33*2 / col3'
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="convertedExpression"></param>
        /// <returns></returns>
        private List<KeyValuePair> GetConditionsNearPharse(string expression, out string convertedExpression)
        {

            // Builds two outputs in one pass: the list of conditions and a skeleton string of
            // parentheses, operators and keys. The combining methods later rely on the skeleton
            // holding the keys in the same order as the list.
            var result = new List<KeyValuePair>();
            convertedExpression = string.Empty;

            for (var i = 0; i < expression.Length; i++)
            {
                // Grouping and logical operator characters are copied into the skeleton. Every
                // other character outside a condition is ignored.
                if (expression[i] == '(' || expression[i] == ')' || expression[i] == '|' || expression[i] == '&')
                {
                    convertedExpression += expression[i];
                    continue;
                }


                if (expression[i] == '[')
                {
                    KeyValuePair pair;
                    // Returns the index of the last character of the condition just matched, or
                    // the unchanged start index when nothing matched. In that case the out pair is
                    // null.
                    var counter = GetColumnIndexInPharse(expression, i, out pair);
                    // A single unrecognised condition makes the whole parse fail with null.
                    // Callers treat null as a malformed expression instead of getting a partial
                    // list.
                    if (pair == null)
                    {
                        return null;
                    }
                    // Only the key goes into the skeleton. The operator and right side are kept in
                    // the pair's value and reach the translators through the list.
                    convertedExpression += pair.Key;
                    result.Add(pair);
                    // Jumps to the condition's last character so the for-loop increment moves past
                    // it; characters inside a condition are never read as grouping or operator
                    // symbols.
                    i = counter;
                    continue;
                }
            }

            return result;
        }

        /// <summary>
        /// returns index of  column
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="charIndex"></param>
        /// <param name="keyValuePair"></param>
        private int GetColumnIndexInPharse(string expression, int charIndex, out KeyValuePair keyValuePair)
        {

            // The pair is created up front so the success path can fill it in. It is replaced by
            // null only when no pattern matches.
            keyValuePair = new KeyValuePair();

            // Matching runs on the rest of the expression from the '[' onward, so each pattern is
            // tried against text that starts at this condition.
            var substring = expression.Substring(charIndex);
            string singlePharse;
            // The patterns are tried in a fixed order, and the first one that matches decides how
            // much text belongs to this condition. Reordering these branches can change where a
            // condition is judged to end.
            if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactOneSidePharse, true))
            {
                singlePharse = RegexHandler.FindMatch(substring, ConditionPatterns.ExactOneSidePharse, true);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase1, true))
            {
                var temp = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase1, true);
                // For this pattern the match can run past the condition. It is cut just after the
                // first occurrence of the two-character sequence quote plus closing parenthesis,
                // keeping one further character. IndexOf plus 3 is the length up to and including
                // that character.
                singlePharse = temp.Substring(0, temp.IndexOf("\')", StringComparison.Ordinal) + 3);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase2, true))
            {
                singlePharse = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase2, true);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase3, true))
            {
                singlePharse = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase3, true);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase4, true))
            {
                var temp = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase4, true);
                singlePharse = temp.Substring(0, temp.IndexOf("\')", StringComparison.Ordinal) + 3);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase5, true))
            {
                singlePharse = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase5, true);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase6, true))
            {
                singlePharse = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase6, true);
            }
            else
            {
                // No pattern fits, so the pair is nulled to signal failure and the index is
                // returned unchanged. GetConditionsNearPharse then aborts with null.
                keyValuePair = null;
                return charIndex;
            }

            // The key is the condition text from '[' up to the first quote-bracket marker, and the
            // value is the rest of the condition. The returned index is the position of the
            // condition's last character in the full expression.
            keyValuePair.Key = GetFirstHalfOfCondition(singlePharse);
            keyValuePair.Value = GetReminderOfCondition(singlePharse);
            return charIndex + singlePharse.Length - 1;
        }

        private string GetFirstHalfOfCondition(string condition)
        {
            // Drops anything before the first '[' and cuts at the first quote-bracket marker. What
            // remains, trimmed, is the key used in the aggregation skeleton.
            var colRemovedCondition = condition.Substring(condition.IndexOf("[", System.StringComparison.OrdinalIgnoreCase));
            return colRemovedCondition.Remove(colRemovedCondition.IndexOf("\']", StringComparison.Ordinal)).Trim();
        }

        private string GetReminderOfCondition(string condition)
        {
            // Starts one character after the first quote-bracket marker and removes from the last
            // single quote to the end. It returns the trimmed middle of the condition, which
            // IsValidPharse and GetConditionSets later split into left side, operator and right
            // side.
            var colRemovedCondition = condition.Substring(condition.IndexOf("\']", System.StringComparison.Ordinal) + 1);
            return colRemovedCondition.Remove(colRemovedCondition.LastIndexOf("\'", StringComparison.Ordinal)).Trim();
        }



        /// <summary>
        /// Matches conditions the same way as GetColumnIndexInPharse but returns only the key as a
        /// string. On failure it returns an empty key instead of a null marker, so callers cannot
        /// tell a failed match from an empty one by the key alone.
        /// </summary>
        private int GetColumnIndexInNearPhrase(string expression, int charIndex, out string condition)
        {

            condition = string.Empty;

            var substring = expression.Substring(charIndex);
            string singlePharse;
            if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactOneSidePharse, true))
            {
                singlePharse = RegexHandler.FindMatch(substring, ConditionPatterns.ExactOneSidePharse, true);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase1, true))
            {
                var temp = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase1, true);
                singlePharse = temp.Substring(0, temp.IndexOf("\')", StringComparison.Ordinal) + 3);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase2, true))
            {
                singlePharse = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase2, true);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase3, true))
            {
                singlePharse = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase3, true);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase4, true))
            {
                var temp = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase4, true);
                singlePharse = temp.Substring(0, temp.IndexOf("\')", StringComparison.Ordinal) + 3);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase5, true))
            {
                singlePharse = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase5, true);
            }
            else if (RegexHandler.IsMatch(substring, ConditionPatterns.ExactTwoSidePhrase6, true))
            {
                singlePharse = RegexHandler.FindMatch(substring, ConditionPatterns.ExactTwoSidePhrase6, true);
            }
            else
            {
                // The condition out value stays empty and the index is unchanged, so the caller
                // advances by one character only.
                return charIndex;
            }

            // Only the key half of the condition is kept; the operator and right side are not
            // needed for the aggregation skeleton.
            condition = GetFirstHalfOfCondition(singlePharse);
            return charIndex + singlePharse.Length - 1;
        }

        private string GetPharseByRegexPattern(string expression)
        {
            // Returns the first match of the table-phrase pattern in the condition, which
            // IsValidPharse and GetConditionSets treat as the left-side column reference.
            return RegexHandler.FindMatch(expression, ConditionPatterns.ExactTablePhrase, true);
        }
        private string GetConditionalOperatorSegment(string expression, string phrase)
        {
            // Starts at the first occurrence of the operator text and then removes every
            // occurrence of it. What is left is the right side, including its marker and brackets.
            return expression.Substring(expression.IndexOf(phrase, StringComparison.Ordinal)).Replace(phrase, string.Empty);
        }

        private DynamicConditionalOperator GetPhraseConditionalOperator(string expression, out string conditionalOprtatorPhrase)
        {
            conditionalOprtatorPhrase = string.Empty;
            // The operator sits after the first quote-bracket marker. The two characters of that
            // marker are skipped, and the text is then cut at the next single quote, where the
            // right side begins, when there is one.
            var conditionalOperatorSegment = expression.Substring(expression.IndexOf("\']", StringComparison.Ordinal) + 2);
            //cut reminder rightSide
            conditionalOperatorSegment = conditionalOperatorSegment.Contains("\'") ? conditionalOperatorSegment.Remove(conditionalOperatorSegment.IndexOf("\'", StringComparison.Ordinal)) : conditionalOperatorSegment;
            // The raw, untrimmed segment is handed back so GetConditionalOperatorSegment can
            // remove exactly that text from the condition.
            conditionalOprtatorPhrase = conditionalOperatorSegment;
            // Matching is case-insensitive and ignores surrounding spaces, so " IN " maps the same
            // as "in". Word operators must be written without inner spaces, as in "isnotnull" and
            // "notin".
            switch (conditionalOperatorSegment.ToLower().Trim())
            {
                case "=":
                    return DynamicConditionalOperator.Equal;
                case ">":
                    return DynamicConditionalOperator.GreatThan;
                case "<":
                    return DynamicConditionalOperator.LessThan;
                case "<>":
                    return DynamicConditionalOperator.NotEqual;
                case ">=":
                    return DynamicConditionalOperator.GreaterThanAndEqual;
                case "<=":
                    return DynamicConditionalOperator.LessThanAndEqual;
                case "isnull":
                    return DynamicConditionalOperator.IsNull;
                case "isnotnull":
                    return DynamicConditionalOperator.IsNotNull;
                case "istrue":
                    return DynamicConditionalOperator.IsTrue;
                case "isempty":
                    // The keyword isempty maps to IsFalse, so it ends up as an equality test
                    // against boolean false, not a test for a missing value.
                    return DynamicConditionalOperator.IsFalse;
                case "contain":
                    return DynamicConditionalOperator.IncludeString;
                case "in":
                    return DynamicConditionalOperator.IncludeList;
                case "notin":
                    return DynamicConditionalOperator.NotIncludeList;
                case "match":
                    return DynamicConditionalOperator.IncludeRegex;
                case "like":
                    // The keywords like and notlike map to the list-regex operators. Validation
                    // allows these only for String columns, and they are translated through the
                    // search-pattern helpers.
                    return DynamicConditionalOperator.IncludeListRegex;
                case "notlike":
                    return DynamicConditionalOperator.NotIncludeListRegex;
                default:
                    // Any unknown keyword yields Undefined. No data type lists Undefined among its
                    // allowed operators, so validation rejects it.
                    return DynamicConditionalOperator.Undefined;
            }
        }

        private DocumentConditionalPhraseType GetRightSidePhraseType(string expression)
        {
            // An empty right side has no marker, which only the null-check operators allow.
            if (string.IsNullOrEmpty(expression))
            {
                return DocumentConditionalPhraseType.Undefined;
            }

            var startOfRightSidePhrase = expression.Substring(expression.IndexOf("\'", StringComparison.Ordinal) + 1);
            // The marker is the text between the first single quote and the next quote-bracket
            // marker, lowercased and trimmed. It names the kind of value or column reference that
            // follows.
            var phrase = startOfRightSidePhrase.Remove(startOfRightSidePhrase.IndexOf("\']", StringComparison.Ordinal)).ToLower().Trim();
            switch (phrase)
            {
                case "int":
                    return DocumentConditionalPhraseType.Int;
                case "text":
                    return DocumentConditionalPhraseType.Text;
                case "decimal":
                    return DocumentConditionalPhraseType.Numeric;
                case "money":
                    return DocumentConditionalPhraseType.Money;
                case "formula":
                    return DocumentConditionalPhraseType.Formula;
                case "date":
                    return DocumentConditionalPhraseType.Date;
                case "table":
                    return DocumentConditionalPhraseType.SelfColumns;
                // All four list markers map to one List kind. The element type used to check and
                // convert the items comes from the left column's data type, not from the marker.
                case "listint":
                case "listtext":
                case "listenum":
                case "listdate":
                    return DocumentConditionalPhraseType.List;
                case "pattern":
                    return DocumentConditionalPhraseType.Regex;
                case "selfcolumns":
                    return DocumentConditionalPhraseType.SelfTableList;
                case "childtablecolumn":
                    return DocumentConditionalPhraseType.ChildTablesCellList;
                // The marker value means a plain literal whose meaning depends on the left
                // column's type. It is checked by ValidateValuePhrase and converted by
                // TranslateRightPhraseToMongoValue.
                case "value":
                    return DocumentConditionalPhraseType.String;
                case "likepattern":
                    return DocumentConditionalPhraseType.LikePattern;
                case "enum":
                    return DocumentConditionalPhraseType.Enum;
                default:
                    // An unrecognised marker becomes Undefined. ValidateRightPhraseType reports it
                    // as RightSideFormatNotCorrect once the allowed-kind check has passed.
                    return DocumentConditionalPhraseType.Undefined;
            }
        }

        private ErrorMessage IsValidPharse(string pharse, List<FieldViewModel> leftSideFields, List<FieldViewModel>[] rightSideFields)
        {
            // The condition is split into three parts: the left column reference by regex, the
            // operator from the text after the first quote-bracket marker, and the right side as
            // what follows the operator text.
            var leftSidePhrase = GetPharseByRegexPattern(pharse);
            var conditionalOperator = GetPhraseConditionalOperator(pharse, out string conditionalOperatorPhrase);
            var rightSidePhrase = GetConditionalOperatorSegment(pharse, conditionalOperatorPhrase);

            // The left column is identified by the number inside its brackets and matched against
            // FieldViewModel.Order, not against a list position. int.Parse throws if the bracket
            // content is not a whole number.
            var leftSideColumnIndex = int.Parse(GetIndex(leftSidePhrase));
            var leftSideField = leftSideFields.FirstOrDefault(a => a.Order == leftSideColumnIndex);
            if (leftSideField == null)
            {
                return new ErrorMessage()
                {
                    Code = ErrorCodes.LeftSideColumnNotFound
                };
            }

            // The operator is checked against the left column's type before the right side is
            // looked at, so a wrong operator is reported even when the right side is also wrong.
            var error = ValidatePhrasesCombination(leftSideField.DataType, conditionalOperator);
            if (error != null)
            {

                return error;
            }

            // The left column's type and format decide which right-side kinds and values are
            // accepted.
            return IsValidRightPhrase(rightSidePhrase, leftSideField.DataType, leftSideField.DataFormat, conditionalOperator, rightSideFields);
        }

        private ErrorMessage ValidatePhrasesCombination(DataType leftSideDataType, DynamicConditionalOperator conditionalOperator)
        {
            // The lookup result is used without a null check, so every data type that reaches here
            // needs an entry in AllowedOperatorsBasedOnLeftPhraseDataType.
            AllowedOperatorsBasedOnLeftPhraseDataType.TryGetValue(leftSideDataType, out List<DynamicConditionalOperator> operators);

            if (!operators.Contains(conditionalOperator))
            {
                return new ErrorMessage()
                {
                    Code = ErrorCodes.ConditionOperatorNotMatchWithLeftSide
                };
            }
            return null;
        }



        private ErrorMessage IsValidRightPhrase(string rightSidePhrase, DataType leftSideDataType, string leftSideDataFormat,
            DynamicConditionalOperator conditionalOperator, List<FieldViewModel>[] rightSideFields)
        {
            // check whether the right side phrase is present or absent as the operator requires
            var validationError = ValidateNullCheckPhrase(rightSidePhrase, conditionalOperator);
            // A presence error is returned first. For example, isnull with a value, or an equality
            // operator with nothing after it, never reaches type checking.
            if (validationError != null)
            {
                return validationError;
            }

            // ignore right phrase type checking and just validate null check phrase 
            if (NullCheckOperators.Contains(conditionalOperator))
                return null;

            // Only operators that need a value get here, and by now the right side is known to be
            // non-empty.
            validationError = ValidateRightPhraseType(rightSidePhrase, leftSideDataType, leftSideDataFormat, rightSideFields);
            return validationError;
        }

        private ErrorMessage ValidateNullCheckPhrase(string rightSidePhrase, DynamicConditionalOperator conditionalOperator)
        {
            // Null-check operators require an empty right side; anything after them is an error.
            if (NullCheckOperators.Contains(conditionalOperator))
            {
                if (!string.IsNullOrEmpty(rightSidePhrase))
                {
                    return new ErrorMessage { Code = ErrorCodes.RequiredEmptyRightPhrase };
                }

                return null;
            }

            // Every other operator needs a right side. Only null or the empty string counts as
            // missing.
            if (!string.IsNullOrEmpty(rightSidePhrase))
            {
                return null;
            }

            return new ErrorMessage { Code = ErrorCodes.RequiredRightSidePhrase };
        }

        private ErrorMessage ValidateRightPhraseType(string rightSidePhrase, DataType leftSideDataType, string leftSideDataFormat, List<FieldViewModel>[] rightSideFields)
        {
            // validate right side phrase against allowed types based on left side 
            var rightSideType = GetRightSidePhraseType(rightSidePhrase);

            // When the left type has no entry, the lookup leaves the list null and the kind check
            // is skipped, so any right-side kind passes this step.
            AllowedRightPhraseBasedOnDataType.TryGetValue(leftSideDataType, out List<DocumentConditionalPhraseType> types);

            if (types != null && !types.Contains(rightSideType))
            {
                return new ErrorMessage()
                {
                    Code = ErrorCodes.ConditionRightSideNotMatchWithLeftSide
                };
            }

            // The bracket content of the right side, such as a literal, a pattern or a column
            // number, is pulled out once for the kinds that validate a bare value.
            var phrase = GetIndex(rightSidePhrase);

            switch (rightSideType)
            {
                case DocumentConditionalPhraseType.SelfColumns:
                case DocumentConditionalPhraseType.SelfTableList:
                    {
                        // rightSideFields is positional. Index 0 holds the columns of the same
                        // table, and index 1 holds child table columns. Both SelfColumns and
                        // SelfTableList resolve against index 0.
                        var selfColumns = rightSideFields[0];
                        return IsValidRightPhraseTypeWithRightSideDataType(leftSideDataType, leftSideDataFormat, rightSidePhrase, selfColumns);
                    }

                case DocumentConditionalPhraseType.ChildTablesCellList:
                    {
                        // Child-table references need a second list in the params array; a call
                        // with only one list has nothing at index 1.
                        var treeColumns = rightSideFields[1];
                        return IsValidRightPhraseTypeWithRightSideDataType(leftSideDataType, leftSideDataFormat, rightSidePhrase, treeColumns);
                    }

                // A date literal must match the calendar of the left column. A format starting
                // with '#' selects the Persian check, and any other format the Gregorian one.
                case DocumentConditionalPhraseType.Date:
                    return ValidateDateFormat(phrase, leftSideDataFormat);

                case DocumentConditionalPhraseType.List:
                    return ValidateListPhrase(rightSidePhrase, leftSideDataType, leftSideDataFormat);

                case DocumentConditionalPhraseType.Regex:
                    return IsValidRegex(phrase);

                // Money and plain value markers share one check whose rules depend on the left
                // column's data type, not on the marker.
                case DocumentConditionalPhraseType.Money:
                case DocumentConditionalPhraseType.String:
                    return ValidateValuePhrase(leftSideDataType, leftSideDataFormat, phrase);

                case DocumentConditionalPhraseType.Formula:
                    return ValidateFormulaFormat(phrase);

                // Undefined only reaches here when the left type has no entry in the allowed-kind
                // table; otherwise the membership check has already rejected it.
                case DocumentConditionalPhraseType.Undefined:
                    return new ErrorMessage()
                    {
                        Code = ErrorCodes.RightSideFormatNotCorrect
                    };

                // The Int, Text, Numeric, Enum and LikePattern kinds pass without any check of
                // their content here.
                default:
                    return null;
            }
        }

        private ErrorMessage ValidateFormulaFormat(string phrase)
        {
            // Uses the formula validator from the overridden IsValidFormula.
            if (IsValidFormula(phrase))
            {
                return null;
            }

            return new ErrorMessage()
            {
                Code = ErrorCodes.RightSideFormulaIsInvalid
            };
        }

        private ErrorMessage ValidateValuePhrase(DataType dataType, string format, string phrase)
        {
            // A single error object collects the failure code. It is returned only if a case set a
            // code; other data types fall through and yield null.
            var error = new ErrorMessage();

            switch (dataType)
            {
                case DataType.Int:
                    if (!IsValidIntNumber(phrase))
                    {
                        error.Code = ErrorCodes.RightSideValueMustBeInt;
                    }
                    break;
                case DataType.String:
                case DataType.List:
                    if (!IsValidText(phrase))
                    {
                        error.Code = ErrorCodes.RightListItemHasIllegalCharacters;
                    }
                    break;
                case DataType.Numeric:
                    if (!IsValidNumber(phrase))
                    {
                        error.Code = ErrorCodes.RightSideValueMustBeNumber;
                    }
                    break;
                case DataType.Money:
                    if (!PriceOrIntegerNumber(phrase, format))
                    {
                        error.Code = ErrorCodes.RightSideValueMustBePrice;
                    }
                    break;
                case DataType.Date:
                    // The left column's format picks the calendar: a leading '#' means a Persian
                    // date, and any other format is checked as a Gregorian date.
                    if (format.StartsWith("#"))
                    {
                        if (!IsValidPersainDate(phrase))
                        {
                            error.Code = ErrorCodes.RightSideValueMustBePersianDate;
                        }
                    }
                    else if (!IsValidGregorianDate(phrase))
                    {
                        error.Code = ErrorCodes.RightSideValueMustBeGregorianDate;
                    }
                    break;
                case DataType.Bool:
                    // Bool values are checked against the labels in the column's own format and
                    // not against fixed words.
                    return ValidateBoolValue(format, phrase);
            }

            // An empty code means no case reported a problem, so null (valid) is returned instead
            // of an empty error.
            return string.IsNullOrEmpty(error.Code) ? null : error;
        }

        private ErrorMessage ValidateBoolValue(string format, string phrase)
        {
            // The bool format lists its labels separated by '|'. The trimmed value must equal one
            // of them exactly, with case and spelling as in the format.
            if (format.Split('|').Contains(phrase.Trim()))
            {
                return null;
            }

            // The allowed format is attached under the BoolFormat key so the message can show the
            // valid labels.
            return new ErrorMessage
            {
                Code = ErrorCodes.RightValueMustBeCompatibleWithBoolFormat,
                KeyValues = { new KeyValuePair { Key = "BoolFormat", Value = format } }
            };
        }

        private ErrorMessage ValidateDateFormat(string phrase, string format)
        {
            if (format.StartsWith("#"))
            {
                if (!IsValidPersainDate(phrase))
                {
                    return new ErrorMessage { Code = ErrorCodes.RightSideDateNotMatchWithLeftSidePersianDate };
                }

                return null;
            }

            if (!IsValidGregorianDate(phrase))
            {
                return new ErrorMessage
                {
                    Code = ErrorCodes.RightSideDateNotMatchWithLeftSideGregorianDate
                };
            }
            return null;
        }

        private ErrorMessage IsValidRegex(string phrase)
        {
            try
            {
                // The pattern is compiled with .NET Regex only to test its syntax; any exception
                // from the constructor is reported as an invalid pattern.
                var regex = new Regex(phrase);
                return null;
            }
            catch (System.Exception)
            {
                // Syntax is checked with .NET rules, while the pattern is later sent to MongoDB,
                // so the two engines may still read some constructs differently.
                return new ErrorMessage()
                {
                    Code = ErrorCodes.RightSidePhraseIsNotValidPattern
                };
            }
        }

        private ErrorMessage IsValidRightPhraseTypeWithRightSideDataType(DataType leftSideDataType, string leftSideDataFormat, string phrase, List<FieldViewModel> fields)
        {
            // The right side names a column by its number in brackets, which is matched against
            // Order in the supplied list, just as for the left side.
            var columnIndex = int.Parse(GetIndex(phrase));
            var field = fields.FirstOrDefault(a => a.Order == columnIndex);
            if (field == null)
            {
                return new ErrorMessage()
                {
                    Code = ErrorCodes.RightSideColumnNotFound
                };
            }

            var rightSideType = field.DataType;
            var rightSideDataFormat = field.DataFormat;
            bool result;
            switch (leftSideDataType)
            {
                case DataType.Numeric:
                    // A Numeric left column may be compared with a Numeric or an Int column, so
                    // integers can widen to decimals. An Int left column falls to the default
                    // branch and needs an Int column.
                    result = leftSideDataType == rightSideType || rightSideType == DataType.Int;
                    break;
                case DataType.String:
                case DataType.List:
                    // String and List columns may be compared with each other in any mix.
                    result = leftSideDataType == rightSideType ||
                                 rightSideType == DataType.List ||
                                 rightSideType == DataType.String;
                    break;
                case DataType.Date:
                    result = leftSideDataType == rightSideType;
                    if (result)
                    {
                        // Both dates must use the same calendar: either both formats start with
                        // '#', or neither does.
                        result = leftSideDataFormat.StartsWith("#") ? rightSideDataFormat.StartsWith("#") : (!rightSideDataFormat.StartsWith("#"));
                    }

                    break;
                case DataType.Money:
                    // Money columns must share an identical format string as well as the type. Two
                    // money columns with different formats are rejected.
                    result = leftSideDataType == rightSideType && leftSideDataFormat == rightSideDataFormat;
                    break;
                default:
                    result = leftSideDataType == rightSideType;
                    break;
            }
            if (!result)
            {
                return new ErrorMessage()
                {
                    Code = ErrorCodes.RightColumnTypeNotMatchWithLeftColumnType
                };
            }
            return null;
        }

        private ErrorMessage ValidateListPhrase(string phrase, DataType dataType, string format)
        {
            // The list items are the bracket content split on commas, without trimming, so a space
            // after a comma stays part of the next item.
            var values = GetIndex(phrase).Split(',');
            int index = 0;
            foreach (var item in values)
            {
                // Item positions are 1-based. With items 1,2,x on an Int column, the third item
                // fails and its position is reported as 3.
                index++;
                var error = IsValidItemOfRightPhrase(item, dataType, format);
                if (error != null)
                {
                    // Only the first bad item is reported, and its position goes under
                    // ListItemIndexInRightSide.
                    error.KeyValues.Add(new KeyValuePair { Key = ErrorKeys.ListItemIndexInRightSide, Value = index.ToString() });
                    return error;
                }
            }
            return null;
        }

        private ErrorMessage IsValidItemOfRightPhrase(string phrase, DataType dataType, string format)
        {
            // Same type rules as ValidateValuePhrase but with list-specific error codes. Bool and
            // other types have no case here, so their items always pass.
            var error = new ErrorMessage();

            switch (dataType)
            {
                case DataType.List:
                case DataType.String:
                    if (!IsValidText(phrase))
                    {
                        error.Code = ErrorCodes.RightListItemHasIllegalCharacters;
                    }
                    break;
                case DataType.Int:
                    if (!IsValidIntNumber(phrase))
                    {
                        error.Code = ErrorCodes.RightSideItemMustBeInteger;
                    }
                    break;
                case DataType.Numeric:
                    if (!IsValidNumber(phrase))
                    {
                        error.Code = ErrorCodes.RightSideItemMustBeNumber;
                    }
                    break;
                case DataType.Money:
                    if (!PriceOrIntegerNumber(phrase, format))
                    {
                        error.Code = ErrorCodes.RightSideItemMustBePrice;
                    }
                    break;
                case DataType.Date:
                    {
                        if (format.StartsWith("#"))
                        {
                            if (!IsValidPersainDate(phrase))
                            {
                                error.Code = ErrorCodes.RightListItemMustBePersianDate;
                            }
                        }
                        else if (!IsValidGregorianDate(phrase))
                        {
                            error.Code = ErrorCodes.RightListItemMustBeGregorianDate;
                        }

                        break;
                    }
            }

            // No code means the item is acceptable.
            return string.IsNullOrEmpty(error.Code) ? null : error;
        }

        #region Turn To Model Methods

        /// <summary>
        /// This method  gets condition phrase as input and hierarchy collection as input and
        /// turns it into ConditionCollection hierarchy
        /// Method gets collection = '[3] == '123' & ([1] == '123' | [7] < '123')) | [0] > '123'' and its hierarchy model
        /// and genarates the data view model which can be easily choosed by view model.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public ConditionCollection GetConditionPresentationForm(string expression)
        {
            string tempExpression;
            // The parse result is used directly, so the expression must be one the parser accepts,
            // such as one already passed by IsValidExpression.
            var collection = GetConditionsNearPharse(expression, out tempExpression);
            // ConditionsAggregation is the skeleton of brackets, operators and keys. ConditionSets
            // holds the parsed conditions in the same order, which is what lets the combiners pair
            // the n-th key with the n-th filter.
            return new ConditionCollection
            {
                ConditionsAggregation = tempExpression,
                ConditionSets = collection.Select(pair => GetConditionSets(pair.Value)).ToList()
            };
        }

        private ConditionSet GetConditionSets(string expression)
        {
            // Each condition is split into left side, operator and right side. Both sides are then
            // reduced to their bracket content: the left becomes a column number as text, and the
            // right the literal, list or column number.
            var leftSideOfCondition = GetPharseByRegexPattern(expression);
            string operatorPhrase;
            var conditionalOperator = GetPhraseConditionalOperator(expression, out operatorPhrase);
            var rightSidePhrase = GetConditionalOperatorSegment(expression, operatorPhrase);

            return new ConditionSet
            {
                LeftSidePhrase = GetIndex(leftSideOfCondition),
                RightSidePhrase = GetIndex(rightSidePhrase),
                RightSidePhraseType = GetRightSidePhraseType(rightSidePhrase),
                ConditionalOperator = conditionalOperator
            };
        }

        /// <summary>
        /// This method is entry point method of turning condition aggregation to mongo filter definition.
        /// The expression is parsed into its condition sets, each condition set is turned into a filter
        /// and the filters are combined according to the aggregation phrase.
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="leftSideFields">left side row columns</param>
        /// <param name="rightTableCells">right side filter iterator bson document can be empty or it can multiple bson documents</param>
        public FilterDefinition<BsonDocument> TurnConditionPhraseToBsonFilters(string expression, List<FieldViewModel> leftSideFields, params BsonDocument[] rightTableCells)
        {
            // Parsing, per-condition filtering and combining happen in this order. The filter list
            // must be filled in the same order as ConditionSets, because TurnConditionToBsonQuery
            // takes filters by position.
            var collection = GetConditionPresentationForm(expression);
            var leftSideMongoFindQueries = new List<FilterDefinition<BsonDocument>>();
            foreach (var item in collection.ConditionSets)
            {
                var columnIndex = int.Parse(item.LeftSidePhrase);
                var leftSideField = leftSideFields.FirstOrDefault(a => a.Order == columnIndex);
                var filter = DecideToReturnWhichFilter(item, leftSideField, rightTableCells);
                // A condition that produced no filter still takes its slot as an empty filter,
                // which matches every document. The n-th key in the skeleton then always finds the
                // n-th filter.
                leftSideMongoFindQueries.Add(filter ?? Builders<BsonDocument>.Filter.Empty);
            }

            return TurnConditionToBsonQuery(collection.ConditionsAggregation, leftSideMongoFindQueries);
        }

        private FilterDefinition<BsonDocument> TurnConditionToBsonQuery(string aggregationPhrase, List<FilterDefinition<BsonDocument>> leftSideMongoFindQueries)
        {
            // Two stacks evaluate the skeleton: one holds '(' and pending operators, the other
            // holds filters built so far. There is no precedence between & and |.
            var bracketsPahrases = new Stack<char>();
            var bracketsOperands = new Stack<FilterDefinition<BsonDocument>>();
            var expression = aggregationPhrase;
            // A '*' in the skeleton is read as '&'.
            if (expression.Contains("*"))
            {
                expression = aggregationPhrase.Replace("*", "&");
            }

            if (expression.Contains("&"))
            {
                expression = expression.Replace('*', '&');
            }

            // An HTML-escaped less-than sign in the skeleton is turned back into '<' before
            // scanning.
            if (expression.Contains("&lt;"))
            {
                expression = expression.Replace("&lt;", "<");
            }

            // Counts the condition keys met so far and picks the matching filter from the list by
            // position.
            var filtersCounter = 0;

            for (var i = 0; i < expression.Length; i++)
            {
                // Opening brackets and both logical operators are pushed and resolved only when a
                // ')' or the end of the text is reached.
                if (expression[i] == '(' || expression[i] == '&' || expression[i] == '|')
                {
                    bracketsPahrases.Push(expression[i]);
                    continue;
                }
                // A 'c' starts a condition key. Its filter is pushed, and the two characters after
                // the 'c' are skipped so they are not scanned as symbols.
                if (expression[i] == 'c')
                {
                    bracketsOperands.Push(leftSideMongoFindQueries[filtersCounter]);
                    i += 2;
                    filtersCounter++;
                    continue;
                }

                if (expression[i] != ')')
                {
                    continue;
                }

                // On ')', operators are popped until the matching '(' is reached. Each one joins
                // the two filters on top of the operand stack.
                var operatorPhrase = bracketsPahrases.Pop();
                // Because operators are applied in pop order, the rightmost one binds first. For
                // (A & B | C), B | C is built first, and the result is A & (B | C).
                while (operatorPhrase != '(')
                {
                    switch (operatorPhrase)
                    {
                        case '&':
                            {
                                var operand1 = bracketsOperands.Pop();
                                var operand2 = bracketsOperands.Pop();
                                // The operand popped second is the left one, so the combined
                                // filter keeps the written order of its two parts.
                                bracketsOperands.Push(operand2 & operand1);
                                break;
                            }
                        case '|':
                            {
                                var operand1 = bracketsOperands.Pop();
                                var operand2 = bracketsOperands.Pop();
                                bracketsOperands.Push(operand2 | operand1);
                                break;
                            }
                    }
                    operatorPhrase = bracketsPahrases.Pop();
                }

                if (operatorPhrase != '(')
                {
                    continue;
                }

                var singleRemainedItem = bracketsOperands.Pop();
                bracketsOperands.Push(singleRemainedItem);
            }

            // Operators outside any bracket are applied after the scan, again rightmost first. For
            // A | B & C this gives A | (B & C).
            if (bracketsPahrases.Any())
            {
                while (bracketsPahrases.Count > 0)
                {
                    var remindedOperator = bracketsPahrases.Pop();
                    if (remindedOperator == '&')
                    {
                        var operand1 = bracketsOperands.Pop();
                        var operand2 = bracketsOperands.Pop();
                        bracketsOperands.Push(operand2 & operand1);
                    }
                    else if (remindedOperator == '|')
                    {
                        var operand1 = bracketsOperands.Pop();
                        var operand2 = bracketsOperands.Pop();
                        bracketsOperands.Push(operand2 | operand1);
                    }
                }
            }

            // After all operators are applied, one filter remains and is returned. With no
            // condition keys at all, the operand stack is empty and Pop throws
            // InvalidOperationException.
            return bracketsOperands.Pop();
        }

        private FilterDefinition<BsonDocument> DecideToReturnWhichFilter(ConditionSet item, FieldViewModel leftSideField, BsonDocument[] rightTableCells)
        {
            // A condition without a right side can only be a null check or a true/false check, and
            // is handled on its own.
            if (string.IsNullOrEmpty(item.RightSidePhrase))
            {
                return TurnConditionalExpressionWithoutRightSideToFilter(item);
            }

            // Starts as an empty string so kinds that need no conversion still reach the final
            // comparison with a value.
            BsonValue dynamicTableRowValue = new BsonString(string.Empty);
            switch (item.RightSidePhraseType)
            {
                case DocumentConditionalPhraseType.Int:
                    // Int literals are stored as 64-bit integers so they compare with the integer
                    // values in the documents.
                    dynamicTableRowValue = new BsonInt64(long.Parse(item.RightSidePhrase));
                    break;
                case DocumentConditionalPhraseType.Text:
                case DocumentConditionalPhraseType.Enum:
                    // Text and Enum literals are compared as strings. Equality is a
                    // case-insensitive whole-value regex instead of an exact match.
                    return TurnConditionAsPhraseToFilter(item.LeftSidePhrase, item.ConditionalOperator, item.RightSidePhrase);
                case DocumentConditionalPhraseType.Numeric:
                    dynamicTableRowValue = new BsonDouble(double.Parse(item.RightSidePhrase));
                    break;
                case DocumentConditionalPhraseType.Money:
                    dynamicTableRowValue = new BsonDecimal128(decimal.Parse(item.RightSidePhrase));
                    break;
                case DocumentConditionalPhraseType.Date:
                    // A date literal is converted using the left column's format, so the left
                    // column must have been found. The calendar chosen by the format decides how
                    // the digits are read.
                    dynamicTableRowValue = new BsonDateTime(GetCorrectGregorianDate(item.RightSidePhrase, leftSideField.DataFormat).AddUtcOffset());
                    break;
                case DocumentConditionalPhraseType.SelfColumns:
                case DocumentConditionalPhraseType.SelfTableList:
                    // The right side holds the key of a cell in the current row document, index 0
                    // of rightTableCells. A missing or null cell does not use the operator at all.
                    if (rightTableCells[0].TryGetValue(item.RightSidePhrase, out var selfColumnValue) && selfColumnValue != BsonNull.Value)
                    {
                        if (leftSideField.DataType == DataType.String)
                        {
                            // For String columns the cell value is copied into the condition set,
                            // and the string comparison builder is used instead of typed equality.
                            item.RightSidePhrase = selfColumnValue.ToString();
                            return TurnConditionAsPhraseToFilter(item.LeftSidePhrase, item.ConditionalOperator, selfColumnValue.AsString);
                        }
                        dynamicTableRowValue = selfColumnValue;
                    }
                    else
                    {
                        // When the referenced cell is missing or null, the condition becomes "left
                        // column is missing, empty or null", whatever the operator is.
                        var filtersWithNullValue = new List<FilterDefinition<BsonDocument>>
                        {
                            FilterForNotExisits(item.LeftSidePhrase, value: false),
                            FilterForDynamicTable(item.LeftSidePhrase, string.Empty),
                            FilterForDynamicTable(item.LeftSidePhrase, BsonNull.Value)
                        };

                        return TurnListOfFilterToOrFilter(filtersWithNullValue);
                    }

                    break;
                case DocumentConditionalPhraseType.ChildTablesCellList:
                    // Child-table references read from the second document in rightTableCells and
                    // are otherwise handled exactly like same-row references.
                    if (rightTableCells[1].TryGetValue(item.RightSidePhrase, out var childColumnValue) && childColumnValue != BsonNull.Value)
                    {
                        if (leftSideField.DataType == DataType.String)
                        {
                            item.RightSidePhrase = childColumnValue.ToString();
                            return TurnConditionAsPhraseToFilter(item.LeftSidePhrase, item.ConditionalOperator, childColumnValue.AsString);
                        }
                        dynamicTableRowValue = childColumnValue;
                    }
                    else
                    {
                        var filtersWithNullValue = new List<FilterDefinition<BsonDocument>>
                        {
                            FilterForNotExisits(item.LeftSidePhrase, value: false),
                            FilterForDynamicTable(item.LeftSidePhrase, string.Empty),
                            FilterForDynamicTable(item.LeftSidePhrase, BsonNull.Value)
                        };

                        return TurnListOfFilterToOrFilter(filtersWithNullValue);
                    }

                    break;

                case DocumentConditionalPhraseType.String:
                case DocumentConditionalPhraseType.Formula:
                    // Plain values and formulas are converted by the left column's data type. For
                    // example, on an Int column the text 12 becomes the 64-bit integer 12.
                    dynamicTableRowValue = TranslateRightPhraseToMongoValue(leftSideField.DataType, leftSideField.DataFormat, item.RightSidePhrase);
                    break;
                case DocumentConditionalPhraseType.Regex:
                    return FilterByRegex(item.LeftSidePhrase, item.RightSidePhrase);
                case DocumentConditionalPhraseType.List:
                    return TurnListSegmentToQuery(item, leftSideField);
                case DocumentConditionalPhraseType.LikePattern:
                    return TurnSearchPatternToFilter(item.LeftSidePhrase, item.RightSidePhrase, item.ConditionalOperator);
            }

            // Every kind that broke out of the switch ends in one typed comparison using the
            // operator. An operator this builder does not handle yields null, which becomes a
            // match-all filter in the caller.
            return TurnConditionAsPhraseToFilter(item.LeftSidePhrase, item.ConditionalOperator, dynamicTableRowValue);
        }

        private FilterDefinition<BsonDocument> FilterForDynamicTable(string leftSidePhrase, BsonValue value)
        {
            // Equality and existence filters used to build the "missing, empty or null"
            // alternative.
            return Builders<BsonDocument>.Filter.Eq(leftSidePhrase, value);
        }

        private FilterDefinition<BsonDocument> FilterForNotExisits(string leftSidePhrase, bool value)
        {
            return Builders<BsonDocument>.Filter.Exists(leftSidePhrase, value);
        }

        private FilterDefinition<BsonDocument> TurnListOfFilterToOrFilter(List<FilterDefinition<BsonDocument>> filters)
        {
            // Folds the filters with OR from left to right. An empty list returns null.
            FilterDefinition<BsonDocument> result = null;
            foreach (var filter in filters)
            {
                result = result == null ? filter : result | filter;
            }
            return result;
        }

        private FilterDefinition<BsonDocument> TurnSearchPatternToFilter(string leftSidePhrase, string rightSidePhrase, DynamicConditionalOperator conditionalOperator)
        {
            // SearchHelper splits the like-pattern into a regex and a list of exact words. Item1
            // is the pattern and Item2 the words.
            var searchParts = SearchHelper.GetRegexSearchParts(rightSidePhrase);
            var pattern = searchParts.Item1;
            var exactWords = searchParts.Item2;
            // The pattern is anchored at the start, so a like match must begin at the start of the
            // field value.
            pattern = "^" + pattern;
            var filters = Builders<BsonDocument>.Filter;

            if (conditionalOperator == DynamicConditionalOperator.IncludeListRegex)
            {
                // Include means the value starts with the pattern, case-insensitively. Any exact
                // words are then excluded with $nin.
                var filterQuery = filters.Regex(leftSidePhrase, BsonRegularExpression.Create(new Regex(pattern, RegexOptions.IgnoreCase)));
                if (ListHelper.HasItems(exactWords))
                {
                    filterQuery &= filters.Nin(leftSidePhrase, exactWords);
                }
                return filterQuery;
            }

            if (conditionalOperator == DynamicConditionalOperator.NotIncludeListRegex)
            {
                // Exclude wraps the anchored pattern in a negative lookahead, so values not
                // starting with it match. Values equal to an exact word are added back with OR.
                var filterQuery = filters.Regex(leftSidePhrase, BsonRegularExpression.Create(new Regex("^(?!" + pattern + ").*", RegexOptions.IgnoreCase)));
                if (ListHelper.HasItems(exactWords))
                {
                    filterQuery |= filters.In(leftSidePhrase, exactWords);
                }
                return filterQuery;
            }
            // Only the two list-regex operators are translated. Any other operator returns null,
            // which the caller turns into a match-all filter.
            return null;
        }

        private FilterDefinition<BsonDocument> FilterByRegex(string leftSidePhrase, string pattern)
        {
            var filters = Builders<BsonDocument>.Filter;


            // The user pattern is used as given, without escaping, and is matched
            // case-insensitively.
            var filterQuery = filters.Regex(leftSidePhrase, BsonRegularExpression.Create(new Regex(pattern, RegexOptions.IgnoreCase)));
            return filterQuery;
        }
        #region BsonValue Related Methods

        private BsonValue TranslateRightPhraseToMongoValue(DataType dataType, string dataFormat, string rightSidePhrase)
        {
            switch (dataType)
            {
                case DataType.Int:
                    // Percent and asterisk characters are removed before parsing, so 50% becomes
                    // 50.
                    if (rightSidePhrase.Contains("%"))
                    {
                        rightSidePhrase = rightSidePhrase.Replace("%", string.Empty);
                    }

                    if (rightSidePhrase.Contains("*"))
                    {
                        rightSidePhrase = rightSidePhrase.Replace("*", string.Empty);
                    }

                    // long.Parse throws on text that is still not an integer after the cleanup.
                    return new BsonInt64(long.Parse(rightSidePhrase));
                case DataType.Numeric:
                    if (rightSidePhrase.Contains("%"))
                    {
                        rightSidePhrase = rightSidePhrase.Replace("%", string.Empty);
                    }

                    if (rightSidePhrase.Contains("*"))
                    {
                        rightSidePhrase = rightSidePhrase.Replace("*", string.Empty);
                    }
                    return new BsonDouble(double.Parse(rightSidePhrase));

                case DataType.Money:
                    // Money values are parsed into Decimal128 so their precision matches the
                    // stored money fields.
                    return new BsonDecimal128(decimal.Parse(rightSidePhrase));

                case DataType.Date:
                    return new BsonDateTime(GetCorrectGregorianDate(rightSidePhrase, dataFormat).AddUtcOffset());

                case DataType.Bool:
                    // The bool format lists labels separated by '|', and the first one stands for
                    // false. Any other text, even one that is not a label, becomes true.
                    var boolValues = dataFormat.Split('|');
                    return rightSidePhrase != boolValues[0] ? new BsonBoolean(true) : new BsonBoolean(false);

                default:
                    // String and List columns, and any type without a case, compare with the raw
                    // text.
                    return new BsonString(rightSidePhrase);
            }
        }

        #endregion

        private FilterDefinition<BsonDocument> TurnConditionalExpressionWithoutRightSideToFilter(ConditionSet condition)
        {
            var filters = Builders<BsonDocument>.Filter;

            switch (condition.ConditionalOperator)
            {
                case DynamicConditionalOperator.IsNull:
                    // Null here means the field is absent, is an empty string, or is BSON null;
                    // the three tests are joined with OR.
                    return filters.Exists(condition.LeftSidePhrase, exists: false)
                         | filters.Eq(condition.LeftSidePhrase, new BsonString(string.Empty)) |
                         filters.Eq(condition.LeftSidePhrase, BsonNull.Value);
                case DynamicConditionalOperator.IsNotNull:
                    // Not-null is the opposite: the field exists, is not an empty string and is
                    // not BSON null, joined with AND.
                    return filters.Exists(condition.LeftSidePhrase, exists: true)
                           & filters.Ne(condition.LeftSidePhrase, new BsonString(string.Empty))
                           & filters.Ne(condition.LeftSidePhrase, BsonNull.Value);
                case DynamicConditionalOperator.IsTrue:
                    return filters.Eq(condition.LeftSidePhrase, new BsonBoolean(true));
                case DynamicConditionalOperator.IsFalse:
                    return filters.Eq(condition.LeftSidePhrase, new BsonBoolean(false));
                // Any other operator without a right side gives null, which becomes a match-all
                // filter in the caller.
                default:
                    return null;
            }
        }

        private FilterDefinition<BsonDocument> TurnConditionAsPhraseToFilter(string leftSidePhrase, DynamicConditionalOperator conditionalOperator, string rightSideValue)
        {
            var filters = Builders<BsonDocument>.Filter;
            switch (conditionalOperator)
            {
                case DynamicConditionalOperator.GreatThan:
                    // Ordering comparisons on text use MongoDB string ordering of the raw value.
                    return filters.Gt(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.LessThan:
                    return filters.Lt(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.Equal:
                    // Equality on strings is an escaped, anchored, case-insensitive regex. The
                    // value a.b becomes ^a\.b$ and also matches A.B.
                    return filters.Regex(leftSidePhrase, new BsonRegularExpression(new Regex("^" + Regex.Escape(rightSideValue ?? string.Empty) + "$", RegexOptions.IgnoreCase)));
                case DynamicConditionalOperator.NotEqual:
                    // Not-equal matches every value except the exact text, ignoring case, by a
                    // negative lookahead over the whole value.
                    return filters.Regex(leftSidePhrase, new BsonRegularExpression(new Regex("^(?!" + Regex.Escape(rightSideValue ?? string.Empty) + "$).*", RegexOptions.IgnoreCase)));
                case DynamicConditionalOperator.GreaterThanAndEqual:
                    return filters.Gte(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.LessThanAndEqual:
                    return filters.Lte(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.IncludeString:
                    // Contains is an unanchored, escaped, case-insensitive regex, so the text may
                    // appear anywhere in the field.
                    return filters.Regex(leftSidePhrase, new BsonRegularExpression(new Regex(Regex.Escape(rightSideValue ?? string.Empty), RegexOptions.IgnoreCase)));
                default:
                    return null;
            }
        }

        private FilterDefinition<BsonDocument> TurnListSegmentToQuery(ConditionSet item, FieldViewModel field)
        {
            // List items are split on commas and converted by the left column's type. A column
            // type without a case below adds no values, leaving an empty list.
            var values = item.RightSidePhrase.Split(',');
            var bsonValues = new List<BsonValue>();
            var filters = Builders<BsonDocument>.Filter;
            foreach (var value in values)
            {
                // Date items are converted with the column's format, as single date literals are.
                switch (field.DataType)
                {
                    case DataType.Int:
                        bsonValues.Add(new BsonInt64(long.Parse(value)));
                        break;
                    case DataType.String:
                    case DataType.List:
                        bsonValues.Add(new BsonString(value));
                        break;
                    case DataType.Numeric:
                        bsonValues.Add(new BsonDouble(double.Parse(value)));
                        break;
                    case DataType.Money:
                        bsonValues.Add(new BsonDecimal128(decimal.Parse(value)));
                        break;
                    case DataType.Date:
                        var convertedDate = GetCorrectGregorianDate(value, field.DataFormat);
                        bsonValues.Add(new BsonDateTime(convertedDate.AddUtcOffset()));
                        break;
                }
            }

            // IncludeList gives $in. Every other operator gives $nin, so an operator other than
            // the two list ones is treated as not-in.
            return item.ConditionalOperator == DynamicConditionalOperator.IncludeList
                ? filters.In(item.LeftSidePhrase, bsonValues)
                : filters.Nin(item.LeftSidePhrase, bsonValues);
        }

        private FilterDefinition<BsonDocument> TurnConditionAsPhraseToFilter(string leftSidePhrase, DynamicConditionalOperator conditionalOperator, BsonValue rightSideValue)
        {
            var filters = Builders<BsonDocument>.Filter;
            switch (conditionalOperator)
            {
                case DynamicConditionalOperator.GreatThan:
                    return filters.Gt(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.LessThan:
                    return filters.Lt(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.Equal:
                    // Typed equality uses $eq directly, unlike the string version, which uses a
                    // regex.
                    return filters.Eq(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.NotEqual:
                    return filters.Ne(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.GreaterThanAndEqual:
                    return filters.Gte(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.LessThanAndEqual:
                    return filters.Lte(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.IncludeString:
                    // For typed values, contains means the whole value equals the text with
                    // optional leading zeros. The value 42 becomes ^0*42$ and matches 0042 as well
                    // as 42.
                    return filters.Regex(leftSidePhrase, BsonRegularExpression.Create(new Regex(string.Format(@"^0*{0}$", Regex.Escape(rightSideValue?.ToString() ?? string.Empty)), RegexOptions.IgnoreCase)));
                default:
                    return null;
            }
        }

        /// <summary>
        /// This method is entry point method of translating a list of condition sets
        /// to a list of bson documents which match the conditions of corresponding condition set 
        /// when method is called the list of condition sets are passed to method then each element of the list get checked
        /// and the corresponding match phrase is added to the resulted list of bson documents
        /// notice each condition has a unique column phrase so each bson filter also has a unique column
        /// </summary>
        /// <param name="conditionSets"></param>
        /// <param name="leftSideFields">left side row columns</param>
        /// <param name="rightTableCells">right side filter iterator bson document can be empty or it can multiple bson documents</param>
        public List<BsonDocument> TurnConditionSetsToMatchPhrases(List<ConditionSet> conditionSets, List<FieldViewModel> leftSideFields, params BsonDocument[] rightTableCells)
        {
            // Unlike the aggregation entry points, conditions that yield null are left out here,
            // so the result can be shorter than the input. Condition sets whose right side refers
            // to a string cell are changed in place, with the cell value written into
            // RightSidePhrase.
            var leftSideMongoFindQueries = new List<BsonDocument>();
            foreach (var item in conditionSets)
            {
                var columnIndex = int.Parse(item.LeftSidePhrase);
                var leftSideField = leftSideFields.FirstOrDefault(a => a.Order == columnIndex);
                var filter = DecideToReturnWhichFilterForList(item, leftSideField, rightTableCells);
                if (filter != null)
                {
                    leftSideMongoFindQueries.Add(filter);
                }
            }
            return leftSideMongoFindQueries;
        }

        /// <summary>
        /// This method is entry point method of turning condition aggregation to a mongo match phrase.
        /// The expression is parsed into its condition sets, each condition set is turned into a match phrase
        /// and the match phrases are combined according to the aggregation phrase.
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="leftSideFields">left side row columns</param>
        /// <param name="rightTableCells">right side filter iterator bson document can be empty or it can multiple bson documents</param>
        public BsonDocument TurnConditionPhraseToMatchPhrase(string expression, List<FieldViewModel> leftSideFields, params BsonDocument[] rightTableCells)
        {
            var collection = GetConditionPresentationForm(expression);
            var leftSideMongoFindQueries = new List<BsonDocument>();
            foreach (var item in collection.ConditionSets)
            {
                var columnIndex = int.Parse(item.LeftSidePhrase);
                var leftSideField = leftSideFields.FirstOrDefault(a => a.Order == columnIndex);
                var filter = DecideToReturnWhichFilterForList(item, leftSideField, rightTableCells);
                // A missing filter becomes an empty document, which matches everything inside $and
                // or $or. It also keeps each filter in the slot the skeleton key expects.
                leftSideMongoFindQueries.Add(filter ?? new BsonDocument());
            }

            // Same stack evaluation as TurnConditionToBsonQuery, but the result is a raw match
            // document.
            return TurnConditionToMatchPhrase(collection.ConditionsAggregation, leftSideMongoFindQueries);
        }

        /// <summary>
        /// Evaluates the skeleton exactly like TurnConditionToBsonQuery, with the same rules for
        /// '*', '&amp;lt;', 'c' keys and right-to-left operator order. Each join wraps two
        /// documents in a new $and or $or array.
        /// </summary>
        private BsonDocument TurnConditionToMatchPhrase(string aggregationPhrase, List<BsonDocument> leftSideMongoFindQueries)
        {
            var bracketsPahrases = new Stack<char>();
            var bracketsOperands = new Stack<BsonDocument>();
            var expression = aggregationPhrase;
            if (expression.Contains("*"))
            {
                expression = aggregationPhrase.Replace("*", "&");
            }

            if (expression.Contains("&"))
            {
                expression = expression.Replace('*', '&');
            }

            if (expression.Contains("&lt;"))
            {
                expression = expression.Replace("&lt;", "<");
            }

            var filtersCounter = 0;

            for (var i = 0; i < expression.Length; i++)
            {
                if (expression[i] == '(' || expression[i] == '&' || expression[i] == '|')
                {
                    bracketsPahrases.Push(expression[i]);
                    continue;
                }
                if (expression[i] == 'c')
                {
                    bracketsOperands.Push(leftSideMongoFindQueries[filtersCounter]);
                    i += 2;
                    filtersCounter++;
                    continue;
                }

                if (expression[i] != ')')
                {
                    continue;
                }

                var operatorPhrase = bracketsPahrases.Pop();
                while (operatorPhrase != '(')
                {
                    switch (operatorPhrase)
                    {
                        case '&':
                            {
                                var operand1 = bracketsOperands.Pop();
                                var operand2 = bracketsOperands.Pop();
                                // Joins are always binary, so chains nest. (A & B & C) becomes
                                // {$and:[A,{$and:[B,C]}]}.
                                bracketsOperands.Push(TurnListOfCondtionPhraseToMatchPhraseWithAndOr(new List<BsonDocument>() { operand2, operand1 }));
                                break;
                            }
                        case '|':
                            {
                                var operand1 = bracketsOperands.Pop();
                                var operand2 = bracketsOperands.Pop();
                                bracketsOperands.Push(TurnListOfCondtionPhraseToMatchPhraseWithOR(new List<BsonDocument>() { operand2, operand1 }));
                                break;
                            }
                    }
                    operatorPhrase = bracketsPahrases.Pop();
                }

                if (operatorPhrase != '(')
                {
                    continue;
                }

                var singleRemainedItem = bracketsOperands.Pop();
                bracketsOperands.Push(singleRemainedItem);
            }

            if (bracketsPahrases.Any())
            {
                while (bracketsPahrases.Count > 0)
                {
                    var remindedOperator = bracketsPahrases.Pop();
                    if (remindedOperator == '&')
                    {
                        var operand1 = bracketsOperands.Pop();
                        var operand2 = bracketsOperands.Pop();
                        bracketsOperands.Push(TurnListOfCondtionPhraseToMatchPhraseWithAndOr(new List<BsonDocument>() { operand2, operand1 }));
                    }
                    else if (remindedOperator == '|')
                    {
                        var operand1 = bracketsOperands.Pop();
                        var operand2 = bracketsOperands.Pop();
                        bracketsOperands.Push(TurnListOfCondtionPhraseToMatchPhraseWithOR(new List<BsonDocument>() { operand2, operand1 }));
                    }
                }
            }

            // The single remaining document is the full match phrase; with no condition keys, Pop
            // throws InvalidOperationException.
            return bracketsOperands.Pop();
        }

        private BsonDocument DecideToReturnWhichFilterForList(ConditionSet item, FieldViewModel leftSideField, BsonDocument[] rightTableCells)
        {


            // As in the filter version, no right side means a null check or a true/false check.
            if (string.IsNullOrEmpty(item.RightSidePhrase))
            {
                return TurnConditionalExpressionWithoutRightSideToMatchPhrase(item);
            }

            BsonValue dynamicTableRowValue = new BsonString(string.Empty);
            List<BsonValue> listDynamicTableRowValue;
            switch (item.RightSidePhraseType)
            {
                case DocumentConditionalPhraseType.Int:
                    dynamicTableRowValue = new BsonInt64(long.Parse(item.RightSidePhrase));
                    break;
                case DocumentConditionalPhraseType.Numeric:
                    dynamicTableRowValue = new BsonDouble(double.Parse(item.RightSidePhrase));
                    break;
                case DocumentConditionalPhraseType.Money:
                    dynamicTableRowValue = new BsonDecimal128(decimal.Parse(item.RightSidePhrase));
                    break;
                case DocumentConditionalPhraseType.Text:
                case DocumentConditionalPhraseType.Enum:
                    // Text and Enum go to the string builder, which uses a regex for equality and
                    // string ordering for comparisons.
                    return TurnConditionSetToStringMatchPhrase(item);
                case DocumentConditionalPhraseType.Date:
                    dynamicTableRowValue = new BsonDateTime(GetCorrectGregorianDate(item.RightSidePhrase, leftSideField.DataFormat).AddUtcOffset());
                    break;
                case DocumentConditionalPhraseType.String:
                case DocumentConditionalPhraseType.Formula:
                    dynamicTableRowValue = TranslateRightPhraseToMongoValue(leftSideField.DataType, leftSideField.DataFormat, item.RightSidePhrase);
                    break;
                case DocumentConditionalPhraseType.SelfColumns:
                case DocumentConditionalPhraseType.SelfTableList:
                    // The right side names a cell in the current row document at index 0. A
                    // missing or null cell turns the condition into a "missing, empty or null"
                    // test.
                    if (rightTableCells[0].TryGetValue(item.RightSidePhrase, out var selfColumnValue) && selfColumnValue != BsonNull.Value)
                    {
                        if (leftSideField.DataType == DataType.String)
                        {
                            // The cell value is written back into the condition set, which stays
                            // visible to the caller when the sets came from
                            // TurnConditionSetsToMatchPhrases.
                            item.RightSidePhrase = selfColumnValue.ToString();
                            return TurnConditionSetToStringMatchPhrase(item);
                        }
                        dynamicTableRowValue = selfColumnValue;
                    }
                    else
                    {
                        // Same three-way OR as
                        // TurnConditionalExpressionWithoutRightSideToMatchPhrase uses for IsNull,
                        // built from raw $exists and $eq documents.
                        var filtersWithNullValue = new List<BsonDocument>
                        {
                            FilterNullPhraseForList(item.LeftSidePhrase, false),
                            FilterForDynamicTableEqualToMatchPhrase(item.LeftSidePhrase, string.Empty),
                            FilterForDynamicTableEqualToMatchPhrase(item.LeftSidePhrase, BsonNull.Value)
                        };

                        return TurnListOfCondtionPhraseToMatchPhraseWithOR(filtersWithNullValue);
                    }
                    break;
                case DocumentConditionalPhraseType.ChildTablesCellList:
                    if (rightTableCells[1].TryGetValue(item.RightSidePhrase, out var childColumnValue) && childColumnValue != BsonNull.Value)
                    {
                        if (leftSideField.DataType == DataType.String)
                        {
                            item.RightSidePhrase = childColumnValue.ToString();
                            return TurnConditionSetToStringMatchPhrase(item);
                        }
                        dynamicTableRowValue = childColumnValue;
                    }
                    else
                    {
                        var filtersWithNullValue = new List<BsonDocument>
                        {
                            FilterNullPhraseForList(item.LeftSidePhrase, false),
                            FilterForDynamicTableEqualToMatchPhrase(item.LeftSidePhrase, string.Empty),
                            FilterForDynamicTableEqualToMatchPhrase(item.LeftSidePhrase, BsonNull.Value)
                        };

                        return TurnListOfCondtionPhraseToMatchPhraseWithOR(filtersWithNullValue);
                    }
                    break;
                case DocumentConditionalPhraseType.List:
                    // Items are converted by the left column's type. IncludeList gives $in, and
                    // any other operator gives $nin.
                    listDynamicTableRowValue = ConvertListPhrasesToBsonList(item.RightSidePhrase, leftSideField.DataType, leftSideField.DataFormat);
                    if (item.ConditionalOperator != DynamicConditionalOperator.IncludeList)
                    {
                        return FilterForListNotIn(item.LeftSidePhrase, listDynamicTableRowValue);
                    }

                    return FilterForList(item.LeftSidePhrase, listDynamicTableRowValue);

                case DocumentConditionalPhraseType.Regex:
                    {
                        // The pattern is used unescaped and case-insensitively, as in
                        // FilterByRegex.
                        var mongoRegex = BsonRegularExpression.Create(new Regex(item.RightSidePhrase, RegexOptions.IgnoreCase));
                        return FilterForRegex(item.LeftSidePhrase, mongoRegex);
                    }

                case DocumentConditionalPhraseType.LikePattern:
                    return TurnSearchPatternToMatchPhrase(item);
            }

            // Kinds that broke out of the switch end in a typed comparison. This overload differs
            // from the FilterDefinition one only by its parameter order and return type.
            return TurnConditionAsPhraseToFilter(item.LeftSidePhrase, dynamicTableRowValue, item.ConditionalOperator);
        }
        private BsonDocument TurnListOfCondtionPhraseToMatchPhraseWithOR(List<BsonDocument> conditions)
        {
            var bsonArray = new BsonArray(conditions);
            // Wraps the documents in an $or array; an empty list gives $or with an empty array.
            return new BsonDocument { { "$or", bsonArray } };
        }

        private BsonDocument TurnListOfCondtionPhraseToMatchPhraseWithAndOr(List<BsonDocument> conditions)
        {
            var bsonArray = new BsonArray(conditions);
            // Wraps the documents in an $and array.
            return new BsonDocument { { "$and", bsonArray } };
        }

        private BsonDocument FilterNullPhraseForList(string leftSidePhrase, bool value)
        {
            // Builds {field: {$exists: value}}. False is used for the null tests and true for the
            // not-null tests.
            return new BsonDocument { { leftSidePhrase, new BsonDocument { { "$exists", value } } } };
        }


        /// <summary>
        /// These builders each produce one {field: {operator: value}} document for a comparison
        /// operator, and they are the building blocks of every typed match phrase.
        /// </summary>
        private BsonDocument FilterForDynamicTableGreaterToMatchPhrase(string leftSidePhrase, BsonValue value)
        {
            return new BsonDocument { { leftSidePhrase, new BsonDocument { { "$gt", value } } } };
        }

        private BsonDocument FilterForDynamicTableLessToMatchPhrase(string leftSidePhrase, BsonValue value)
        {
            return new BsonDocument { { leftSidePhrase, new BsonDocument { { "$lt", value } } } };
        }

        private BsonDocument FilterForDynamicTableEqualToMatchPhrase(string leftSidePhrase, BsonValue value)
        {
            return new BsonDocument { { leftSidePhrase, new BsonDocument { { "$eq", value } } } };
        }

        private BsonDocument FilterForDynamicTableNotEqualToMatchPhrase(string leftSidePhrase, BsonValue value)
        {
            return new BsonDocument { { leftSidePhrase, new BsonDocument { { "$ne", value } } } };
        }

        private BsonDocument FilterForDynamicTableGreatAndEqualToMatchPhrase(string leftSidePhrase, BsonValue value)
        {
            return new BsonDocument { { leftSidePhrase, new BsonDocument { { "$gte", value } } } };
        }

        private BsonDocument FilterForDynamicTableLessAndEqualToMatchPhrase(string leftSidePhrase, BsonValue value)
        {
            return new BsonDocument { { leftSidePhrase, new BsonDocument { { "$lte", value } } } };
        }


        /// <summary>
        /// $in and $nin take the converted items as a BSON array.
        /// </summary>
        private BsonDocument FilterForList(string leftSidePhrase, List<BsonValue> value)
        {
            return new BsonDocument { { leftSidePhrase, new BsonDocument { { "$in", new BsonArray(value) } } } };
        }


        private BsonDocument FilterForListNotIn(string leftSidePhrase, List<BsonValue> value)
        {
            return new BsonDocument { { leftSidePhrase, new BsonDocument { { "$nin", new BsonArray(value) } } } };
        }


        private BsonDocument FilterForRegex(string leftSidePhrase, BsonRegularExpression value)
        {
            return new BsonDocument { { leftSidePhrase, new BsonDocument { { "$regex", value } } } };
        }

        /// <summary>
        /// Builds the same null and true/false logic as
        /// TurnConditionalExpressionWithoutRightSideToFilter, but as raw $or and $and documents.
        /// </summary>
        private BsonDocument TurnConditionalExpressionWithoutRightSideToMatchPhrase(ConditionSet condition)
        {
            switch (condition.ConditionalOperator)
            {
                // Null means absent, empty string or BSON null, joined with $or.
                case DynamicConditionalOperator.IsNull:
                    var filtersv = new List<BsonDocument>
                    {
                        FilterNullPhraseForList(condition.LeftSidePhrase, false),
                        FilterForDynamicTableEqualToMatchPhrase(condition.LeftSidePhrase, string.Empty),
                        FilterForDynamicTableEqualToMatchPhrase(condition.LeftSidePhrase, BsonNull.Value)
                    };

                    return TurnListOfCondtionPhraseToMatchPhraseWithOR(filtersv);
                case DynamicConditionalOperator.IsNotNull:
                    // Not null means present, not an empty string and not BSON null, joined with
                    // $and.
                    var filters = new List<BsonDocument>
                    {
                        FilterNullPhraseForList(condition.LeftSidePhrase, true),
                        FilterForDynamicTableNotEqualToMatchPhrase(condition.LeftSidePhrase, string.Empty),
                        FilterForDynamicTableNotEqualToMatchPhrase(condition.LeftSidePhrase, BsonNull.Value)
                    };

                    return TurnListOfCondtionPhraseToMatchPhraseWithAndOr(filters);
                case DynamicConditionalOperator.IsTrue:
                    return FilterForDynamicTableEqualToMatchPhrase(condition.LeftSidePhrase, new BsonBoolean(value: true));
                case DynamicConditionalOperator.IsFalse:
                    return FilterForDynamicTableEqualToMatchPhrase(condition.LeftSidePhrase, new BsonBoolean(false));
                default:
                    // Operators other than these four give null. TurnConditionPhraseToMatchPhrase
                    // replaces that with an empty document, while TurnConditionSetsToMatchPhrases
                    // drops it.
                    return null;
            }
        }

        /// <summary>
        /// Maps each comparison operator to its single-field document. Contains uses the same
        /// leading-zero regex as the FilterDefinition version.
        /// </summary>
        private BsonDocument TurnConditionAsPhraseToFilter(string leftSidePhrase, BsonValue rightSideValue, DynamicConditionalOperator conditionalOperator)
        {
            switch (conditionalOperator)
            {
                case DynamicConditionalOperator.GreatThan:
                    return FilterForDynamicTableGreaterToMatchPhrase(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.LessThan:
                    return FilterForDynamicTableLessToMatchPhrase(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.Equal:
                    return FilterForDynamicTableEqualToMatchPhrase(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.NotEqual:
                    return FilterForDynamicTableNotEqualToMatchPhrase(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.GreaterThanAndEqual:
                    return FilterForDynamicTableGreatAndEqualToMatchPhrase(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.LessThanAndEqual:
                    return FilterForDynamicTableLessAndEqualToMatchPhrase(leftSidePhrase, rightSideValue);
                case DynamicConditionalOperator.IncludeString:
                    return FilterForRegex(leftSidePhrase, BsonRegularExpression.Create(new Regex(string.Format(@"^0*{0}$", Regex.Escape(rightSideValue?.ToString() ?? string.Empty)), RegexOptions.IgnoreCase)));
                default:
                    return null;
            }
        }

        /// <summary>
        /// String comparisons read RightSidePhrase directly. Ordering operators compare raw text,
        /// while equality, inequality and contains use escaped, case-insensitive regexes.
        /// </summary>
        private BsonDocument TurnConditionSetToStringMatchPhrase(ConditionSet item)
        {
            switch (item.ConditionalOperator)
            {
                case DynamicConditionalOperator.GreatThan:
                    // The string is converted to a BSON string value when the document is built.
                    return FilterForDynamicTableGreaterToMatchPhrase(item.LeftSidePhrase, item.RightSidePhrase);
                case DynamicConditionalOperator.LessThan:
                    return FilterForDynamicTableLessToMatchPhrase(item.LeftSidePhrase, item.RightSidePhrase);
                case DynamicConditionalOperator.GreaterThanAndEqual:
                    return FilterForDynamicTableGreatAndEqualToMatchPhrase(item.LeftSidePhrase, item.RightSidePhrase);
                case DynamicConditionalOperator.LessThanAndEqual:
                    return FilterForDynamicTableLessAndEqualToMatchPhrase(item.LeftSidePhrase, item.RightSidePhrase);
                case DynamicConditionalOperator.Equal:
                    {
                        // Anchored on both ends, so the whole value must equal the text, ignoring
                        // case.
                        var mongoRegex = BsonRegularExpression.Create(new Regex("^" + Regex.Escape(item.RightSidePhrase ?? string.Empty) + "$", RegexOptions.IgnoreCase));
                        return FilterForRegex(item.LeftSidePhrase, mongoRegex);
                    }
                case DynamicConditionalOperator.NotEqual:
                    {
                        // The negative lookahead excludes only the exact text; longer values that
                        // start with it still match.
                        var mongoRegex = BsonRegularExpression.Create(new Regex("^(?!" + Regex.Escape(item.RightSidePhrase ?? string.Empty) + "$).*", RegexOptions.IgnoreCase));
                        return FilterForRegex(item.LeftSidePhrase, mongoRegex);
                    }
                case DynamicConditionalOperator.IncludeString:
                    {
                        // Unanchored, so the escaped text may occur anywhere in the field.
                        var mongoRegex = BsonRegularExpression.Create(new Regex(Regex.Escape(item.RightSidePhrase ?? string.Empty), RegexOptions.IgnoreCase));
                        return FilterForRegex(item.LeftSidePhrase, mongoRegex);
                    }
                default:
                    return null;
            }
        }

        private BsonDocument TurnSearchPatternToMatchPhrase(ConditionSet item)
        {
            // SearchHelper returns the regex part and the exact-word list. The words are converted
            // to BSON values only when there are any.
            var searchParts = SearchHelper.GetRegexSearchParts(item.RightSidePhrase);
            var pattern = searchParts.Item1;
            var exactWords = searchParts.Item2;
            var bsonValues = new List<BsonValue>();

            if (ListHelper.HasItems(exactWords))
                bsonValues = exactWords.Select(BsonValue.Create).ToList();

            if (item.ConditionalOperator == DynamicConditionalOperator.IncludeListRegex)
            {
                // The start anchor is added only in the include branch here. Include matches
                // values starting with the pattern and, when words exist, also requires $nin on
                // them.
                pattern = "^" + pattern;
                var regex = BsonRegularExpression.Create(new Regex(pattern, RegexOptions.IgnoreCase));
                var filterQuery = FilterForRegex(item.LeftSidePhrase, regex);
                if (ListHelper.HasItems(bsonValues))
                {
                    var filter = FilterForListNotIn(item.LeftSidePhrase, bsonValues);
                    return TurnListOfCondtionPhraseToMatchPhraseWithAndOr(new List<BsonDocument> { filterQuery, filter });
                }

                return filterQuery;
            }

            if (item.ConditionalOperator == DynamicConditionalOperator.NotIncludeListRegex)
            {
                // The exclude branch uses the pattern without a start anchor inside the lookahead.
                // Values equal to an exact word are added back with $or.
                var regexWithNot = BsonRegularExpression.Create(new Regex("^(?!" + pattern + ").*", RegexOptions.IgnoreCase));
                var filterQuery = FilterForRegex(item.LeftSidePhrase, regexWithNot);
                if (ListHelper.HasItems(bsonValues))
                {
                    var filter = FilterForList(item.LeftSidePhrase, bsonValues);
                    return TurnListOfCondtionPhraseToMatchPhraseWithOR(new List<BsonDocument> { filterQuery, filter });
                }
                return filterQuery;
            }
            // Other operators have no like translation and give null.
            return null;
        }

        private string GetIndex(string dynamicExpression)
        {
            // Null or empty input gives an empty string, which callers such as the validators
            // treat as a missing value.
            if (String.IsNullOrEmpty(dynamicExpression))
            {
                return string.Empty;
            }
            else
            {
                // Returns the text between the first '[' and the next ']'. For x[15]y it returns
                // 15. If there is no '[', the search starts from the first character.
                string phrase = dynamicExpression.Substring(dynamicExpression.IndexOf("[", StringComparison.Ordinal) + 1);
                return phrase.Remove(phrase.IndexOf("]", StringComparison.Ordinal));
            }
        }

        private DateTime GetCorrectGregorianDate(string expression, string dataFormat)
        {
            // Eight characters are read as compact digits and split 4-2-2. Any other length takes
            // characters 0-3, 5-6 and 8-9, so whatever separator sits at positions 4 and 7 is
            // replaced by a dash. Both shapes become yyyy-MM-dd.
            var convertedDate = expression.Length == 8 ? expression.Substring(0, 4) + "-" + expression.Substring(4, 2) + "-" + expression.Substring(6, 2) : expression.Substring(0, 4) + "-" + expression.Substring(5, 2) + "-" + expression.Substring(8, 2);
            // A format starting with '#' treats the digits as a Persian date and converts them
            // with ToGeorgianDate. Other formats are parsed directly with DateTime.Parse.
            return dataFormat.StartsWith("#")
                ? convertedDate.ToGeorgianDate()
                : DateTime.Parse(convertedDate);
        }

        private List<BsonValue> ConvertListPhrasesToBsonList(string listPhrases, DataType dataType, string dataFormat)
        {
            // The right side's bracket content is split on commas without trimming. Each item is
            // converted by the left column's type, and types without a case add nothing.
            var phrases = listPhrases.Split(',');
            var bsons = new List<BsonValue>();

            foreach (var phrase in phrases)
            {
                // The conversions match TurnListSegmentToQuery, so the filter and match-phrase
                // paths give the same values for the same list.
                switch (dataType)
                {
                    case DataType.Int:
                        bsons.Add(new BsonInt64(long.Parse(phrase)));
                        break;
                    case DataType.String:
                    case DataType.List:
                        bsons.Add(new BsonString(phrase));
                        break;
                    case DataType.Numeric:
                        bsons.Add(new BsonDouble(double.Parse(phrase)));
                        break;
                    case DataType.Money:
                        bsons.Add(new BsonDecimal128(decimal.Parse(phrase)));
                        break;
                    case DataType.Date:
                        var convertedRightPhrase = GetCorrectGregorianDate(phrase, dataFormat);
                        bsons.Add(new BsonDateTime(convertedRightPhrase.AddUtcOffset()));
                        break;
                }
            }


            return bsons;
        }
        #endregion 
    }
}
