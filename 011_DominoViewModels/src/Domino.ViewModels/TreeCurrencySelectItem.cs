/*
 * Integer select item for a tree, carrying its currency type.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class TreeCurrencySelectItem : CommonSelectItem<int>
    {
        public CurrencyType CurrencyType { get; set; }
    }
}
