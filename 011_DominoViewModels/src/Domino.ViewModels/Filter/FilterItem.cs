/*
 * One filter clause: a key, a condition, and an untyped value to compare against.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FilterItem
    {
        public string Key { get; set; }
        public object Value { get; set; }
        public FilterCondition Condition { get; set; }
    }
}
