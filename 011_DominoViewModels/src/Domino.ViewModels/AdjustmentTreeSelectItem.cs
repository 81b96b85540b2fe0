/*
 * Tree select-list item that extends TreeTypeModel with a value/text pair. It also holds an id,
 * name, code, value type, currency type, a cash-flow flag and a list of file ids, and Files starts
 * as an empty list.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class AdjustmentTreeSelectItem : TreeTypeModel
    {
        public AdjustmentTreeSelectItem()
        {
            Files = new List<int>();
        }
        public int Value { get; set; }
        public string Text { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public ValueType ValueType { get; set; }
        public CurrencyType CurrencyType { get; set; }
        public bool CashFlow { get; set; }
        public List<int> Files { get; set; }
    }
}
