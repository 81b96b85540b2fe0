/*
 * Turns one Excel export request into the typed model that a given export needs. Each For* method
 * deserializes the text of the inherited InputData with the inherited SerializerSettings, then
 * copies some of this request's period, reference period, company and company type fields onto the
 * result. Those copies happen after deserialization, so they override any same-named values inside
 * InputData. The caller picks which method to call, and each call deserializes anew.
 */
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class ExcelGenerateModel : ObjectReceiver
    {
        public int PeriodId { get; set; }
        public int ReferencePeriod { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }

        public string CompanyName { get; set; }

        /// <summary>
        /// ReferencePeriod is copied into ReferencePeriodId, and the company id and type are copied
        /// as they are.
        /// </summary>
        public DynamicTableExcelModel ForDynamicTable()
        {
            var result = JsonConvert.DeserializeObject<DynamicTableExcelModel>(InputData.ToString(), SerializerSettings);
            result.CompanyId = CompanyId;
            result.PeriodId = PeriodId;
            result.CompanyType = CompanyType;
            result.ReferencePeriodId = ReferencePeriod;
            return result;
        }

        public BalanceReportBaseFilter ForWorksheetType()
        {
            return JsonConvert.DeserializeObject<BalanceReportBaseFilter>(InputData.ToString(), SerializerSettings);
        }

        /// <summary>
        /// CompanyId goes to GroupId when CompanyType is Group and to CompanyId otherwise, so the
        /// other field keeps whatever InputData held; for example, Group with CompanyId 7 sets
        /// GroupId to 7.
        /// </summary>
        public BalanceReportFilterModel ForWorksheetCompleteReport()
        {
            var result = JsonConvert.DeserializeObject<BalanceReportFilterModel>(InputData.ToString(), SerializerSettings);
            result.PeriodId = PeriodId;
            result.ReferencePeriodId = ReferencePeriod;
            result.CompanyType = CompanyType;
            if (CompanyType == CompanyType.Group)
            {
                result.GroupId = CompanyId;
            }
            else
            {
                result.CompanyId = CompanyId;
            }
            return result;
        }
        /// <summary>
        /// Applies the same period, reference period and company routing as
        /// ForWorksheetCompleteReport, on the trial column filter.
        /// </summary>
        public TrialColumnFilterModel ForWorksheetTrialColumnReport()
        {
            var result = JsonConvert.DeserializeObject<TrialColumnFilterModel>(InputData.ToString(), SerializerSettings);
            result.PeriodId = PeriodId;
            result.ReferencePeriodId = ReferencePeriod;
            result.CompanyType = CompanyType;
            if (CompanyType == CompanyType.Group)
            {
                result.GroupId = CompanyId;
            }
            else
            {
                result.CompanyId = CompanyId;
            }
            return result;
        }
        /// <summary>
        /// Here CompanyId always lands in GroupId, whatever CompanyType is, and the company type
        /// itself is not copied.
        /// </summary>
        public TotalColumnFilterModel ForWorksheetTotalColumnReport()
        {
            var result = JsonConvert.DeserializeObject<TotalColumnFilterModel>(InputData.ToString(), SerializerSettings);
            result.PeriodId = PeriodId;
            result.GroupId = CompanyId;
            result.ReferencePeriodId = ReferencePeriod;
            return result;
        }

        /// <summary>
        /// Only the period is injected, and ForExcel is forced to true regardless of InputData.
        /// </summary>
        public BalanceDataFilterModel ForBalanceData()
        {
            var result = JsonConvert.DeserializeObject<BalanceDataFilterModel>(InputData.ToString(), SerializerSettings);
            result.PeriodId = PeriodId;
            result.ForExcel = true;
            return result;
        }

        /// <summary>
        /// Request values go into the Current* fields, and ForExcel is forced to true.
        /// </summary>
        public TableTemplatePreviewOptions ForTableTemplate()
        {
            var output = JsonConvert.DeserializeObject<TableTemplatePreviewOptions>(InputData.ToString(), SerializerSettings);
            output.CurrentCompanyPeriodId = PeriodId;
            output.CurrentCompanyId = CompanyId;
            output.CurrentCompanyType = CompanyType;
            output.CurrentCompanyName = CompanyName;
            output.ForExcel = true;
            output.ReferencePeriod = ReferencePeriod;
            return output;
        }

        public TreeExcelInfo ForTree()
        {
            var output = JsonConvert.DeserializeObject<TreeExcelInfo>(InputData.ToString(), SerializerSettings);
            output.CompanyId = CompanyId;
            output.PeriodId = PeriodId;
            output.CompanyType = CompanyType;
            return output;
        }

        public DynamicTableSearchModel ForDynamicTableSearching()
        {
            var result = JsonConvert.DeserializeObject<DynamicTableSearchModel>(InputData.ToString(), SerializerSettings);
            result.PeriodId = PeriodId;
            result.ReferencePeriod = ReferencePeriod;
            return result;
        }

        /// <summary>
        /// Declared to return the interface but deserializes the concrete RuleExcelModel; no
        /// request fields are injected.
        /// </summary>
        public IRuleExcelMode ForMappingRuleType()
        {
            return JsonConvert.DeserializeObject<RuleExcelModel>(InputData.ToString(), SerializerSettings);
        }
        public RulePreviewModel ForMappingRulePreview()
        {
            var result = JsonConvert.DeserializeObject<RulePreviewModel>(InputData.ToString(), SerializerSettings);
            result.PeriodId = PeriodId;
            result.ForExcel = true;
            // Falls back to "code" only when SortProperty came back null; an empty string is kept
            // as given.
            result.SortProperty = result.SortProperty ?? "code";
            return result;
        }

        public RuleResultModel ForMappingRuleResult()
        {
            var result = JsonConvert.DeserializeObject<RuleResultModel>(InputData.ToString(), SerializerSettings);
            result.PeriodId = PeriodId;
            return result;
        }

        /// <summary>
        /// Returns InputData as deserialized; none of this request's fields are applied.
        /// </summary>
        public IdPeriodIdHolder ForGroupPeriod()
        {
            return JsonConvert.DeserializeObject<IdPeriodIdHolder>(InputData.ToString(), SerializerSettings);
        }

        /// <summary>
        /// A missing Id gives null, and a JSON null input gives a null holder, so reading Id
        /// throws.
        /// </summary>
        public string ForStringId()
        {
            return JsonConvert.DeserializeObject<IdHolderModel<string>>(InputData.ToString(), SerializerSettings).Id;
        }

        /// <summary>
        /// A missing Id gives 0, and a JSON null input gives a null holder, so reading Id throws.
        /// </summary>
        public int ForIntId()
        {
            return JsonConvert.DeserializeObject<IdHolderModel<int>>(InputData.ToString(), SerializerSettings).Id;
        }
        /// <summary>
        /// Expects InputData to be a JSON array of integers.
        /// </summary>
        public List<int> ForIntList()
        {
            return JsonConvert.DeserializeObject<List<int>>(InputData.ToString(), SerializerSettings);
        }
    }
}
