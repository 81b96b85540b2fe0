/*
 * Per-cell settings for a table template: financial period, value source and account types,
 * minus-sign display, percent, sign change, data type and decimals, zero and value display, and
 * rounding approach.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels.Contracts
{
    public interface ITableTemplateCellParam
    {
        int FinancialPeriod { get; set; }
        ValueSource ValueSource { get; set; }
        AccountType ValueAccountType { get; set; }
        bool MinusRedText { get; set; }
        bool MinusParenthese { get; set; }

        bool Percent { get; set; }

        /*Change sign */
        bool? Negate { get; set; }

        CellDataTypes DataType { get; set; }
        int Decimals { get; set; }

        AccountType AccountType { get; set; }

        ZeroDisplay ZeroDisplay { get; set; }

        ValueDisplay ValueDisplay { get; set; }

        RoundingApproach RoundingApproach { get; set; }
    }
}
