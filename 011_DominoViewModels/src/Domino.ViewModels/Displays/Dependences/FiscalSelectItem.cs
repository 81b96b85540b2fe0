/*
 * Select item that also carries a currency type.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FiscalSelectItem : SelectItem
    {
        public CurrencyType CurrencyType { get; set; }
    }
}
