/*
 * Financial statement PDF request carrying Content text, amount and display types, reference
 * period, and company id, type and name, with the members of IdNameHolderModel<int>.
 */
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FinancialStatementPdfRequest:IdNameHolderModel<int>
    {
        public string Content { get; set; }

        public AmountType AmountType { get; set; }

        public DisplayType DisplayType { get; set; }

        public int ReferencePeriod { get; set; }

        public int CompanyId { get; set; }

        public CompanyType CompanyType { get; set; }
        public string CompanyName { get; set; }

    }
}
