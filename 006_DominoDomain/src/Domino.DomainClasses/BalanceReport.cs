/*
 * Balance report entity that adds a balance sheet reference to the shared BalanceReportBase
 * fields.
 */
using Domino.CommonResource.Contracts;
using Domino.DomainClasses.BaseModels;

namespace Domino.DomainClasses
{
    public class BalanceReport : BalanceReportBase,ISqlEntity
    {
        public int BalancSheetId { get; set; }
    }
}
