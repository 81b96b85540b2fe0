/*
 * Declares checks and conversions for rule expression strings: validation, aggregation checks and
 * phrases, a display form, and a Func over BalanceData that can be used as an in-memory filter.
 */
using Domino.DomainClasses;
using System;

namespace Domino.ServiceLayer
{
    public interface IRuleTranslator
    {
        bool IsValidExpression(string expression);

        bool IsValidAggregation(string expression);

        string GetAggregationPhrase(string expression);

        Func<BalanceData, bool> TurnRuleToWhereClause(string expression);

        string TurnRuleToDisplayFormat(string expression);
    }
}
