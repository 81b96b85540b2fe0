/*
 * Mirrors every member of the cell param contract as plain properties, with no JSON key names,
 * default markers or constructor.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    /// <summary>
    /// Unlike TableTemplateCellParam, DataType is not preset to Number here, so a fresh instance
    /// keeps the enum's default.
    /// </summary>
    public class TableTemplateCellParamViewModel : Contracts.ITableTemplateCellParam
    {

        public int FinancialPeriod { get; set; }
        public ValueSource ValueSource { get; set; }
        public AccountType ValueAccountType { get; set; }
        public bool MinusRedText { get; set; }
        public bool MinusParenthese { get; set; }
        public bool Percent { get; set; }
        public bool? Negate { get; set; }
        public CellDataTypes DataType { get; set; }
        public int Decimals { get; set; }
        public AccountType AccountType { get; set; }
        public ZeroDisplay ZeroDisplay { get; set; }
        public ValueDisplay ValueDisplay { get; set; }
        public RoundingApproach RoundingApproach { get; set; }
    }
}
