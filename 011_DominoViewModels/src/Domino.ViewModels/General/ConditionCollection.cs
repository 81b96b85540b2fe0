/*
 * Several condition sets plus a string that describes how they are combined.
 */
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ConditionCollection
    {
        public List<ConditionSet> ConditionSets { get; set; }
        public string ConditionsAggregation { get; set; }
    }
}
