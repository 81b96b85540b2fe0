/*
 * Runs three report-table operations that share the service's repositories, mapper and unit of
 * work. Importing pairs contents from a backup file with newly created templates by position,
 * points each content at its new template, registers link sources and destinations, and saves
 * everything with one commit. The API preview takes the template with the given code from its
 * highest period and calculates it for the company that created it, then flattens the rows into a
 * list of cells. Saving custom report info merges the incoming items into the JSON list stored in
 * the period setting.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModel;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// محتوای جداول وارد شده از فایل پشتیبان را برای جداول تازه ساخته شده ثبت می کند
        /// (جداول به همان ترتیب فایل وارد شده اند)
        /// </summary>
        public void ImportReportTemplateContent(List<ExportedReportTemplate> sourceReportTemplates, List<TableTemplateViewModel> templates,
            int periodId, int companyId, CompanyType companyType)
        {
            // Pairs are made by index, so extra entries in the longer list are ignored; with 5
            // sources and 3 templates, only the first 3 are paired.
            var count = System.Math.Min(sourceReportTemplates.Count, templates.Count);
            for (var i = 0; i < count; i++)
            {
                // Sources without content are skipped, and the new id must be set here because
                // ImportReportContents receives these updated sources.
                if (sourceReportTemplates[i].ReportContent != null)
                    sourceReportTemplates[i].ReportContent.ReportTemplateId = templates[i].Id;
            }

            var contents = ImportReportContents(sourceReportTemplates, templates, companyType);
            // When there is nothing to import, the method returns before any commit.
            if (!CollectionHelpers.HasItems(contents))
                return;

            foreach (var content in contents)
            {
                // First throws if no template has the content's id.
                var template = mapper.Map<ReportTemplate>(templates.First(t => t.Id == content.ReportTemplateId));
                var data = mapper.Map<TableTemplateData>(content);
                // The mapped data takes the template's id before it is passed to the link methods.
                data.Id = template.Id;
                AddLinkSources(mapper.Map<TableTemplateDataViewModel>(data), template, periodId, companyId, companyType);
                AddLinkDestinationsForTemplate(data, periodId);
                // The content is only queued here and is saved by the single BulkCommit below.
                reportContents.Add(content);
            }

            unitOfWork.BulkCommit(0);
        }

        /// <summary>
        /// پیش نمایش جدول با کد آن برای سرویس بیرونی: آخرین جدول با این کد، در دوره و شرکت سازنده اش
        /// </summary>
        public ReportTableApiModel PreviewReportTemplateForApi(TableTemplateApiGetModel model)
        {
            // The highest PeriodId wins; among several templates with this code in that period,
            // the one the query happens to return first is used.
            var template = reportTemplates.Where(t => t.Code == model.Code)
                .OrderByDescending(t => t.PeriodId)
                .FirstOrDefault();
            if (template == null)
                return null;

            var period = periodService.GetPeriod(template.PeriodId);
            // The company is the category that created the template, read for the period's
            // reference period.
            var company = companyService.Get(template.CreatedByCategoryId, period.ReferencePeriod);

            var options = new TableTemplatePreviewOptions
            {
                TableTemplateId = template.Id,
                CurrentCompanyPeriodId = template.PeriodId,
                ReferencePeriod = period.ReferencePeriod,
                CurrentCompanyId = company.Id,
                CurrentCompanyType = company.CompanyType,
                CurrentCompanyName = company.Name
            };
            options.SetDefaults(GetDefaultTemplatePreviewOptions(template.PeriodId, company.Id));
            // AmountType is set after SetDefaults, so the caller's amount type overrides any
            // default.
            options.AmountType = model.AmountType;

            var result = CalculateReportTableData(options);
            // A missing result is reported as null, the same as an unknown code.
            if (result?.Model == null)
                return null;

            // Cells are flattened row by row, keeping each cell's row, column, address and value.
            return new ReportTableApiModel
            {
                Name = result.Model.Name,
                Cells = result.Model.ReportRows
                    .SelectMany(row => row.RowCells)
                    .Select(cell => new ReportCellApiModel
                    {
                        Row = cell.Row,
                        Col = cell.Col,
                        Address = cell.Address,
                        Value = cell.Value
                    }).ToList()
            };
        }

        /// <summary>
        /// ثبت اطلاعات سفارشی گزارش در تنظیمات دوره: هر مورد با الگوی خود به پیشوند، متن و پسوند شکسته می شود
        /// </summary>
        public void SaveCustomReportInfo(SetCustomReportInfoModel model)
        {
            var saved = settingService.GetPeriodSettingValue(model.PeriodId, PeriodSettingKey.CustomReportInfo);
            // An empty or whitespace setting starts a new empty list.
            var customInfoList = string.IsNullOrWhiteSpace(saved)
                ? new List<CustomReportInfoModel>()
                : saved.ListFromJson<CustomReportInfoModel>();

            foreach (var item in model.List)
            {
                // ExtractParts runs first because the copy below reads Prefix, Text and PostFix.
                item.ExtractParts();
                // Entries with the same CellInfoType and Value are replaced, so each pair is
                // stored once, and a later duplicate in model.List overrides an earlier one.
                customInfoList.RemoveAll(info => info.CellInfoType == item.CellInfoType && info.Value == item.Value);
                customInfoList.Add(new CustomReportInfoModel
                {
                    CellInfoType = item.CellInfoType,
                    Value = item.Value,
                    Prefix = item.Prefix,
                    PostFix = item.PostFix,
                    Text = item.Text
                });
            }

            var setting = new PeriodSettingViewModel
            {
                PeriodId = model.PeriodId,
                Key = PeriodSettingKey.CustomReportInfo,
                Value = customInfoList.ListToJson()
            };

            // The whole merged list is written back as JSON and replaces the stored value.
            settingService.SetPeriodSettingValue(setting);
        }
    }
}
