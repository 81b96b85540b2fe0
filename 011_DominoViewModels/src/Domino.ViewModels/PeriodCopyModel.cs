/*
 * Adds what a period copy needs to the period add fields: the base and destination periods, the
 * selected PeriodItems, and excluded trees, nodes, formulas and adjustment items. The constructor
 * creates every collection except PeriodItems. GetFolderControllers reads PeriodItems and maps the
 * selected items to ControllerName values.
 */
using Domino.CommonResource.Attributes;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class PeriodCopyModel : PeriodAddModel
    {
        public PeriodCopyModel()
        {
            Folders = new List<CopyRecordsConnection<int>>();
            RecalculationModel = new RecalculationModel();
            ExcludedTrees = new List<int>();
            ExcludedNodes = new List<SelectItem>();
            ExcludedNodeIdList = new List<int>();
            ExcludedNodeFormulas = new List<SelectItem>();
            ExcludedAdjustmentItems = new List<int>();
        }

        public int BasePeriodId { get; set; }
        public PeriodCopyType PeriodCopyType { get; set; }
        /// <summary>
        /// The constructor does not create this list, so GetFolderControllers throws a
        /// NullReferenceException if it is still null.
        /// </summary>
        public List<PeriodItems> PeriodItems { get; set; }
        public int? DestinationPeriodId { get; set; }
        public CompanyType CompanyType { get; set; }
        public List<CopyRecordsConnection<int>> Folders { get; set; }
        public RecalculationModel RecalculationModel { get; set; }
        public List<int> ExcludedTrees { get; set; }
        public List<SelectItem> ExcludedNodes { get; set; }
        public List<int> ExcludedNodeIdList { get; set; }
        public List<int> ExcludedAdjustmentItems { get; set; }
        public List<SelectItem> ExcludedNodeFormulas { get; set; }
        public string SourcePeriodName { get; set; }
        public int SourceReferencePeriod { get; set; }

        public string DestinationPeriodName { get; set; }

        public int DestinationReferencePeriod { get; set; }
        /// <summary>
        /// Checks the items in a fixed order and adds each controller at most once. For example,
        /// MappingActiveCoa with ReportSettings gives COA, MappingChartOfAccount and
        /// FinancialStatement.
        /// </summary>
        public List<ControllerName> GetFolderControllers()
        {
            var list = new List<ControllerName>();

            // The enum needs its full namespace here because, inside this class, the property
            // PeriodItems hides the type of the same name.
            if (PeriodItems.Contains(CommonResource.Enums.PeriodItems.DataConnection))
                list.Add(ControllerName.DataConnection);

            // MappingActiveCoa is tested here and again in the next check, so it alone adds both
            // COA and MappingChartOfAccount.
            if (PeriodItems.Contains(CommonResource.Enums.PeriodItems.MappingActiveCoa) ||
                PeriodItems.Contains(CommonResource.Enums.PeriodItems.MappingTargetCoa))
                list.Add(ControllerName.COA);

            if (PeriodItems.Contains(CommonResource.Enums.PeriodItems.MappingActiveCoa) ||
                PeriodItems.Contains(CommonResource.Enums.PeriodItems.MappingChartOfAccount))
                list.Add(ControllerName.MappingChartOfAccount);

            if (PeriodItems.Contains(CommonResource.Enums.PeriodItems.MappingActiveSheet) ||
                PeriodItems.Contains(CommonResource.Enums.PeriodItems.MappingTargetSheet))
                list.Add(ControllerName.MappingSheet);

            if (PeriodItems.Contains(CommonResource.Enums.PeriodItems.ReportSettings))
                list.Add(ControllerName.FinancialStatement);

            return list;
        }
    }
}
