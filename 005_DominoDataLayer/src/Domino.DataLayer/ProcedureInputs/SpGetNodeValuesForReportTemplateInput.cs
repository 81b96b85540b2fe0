/*
 * Input for the report-template node-values procedure. It holds period and company type, node ids,
 * and value options: source, account type, accounting and signed flags, and the consolidated
 * company with its period.
 */
namespace Domino.DataLayer.ProcedureInputs
{
    using System.Collections.Generic;

    using Domino.CommonResource.Enums;
    using Domino.DataLayer.ProcedureInputs.CommonInputs;
    using Domino.DataLayer.SqlUserDefinedDataTypes;

    public class SpGetNodeValuesForReportTemplateInput : SpPeriodIdCompanyTypeInput
    {
        public SpGetNodeValuesForReportTemplateInput()
        {
            // Starts empty, so the list is never null when unset.
            this.NodeIdList = new List<DbIdListModel>();
        }

        public List<DbIdListModel> NodeIdList { get; set; }

        public ValueSource ValueSource { get; set; }

        public int ConsolidatedCompany { get; set; }

        public bool AccountingValue { get; set; }

        public bool Signed { get; set; }

        public int ConsolidatedCompanyPeriod { get; set; }

        public AccountType ValueAccountType { get; set; }
    }
}
