/*
 * Translates a textual mapping rule into a compiled predicate over BalanceData, and also into a
 * readable display string. Both public paths start with breakdownExpressionToPhrases, which scans
 * the rule twice. One scan keeps only the grouping and logic characters plus one extracted phrase
 * per bracketed condition (the aggregation). The other pulls each condition's operator, left side
 * and right side into a ConditionSet. TurnRuleToWhereClause builds one lambda per ConditionSet on
 * a shared parameter and folds them with a stack evaluator driven by the aggregation, while
 * TurnRuleToDisplayFormat substitutes condition text into it; both pair conditions with tokens
 * purely by order of appearance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.DomainClasses;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public class RuleTranslator : Translator, IRuleTranslator
    {

        public RuleTranslator()
        {
        }

        /// <summary>
        /// Overrides the base check by testing the whole rule against the aggregation-phrase
        /// pattern. TurnRuleToWhereClause does not call it, so a caller that needs validation has
        /// to call it first.
        /// </summary>
        public override bool IsValidExpression(string expression)
        {
            return RegexHandler.IsMatch(expression, MappingRulePatterns.ConditionAggregationPhrase, true);

        }

        /// <summary>
        /// Uses the ConditionAggregation pattern, unlike IsValidExpression, which uses the
        /// aggregation-phrase pattern.
        /// </summary>
        public bool IsValidAggregation(string expression)
        {
            return RegexHandler.IsMatch(expression, MappingRulePatterns.ConditionAggregation, true);

        }

        /// <summary>
        /// Builds the aggregation skeleton. Each '(' ')' '|' '&amp;' is copied as is, each '[' is
        /// replaced by the phrase getAccountAggregationPhrase extracts, and every other character
        /// is dropped.
        /// </summary>
        public string GetAggregationPhrase(string expression)
        {
            string temp = string.Empty;
            for (int i = 0; i < expression.Length; i++)
            {
                if (expression[i] == '(' || expression[i] == ')' || expression[i] == '|' || expression[i] == '&')
                {
                    temp = temp + expression[i];
                    continue;
                }

                if (expression[i] == '[')
                {
                    // The helper returns the index of the condition's last character, so the
                    // loop's i++ resumes right after it. When neither pattern matches, it returns
                    // i unchanged with an empty result, so only the '[' itself is skipped.
                    i = this.getAccountAggregationPhrase(expression, i, out string resut);
                    if (!string.IsNullOrEmpty(resut))
                        temp = temp + resut;
                }
            }
            return temp;
        }

        /// <summary>
        /// Non-regex conditions compare the length of Code with the integer right side; regex
        /// conditions test Code against the right side as a pattern. A right side that int.Parse
        /// cannot read throws FormatException.
        /// </summary>
        public Func<BalanceData, bool> TurnRuleToWhereClause(string expression)
        {
            var condition = this.breakdownExpressionToPhrases(expression);

            List<Expression<Func<BalanceData, bool>>> listOfExpressionSets = new List<Expression<Func<BalanceData, bool>>>();
            // All condition lambdas share this one parameter instance. The combining helpers
            // splice lambda bodies together and reuse the first lambda's parameter, which is valid
            // only because every body refers to this same instance.
            var param1 = Expression.Parameter(typeof(BalanceData), "param1");
            foreach (var item in condition.ConditionSets)
            {
                // Lambdas are added in ConditionSets order, and finalizeWhereClauseExpression
                // relies on that order when it pairs the n-th condition token with the n-th list
                // entry.
                listOfExpressionSets.Add(item.ConditionalOperator == DynamicConditionalOperator.Regex ? this.createExpressionRegex(item.RightSidePhrase, param1)
                   : this.createExpression(int.Parse(item.RightSidePhrase), item.ConditionalOperator, param1));
            }
            
            return this.finalizeWhereClauseExpression(condition.ConditionsAggregation, listOfExpressionSets);
           
        }

        public string TurnRuleToDisplayFormat(string expression)
        {
            var condition = this.breakdownExpressionToPhrases(expression);
            var resultExpression = condition.ConditionsAggregation;
            for (int i = 0; i < condition.ConditionSets.Count; i++)
            {
                var conditonItem = condition.ConditionSets[i];
                // The left side must parse as an integer. It is cast to RuleBase and replaced by
                // the Name of its resource field, so "3" becomes the name tied to RuleBase value
                // 3.
                conditonItem.LeftSidePhrase = ((RuleBase)int.Parse(conditonItem.LeftSidePhrase)).GetResourceField().Name;
                // Tokens are numbered from 1 while the list index starts at 0, hence i + 1.
                resultExpression = resultExpression.Replace(string.Format("c{0}", i + 1), conditonItem.ToString());
            }

            return resultExpression;
        }

        #region helper methods

        /// <summary>
        /// Starting at a '[', tries the exact-code pattern first and the exact-length pattern
        /// second on the rest of the rule; the first one that matches defines the condition text.
        /// </summary>
        private int getAccountAggregationPhrase(string rule, int charIndex, out string result)
        {
            result = string.Empty;
            //get the rest of rule
            var partialRule = rule.Substring(charIndex);
            string item;

            if (RegexHandler.IsMatch(partialRule, MappingRulePatterns.ExactCodePhrase, true))
            {
                var itemResult = RegexHandler.FindMatch(partialRule, MappingRulePatterns.ExactCodePhrase, true);
                // Keeps the match only up to three characters past the start of NumberSignPattern,
                // so the condition text (and the returned index) ends there rather than at the end
                // of the regex match.
                item = itemResult.Substring(0,
                    itemResult.IndexOf(MappingRulePatterns.NumberSignPattern, StringComparison.Ordinal) + 3);
            }
            else if (RegexHandler.IsMatch(partialRule, MappingRulePatterns.ExactLengthPhrase, true))
            {
                var lengthMatch = RegexHandler.FindMatch(partialRule, MappingRulePatterns.ExactLengthPhrase, true);
                item = lengthMatch.Substring(0,
                    lengthMatch.IndexOf(MappingRulePatterns.NumberSignPattern, StringComparison.Ordinal) + 3);
            }
            else
            {
                return charIndex;
            }

            result = this.getExactPhrase(item);
            // For example, a condition starting at index 5 whose kept text is 20 characters long
            // returns 24, the index of its last character.
            return charIndex + item.Length - 1;
        }

        /// <summary>
        /// Returns the text from the first EqualSignPattern up to, but not including, the next
        /// DoubleQuotePattern, trimmed. The result keeps the equal-sign text at its start.
        /// </summary>
        private string getExactPhrase(string item)
        {
            var tempResult = item.Substring(item.IndexOf(MappingRulePatterns.EqualSignPattern, StringComparison.OrdinalIgnoreCase));
            return tempResult.Remove(tempResult.IndexOf(MappingRulePatterns.DoubleQuotePattern, StringComparison.Ordinal)).Trim();
        }

        /// <summary>
        /// Takes the text after the first DoubleQuotePattern up to the last BracketPattern,
        /// trimmed; this is the part later split into operator and operands.
        /// </summary>
        private string getAccountNumber(string item)
        {
            var tempResult = item.Substring(item.IndexOf(MappingRulePatterns.DoubleQuotePattern, StringComparison.Ordinal) + 1);
            return tempResult.Remove(tempResult.LastIndexOf(MappingRulePatterns.BracketPattern, StringComparison.Ordinal)).Trim();
        }

        /// <summary>
        /// The two scans read the full rule independently, so aggregation tokens and ConditionSets
        /// line up only when both recognise the same bracketed conditions in the same order.
        /// </summary>
        private ConditionCollection breakdownExpressionToPhrases(string expression)
        {
            var conditionSetList = this.breakdownExpressionToRuleNumberAndAccountIds(expression);
            return new ConditionCollection()
            {
                ConditionsAggregation = GetAggregationPhrase(expression),
                ConditionSets = conditionSetList.Select(this.generateConditionPhrases).ToList(),
            };
        }

        /// <summary>
        /// Collects one Key/Value pair per bracketed condition, in order of appearance.
        /// </summary>
        private List<KeyValuePair> breakdownExpressionToRuleNumberAndAccountIds(string rule)
        {
            List<KeyValuePair> allItems = new List<KeyValuePair>();

            for (int i = 0; i < rule.Length; i++)
            {
                if (rule[i] == '(' || rule[i] == ')' || rule[i] == '|' || rule[i] == '&')
                    continue;
                if (rule[i] == '[')
                {
                    i = this.getIdToSwitchOn(rule, i, out KeyValuePair item);
                    // A '[' that matches neither pattern makes the whole result null rather than a
                    // partial list. breakdownExpressionToPhrases then hands that null to Select,
                    // which throws ArgumentNullException.
                    if (item == null)
                        return null;
                    allItems.Add(item);
                }
            }

            return allItems;
        }

        /// <summary>
        /// Uses the same pattern matching and index arithmetic as getAccountAggregationPhrase, but
        /// yields both parts of the condition instead of only the aggregation phrase.
        /// </summary>
        private int getIdToSwitchOn(string rule, int charIndex, out KeyValuePair result)
        {
            result = new KeyValuePair();
            //get the rest of rule
            var partialRule = rule.Substring(charIndex);
            string item;

            if (RegexHandler.IsMatch(partialRule, MappingRulePatterns.ExactCodePhrase, true))
            {
                var itemResult = RegexHandler.FindMatch(partialRule, MappingRulePatterns.ExactCodePhrase, true);
                item = itemResult.Substring(0,
                    itemResult.IndexOf(MappingRulePatterns.NumberSignPattern, StringComparison.Ordinal) + 3);
            }
            else if (RegexHandler.IsMatch(partialRule, MappingRulePatterns.ExactLengthPhrase, true))
            {
                var lengthMatch = RegexHandler.FindMatch(partialRule, MappingRulePatterns.ExactLengthPhrase, true);
                item = lengthMatch.Substring(0,
                    lengthMatch.IndexOf(MappingRulePatterns.NumberSignPattern, StringComparison.Ordinal) + 3);
            }
            else
            {
                result = null;
                return charIndex;
            }

            // Key equals what the aggregation scan emits for this condition, since both come from
            // getExactPhrase on the same text. Value is the inner text later turned into a
            // ConditionSet.
            result.Key = this.getExactPhrase(item);
            result.Value = this.getAccountNumber(item);
            return charIndex + item.Length - 1;
        }

        /// <summary>
        /// Splits a condition's inner text into three parts. The ExactComparePhrase match supplies
        /// the left side, breakdownMathSign supplies the operator text, and what follows that
        /// operator text supplies the right side. Each side is the content between its first pair
        /// of double-quote markers.
        /// </summary>
        private ConditionSet getConditionSet(string key)
        {
            var valuePart = this.extractArithmeticSignAndIndex(key);
            DynamicConditionalOperator symbol;
            string valueStr;
            symbol = this.breakdownMathSign(key, out valueStr);

            var conditionPhrase = this.getKeyPhrase(key, valueStr);
            return new ConditionSet()
            {
                LeftSidePhrase = this.fetchCompletePhrase(valuePart),
                RightSidePhrase = this.fetchCompletePhrase(conditionPhrase), ConditionalOperator = symbol
            };
        }

        private string extractArithmeticSignAndIndex(string key)
        {
            return RegexHandler.FindMatch(key, MappingRulePatterns.ExactComparePhrase, true);
        }

        /// <summary>
        /// Reads the text after the first BracketPattern, cut at the first QuestionSignPattern if
        /// one is present. It maps that text, lower-cased and trimmed, to an operator; unrecognised
        /// text maps to None.
        /// </summary>
        private DynamicConditionalOperator breakdownMathSign(string key, out string valueStr)
        {
            valueStr = string.Empty;
            string value = key.Substring(key.IndexOf(MappingRulePatterns.BracketPattern, StringComparison.Ordinal) + 1);
            value = value.Contains(MappingRulePatterns.QuestionSignPattern)
                ? value.Remove(value.IndexOf(MappingRulePatterns.QuestionSignPattern, StringComparison.Ordinal))
                : value;
            // valueStr keeps the untrimmed, original-case text so getKeyPhrase can find it
            // verbatim in the key.
            valueStr = value;
            var comparer = value.ToLower().Trim();

            switch (comparer)
            {
                case ">":
                    return DynamicConditionalOperator.GreaterThan;
                case "<":
                    return DynamicConditionalOperator.LessThan;
                case "=":
                    return DynamicConditionalOperator.Equal;
                case "not_equal":
                    return DynamicConditionalOperator.NotEqual;
                case "<=":
                    return DynamicConditionalOperator.LessThanOrEqual;
                case ">=":
                    return DynamicConditionalOperator.GreaterThanOrEqual;
                case "~=":
                    return DynamicConditionalOperator.Regex;
                default:
                    return DynamicConditionalOperator.None;
            }
        }

        /// <summary>
        /// Takes the key from the first occurrence of the operator text onward and deletes every
        /// occurrence of that text, leaving the right operand for fetchCompletePhrase.
        /// </summary>
        private string getKeyPhrase(string key, string valueStr)
        {
            return key.Substring(key.IndexOf(valueStr, StringComparison.Ordinal)).Replace(valueStr, string.Empty);
        }

        /// <summary>
        /// Null or empty input yields an empty string; otherwise returns the text between the first
        /// and second DoubleQuotePattern.
        /// </summary>
        private string fetchCompletePhrase(string content)
        {
            if (string.IsNullOrEmpty(content))
            {
                return string.Empty;
            }
            var firstTemp = content.Substring(content.IndexOf(MappingRulePatterns.DoubleQuotePattern, StringComparison.Ordinal) + 1);
            return firstTemp.Remove(firstTemp.IndexOf(MappingRulePatterns.DoubleQuotePattern, StringComparison.Ordinal));
        }

      

        /// <summary>
        /// Builds param =&gt; Regex.IsMatch(param.Code, pattern) by binding to the static IsMatch
        /// overload that takes an input string and a pattern string.
        /// </summary>
        private Expression<Func<BalanceData, bool>>
            createExpressionRegex(string accountId, ParameterExpression param)
        {

            var value = Expression.Property(param, "Code");
            var searchExpression = Expression.Constant(accountId);
            var regexExpression = Expression
                .Call(typeof(Regex), "IsMatch", null, new Expression[] { value, searchExpression });
           return Expression.Lambda<Func<BalanceData, bool>>(regexExpression, param);
        }

        /// <summary>
        /// Compares param.Code.Length, not the value of Code, with the integer. For example,
        /// GreaterThan with 4 accepts any Code of five or more characters.
        /// </summary>
        private Expression<Func<BalanceData, bool>>
            createExpression(int accountId, DynamicConditionalOperator symbol, ParameterExpression param)
        {
            var item = Expression.Property(param, "Code");
            var value = Expression.Constant(accountId);
            var nodeId = Expression.Property(item, "Length");
            return Expression.Lambda<Func<BalanceData, bool>>(
                this.changeExpressionBaseOnSymbol(nodeId, value, symbol), param);
        }

        private BinaryExpression changeExpressionBaseOnSymbol(MemberExpression left, ConstantExpression right,
            DynamicConditionalOperator symbol)
        {
            switch (symbol)
            {
                case DynamicConditionalOperator.GreaterThan:
                    return Expression.GreaterThan(left, right);
                case DynamicConditionalOperator.LessThan:
                    return Expression.LessThan(left, right);
                case DynamicConditionalOperator.Equal:
                    return Expression.Equal(left, right);
                case DynamicConditionalOperator.NotEqual:
                    return Expression.NotEqual(left, right);
                case DynamicConditionalOperator.GreaterThanOrEqual:
                    return Expression.GreaterThanOrEqual(left, right);
                case DynamicConditionalOperator.LessThanOrEqual:
                    return Expression.LessThanOrEqual(left, right);
                // None and Regex have no binary form here. The null body makes Expression.Lambda
                // in createExpression throw.
                default:
                    return null;
            }
        }


        /// <summary>
        /// Evaluates the aggregation with an operator stack and a predicate stack. It normalises
        /// first: "(*)" becomes "(c1)", every '*' becomes '&amp;' once "(c1)" is present, and
        /// "(&amp;)" becomes "(c1)", so these forms all mean the first condition alone.
        /// </summary>
        private Func<BalanceData, bool> finalizeWhereClauseExpression(string aggregationPhrase,
            List<Expression<Func<BalanceData, bool>>> listOfExpressionSets)
        {
            Stack<char> allOperations = new Stack<char>();
            Stack<Expression<Func<BalanceData, bool>>> allExpressions = new Stack<Expression<Func<BalanceData, bool>>>();

            string expression = aggregationPhrase;
            if (expression.Contains("(*)"))
            {
                expression = aggregationPhrase.Replace("(*)", "(c1)");
            }

            if (expression.Contains("(c1)"))
                expression = expression.Replace('*', '&');

            if (expression.Contains("(&)"))
            {
                expression = expression.Replace("(&)", "(c1)");
            }
            int j = 0;
            // Characters other than parentheses, '&', '|' and 'c' are ignored.
            for (int i = 0; i < expression.Length; i++)
            {
                if (expression[i] == '(' || expression[i] == '&' || expression[i] == '|')
                {
                    allOperations.Push(expression[i]);
                }

                else if (expression[i] == 'c')
                {

                    // A 'c' pushes the next lambda in list order, and the loop then skips the two
                    // characters after it. j counts the tokens consumed, so more tokens than list
                    // entries throws ArgumentOutOfRangeException.
                    allExpressions.Push(listOfExpressionSets[j]);
                    i += 2;
                    j++;
                }

                else if (expression[i] == ')')
                {
                    // On ')', operators are applied until the matching '(' is popped. The second
                    // predicate popped becomes the left operand, which keeps the written order.
                    // Operators within one pair fold right to left with no precedence, so A & B |
                    // C becomes A AND (B OR C).
                    var lastSign = allOperations.Pop();
                    while (lastSign != '(')
                    {

                        if (lastSign == '&')
                        {
                            var lastPredicate1 = allExpressions.Pop();
                            var lastPredicate2 = allExpressions.Pop();
                            allExpressions.Push(this.aggregateExpressionsWithOperation(lastPredicate2, lastPredicate1));
                        }

                        else if (lastSign == '|')
                        {
                            var lastPredicate1 = allExpressions.Pop();
                            var lastPredicate2 = allExpressions.Pop();
                            allExpressions.Push(this.aggregateExpressionsWithOperation(lastPredicate2, lastPredicate1, false));
                        }
                        lastSign = allOperations.Pop();
                    }

                    // Only '(' can end the loop above, so this pop-and-push leaves the predicate
                    // stack unchanged.
                    if (lastSign == '(')
                    {
                        var lastPredicate1 = allExpressions.Pop();
                        allExpressions.Push(lastPredicate1);
                    }
                }
            }

            // Operators still on the stack after the scan fold the same right-to-left way, and any
            // leftover '(' is popped without effect.
            if (allOperations.Any())
            {
                while (allOperations.Count > 0)
                {
                    var lastSign = allOperations.Pop();
                    if (lastSign == '&')
                    {
                        var lastPredicate1 = allExpressions.Pop();
                        var lastPredicate2 = allExpressions.Pop();
                        allExpressions.Push(this.aggregateExpressionsWithOperation(lastPredicate2, lastPredicate1));
                    }

                    else if (lastSign == '|')
                    {
                        var lastPredicate1 = allExpressions.Pop();
                        var lastPredicate2 = allExpressions.Pop();
                        allExpressions.Push(this.aggregateExpressionsWithOperation(lastPredicate2, lastPredicate1, false));
                    }
                }

            }
            // The single remaining predicate is compiled. An empty aggregation leaves nothing to
            // pop, so Pop throws InvalidOperationException.
            return allExpressions.Pop().Compile();
        }

        /// <summary>
        /// Joins the two bodies with AndAlso, so the right side is evaluated only when the left is
        /// true. It reuses expression1's parameter, which matches expression2's only because both
        /// were built on the shared parameter.
        /// </summary>
        private Expression<Func<BalanceData, bool>> aggregateExpressionsWithOperation(Expression<Func<BalanceData, bool>> expression1,
            Expression<Func<BalanceData, bool>> expression2)
        {
            var body = Expression.AndAlso(expression1.Body, expression2.Body);
            var param = expression1.Parameters[0];
            return Expression.Lambda<Func<BalanceData, bool>>(body, param);
        }

        /// <summary>
        /// Joins the two bodies with OrElse, which skips the right side when the left is true; it
        /// reuses the parameter the same way as the AND overload.
        /// </summary>
        private Expression<Func<BalanceData, bool>> aggregateExpressionsWithOperation(Expression<Func<BalanceData, bool>> expression1,
            Expression<Func<BalanceData, bool>> expression2, bool isAndLogic)
        {
            var body = Expression.OrElse(expression1.Body, expression2.Body);
            var param = expression1.Parameters[0];
            return Expression.Lambda<Func<BalanceData, bool>>(body, param);
        }

        /// <summary>
        /// Only the Value part, the text from getAccountNumber, feeds the ConditionSet; the Key is
        /// not read here.
        /// </summary>
        private ConditionSet generateConditionPhrases(KeyValuePair keyValuePair)
        {
            return this.getConditionSet(keyValuePair.Value);
        }

        #endregion
    }
}
