/*
 * Manages a period's custom report cell info, kept as a JSON list in the period setting keyed
 * CustomReportInfo. Reads first run ReFormatCustomReportInfo, which rewrites older cell types into
 * grouped types told apart by Value. Reads then lay the stored entries over a default list,
 * matching on CellInfoType and Value together. Reset and delete clear Text on chosen entries and
 * save the whole list back. The class also builds template preview options, flags templates that
 * hold linker cells, and fills in missing template summaries page by page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Entity;
using Domino.Utility.Extensions;
using AutoMapper;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Newtonsoft.Json;
using Domino.ViewModels;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Constants;
using Domino.ViewModel;
using Domino.ServiceLayer.ReportGenerator;
using System.Data.SqlClient;
using System.Linq.Expressions;

namespace Domino.ServiceLayer
{
    public partial class ReportGeneratorService : IReportGeneratorService
    {
        /// <summary>
        /// Rewrites the stored list into the grouped layout, doing nothing when the setting is
        /// blank or when any entry already has type CompanyName.
        /// </summary>
        public void ReFormatCustomReportInfo(int periodId)
        {
            var px = settingService.GetPeriodSettingValue(periodId, PeriodSettingKey.CustomReportInfo);
			if (string.IsNullOrWhiteSpace(px))
				return;

            var customInfoList = px.ListFromJson<CustomReportInfoModel>();
			if (customInfoList.Any(c => c.CellInfoType == CellInfoType.CompanyName))
				return;

			foreach (var info in customInfoList)
            {
                // Each family's three variants fold into one type with Value 1, 2 or 3 for Short,
                // EndOfPeriodCommentary and Through, e.g. ThroughYear becomes StatementDate with
                // Value 3; compounding-parameter and all other types are left as they are.
                switch (info.CellInfoType)
                {
                    case CellInfoType.ShortYear:
                        {
                            info.CellInfoType = CellInfoType.StatementDate;
                            info.Value = 1;
                            break;
                        }
                    case CellInfoType.EndOfPeriodCommentaryYear:
                        {
                            info.CellInfoType = CellInfoType.StatementDate;
                            info.Value = 2;
                            break;
                        }
                    case CellInfoType.ThroughYear:
                        {
                            info.CellInfoType = CellInfoType.StatementDate;
                            info.Value = 3;
                            break;
                        }
                    case CellInfoType.ShortDescription:
                        {
                            info.CellInfoType = CellInfoType.StatementType;
                            info.Value = 1;
                            break;
                        }
                    case CellInfoType.EndOfPeriodCommentaryType:
                        {
                            info.CellInfoType = CellInfoType.StatementType;
                            info.Value = 2;
                            break;
                        }
                    case CellInfoType.ThroughDescription:
                        {
                            info.CellInfoType = CellInfoType.StatementType;
                            info.Value = 3;
                            break;
                        }
                    case CellInfoType.ShortClassDescription:
                        {
                            info.CellInfoType = CellInfoType.StatementClassDescription;
                            info.Value = 1;
                            break;
                        }
                    case CellInfoType.EndOfPeriodCommentaryClassDescription:
                        {
                            info.CellInfoType = CellInfoType.StatementClassDescription;
                            info.Value = 2;
                            break;
                        }
                    case CellInfoType.ThroughClassDescription:
                        {
                            info.CellInfoType = CellInfoType.StatementClassDescription;
                            info.Value = 3;
                            break;
                        }
                    case CellInfoType.ShortCompoundingParameter:
                    case CellInfoType.EndOfPeriodCommentaryCompoundingParameter:
                    case CellInfoType.ThroughCompoundingParameter:
                    default:
                        {
                            break;
                        }
                }
            }

			var setting = new PeriodSettingViewModel
			{
				PeriodId = periodId,
				Key = PeriodSettingKey.CustomReportInfo,
				Value = customInfoList.ListToJson()
			};

			// The whole list is saved back even when no entry changed.
			settingService.SetPeriodSettingValue(setting);
		}

		/// <summary>
		/// The reformat runs first because the matching below compares against the grouped types;
		/// the setting is then read again so the rewritten JSON is the one used.
		/// </summary>
		public List<CustomReportInfoViewModel> GetCustomReportInfos(int periodId, string companyName)
		{
			//Order and change of the custom report info types need some adaptation
			ReFormatCustomReportInfo(periodId);

			var result = GetDefaultReportInfoList(periodId, companyName);
		    var px = settingService.GetPeriodSettingValue(periodId, PeriodSettingKey.CustomReportInfo);
			if (!string.IsNullOrWhiteSpace(px))
			{
				var custom = px.ListFromJson<CustomReportInfoModel>();
				foreach (var item in result)
				{
					// Only the first stored entry with the same type and Value is applied;
					// defaults without a stored match keep their default content.
					var checkItem = custom.FirstOrDefault(u => u.CellInfoType == item.CellInfoType && u.Value == item.Value);
					if (checkItem != null)
					{
						item.FillDataToEdit(checkItem);
					}
				}
			}

			// Trimming happens after the stored data is applied, so stored text is trimmed as
			// well; only the returned models change, not the saved setting.
			result.ForEach(TrimText);

			return result;
		}

		/// <summary>
		/// Stops at the first item whose pattern is invalid and reports its 1-based position, e.g.
		/// a failing third item gives "{Index}" = "3"; returns null when every item passes or the
		/// list is empty.
		/// </summary>
		public ErrorMessage ValidateCustomReportInfo(List<CustomReportInfoViewModel> list)
		{
			int index = 1;
			foreach (var item in list)
			{
				if (!item.IsPatternValid())
					return new ErrorMessage
					{
						Code = ErrorCodes.InvalidCustomReportInfoFormat,
						KeyValues = { new KeyValuePair { Key = "{Index}", Value = $"{index}"} }
					};

				index++;
			}

			return null;
		}

		/// <summary>
		/// Clears only Text on entries whose type is listed, leaving Prefix and PostFix; the list
		/// is saved again even if nothing matched.
		/// </summary>
		public void ResetCustomReportInfo(int periodId, List<CellInfoType> infoTypesToReset)
		{
		    var px = settingService.GetPeriodSettingValue(periodId, PeriodSettingKey.CustomReportInfo);
			if (string.IsNullOrWhiteSpace(px))
				return;

            var customInfoList = px.ListFromJson<CustomReportInfoModel>();
			foreach (var info in customInfoList)
			{
				if (!infoTypesToReset.Contains(info.CellInfoType))
					continue;

				info.Text = string.Empty;
			}

			var setting = new PeriodSettingViewModel
			{
				Key = PeriodSettingKey.CustomReportInfo,
				Value = customInfoList.ListToJson(),
				PeriodId = periodId
			};
			settingService.SetPeriodSettingValue(setting);
		}

		/// <summary>
		/// متن اطلاعات گزارش بدون فاصله های آغاز و پایان
		/// </summary>
		private void TrimText(CustomReportInfoViewModel info)
		{
			info.Text = info.Text?.Trim();
			info.Prefix = info.Prefix?.Trim();
			info.PostFix = info.PostFix?.Trim();
		}

		/// <summary>
		/// اطلاعات گزارشی که به یک دوره مقایسه ای (سال های پیشین) وابسته است
		/// </summary>
		private static bool IsComparativePeriodInfo(CellInfoType cellInfoType)
		{
			// Lists the twelve cell types tied to a comparative period, so that clearing by
			// comparative in DeleteCustomReportInfoForPeriods touches no other entries.
			switch (cellInfoType)
			{
				case CellInfoType.FirstComparativePeriod:
				case CellInfoType.SecondComparativePeriod:
				case CellInfoType.ThirdComparativePeriod:
				case CellInfoType.ComparativePeriod:
				case CellInfoType.ComparativeDate:
				case CellInfoType.ComparativeYear:
				case CellInfoType.PeriodDateFCP:
				case CellInfoType.PeriodDateSCP:
				case CellInfoType.PeriodDateTCP:
				case CellInfoType.YearFCP:
				case CellInfoType.YearSCP:
				case CellInfoType.YearTCP:
					return true;
				default:
					return false;
			}
		}

		public void DeleteCustomReportInfoForPeriods(int periodId, List<int> comparatives)
		{
		    var px = settingService.GetPeriodSettingValue(periodId, PeriodSettingKey.CustomReportInfo);
			if (string.IsNullOrWhiteSpace(px))
				return;

            var customInfoList = px.ListFromJson<CustomReportInfoModel>();
			// For comparative-period entries, Value is checked against the given comparatives
			// list, and only matching entries lose their Text.
			foreach (var info in customInfoList.Where(u => IsComparativePeriodInfo(u.CellInfoType)).ToList())
			{
				if (!comparatives.Contains(info.Value))
					continue;

				info.Text = string.Empty;
			}

			var setting = new PeriodSettingViewModel
			{
				Key = PeriodSettingKey.CustomReportInfo,
				Value = customInfoList.ListToJson(),
				PeriodId = periodId
			};
			settingService.SetPeriodSettingValue(setting);
		}

		/// <summary>
		/// Works like GetCustomReportInfos but starts from the list for an amount type and given
		/// comparatives, fills for display, and does not reformat or trim.
		/// </summary>
		private List<CustomReportInfoViewModel> BuildReportInfoList(int periodId, string companyName, AmountType type, PeriodsCollection comparatives)
		{
			var result = ReportInfoContainer.GetList(companyName, type, comparatives);
		    var px = settingService.GetPeriodSettingValue(periodId, PeriodSettingKey.CustomReportInfo);
			if (!string.IsNullOrWhiteSpace(px))
			{
				var custom = px.ListFromJson<CustomReportInfoModel>();
				foreach (var item in result)
				{
					var checkItem = custom.FirstOrDefault(u => u.CellInfoType == item.CellInfoType && u.Value == item.Value);
					if (checkItem != null)
					{
						item.FillDataToDisplay(checkItem, type);
					}
				}
			}

			return result;
		}

        private List<CustomReportInfoViewModel> GetDefaultReportInfoList(int periodId, string companyName)
		{
			var comparatives = BuildPeriodsCollection(periodId);
			return ReportInfoContainer.GetDefaultList(companyName, comparatives);
        }

        /// <summary>
        /// Loads all comparative periods in one call, then walks the current period's comparative
        /// links to copy each link's Order; a link whose period is not returned is skipped.
        /// </summary>
        private PeriodsCollection BuildPeriodsCollection(int periodId)
        {
            var currentPeriod = periodService.GetPeriod(periodId);
            var comparativeIds = currentPeriod.ComparativePeriods.Select(c => c.Id).ToList();
            var comparativeDomains = periodService.GetPeriodList(comparativeIds);
            var data = new PeriodsCollection
            {
                CurrentPeriod = mapper.Map<TemplatePeriodModel>(currentPeriod)
            };
            foreach (var comparative in currentPeriod.ComparativePeriods)
            {
                var period = comparativeDomains.FirstOrDefault(u => u.Id == comparative.Id);
                if (period != null)
                {
                    var viewModel = mapper.Map<TemplatePeriodModel>(period);
                    viewModel.Order = comparative.Order;
                    data.ComparativePeriods.Add(viewModel);
                }
            }

            return data;
        }

		public DefaultTemplatePreviewModel GetDefaultTemplatePreviewOptions(int periodId, int companyId, List<ComparativePeriod> comparativePeriods = null)
		{
			var setting = settingService.GetPeriodSettingValue(periodId, PeriodSettingKey.TemplatePreviewOption);
			// When the caller passes no comparatives, the period's own comparatives are used, both
			// for a fresh model and for filling a stored one.
			comparativePeriods = comparativePeriods ?? periodService.GetPeriodComparatives(periodId);
			if (string.IsNullOrWhiteSpace(setting))
				return new DefaultTemplatePreviewModel(comparativePeriods);

			var allPeriodIds = periodService.GetAllPeriodsOfCompanyIdList(companyId);
			var viewModel = JsonConvert.DeserializeObject<DefaultTemplatePreviewModel>(setting);
			// A stored model with no comparative periods is filled from the current comparatives
			// before the Id checks below.
			if (viewModel.ComparativePeriods == null || !CollectionHelpers.HasItems(viewModel.ComparativePeriods))
			{
				viewModel.FillWithComparativePeriods(comparativePeriods);
			}

			// Entries with Id 0 are flagged AutoSet, and FillAutoSetComparatives then works from
			// the company's period id list.
			if (viewModel.ComparativePeriods.Any(c => c.Id == 0))
			{
				viewModel.ComparativePeriods.ForEach(c =>
				{
					if (c.Id == 0)
					{
						c.AutoSet = true;
					}
				});
			}
			viewModel.FillAutoSetComparatives(comparativePeriods, allPeriodIds);

			return viewModel;
		}

		/// <summary>
		/// Runs the GetTemplatesForLinking procedure with the period id as a typed SQL parameter,
		/// then sets Linked on every template whose rows contain any linker cell in one update by
		/// query.
		/// </summary>
		public void MarkLinkedTemplates(int periodId)
		{

			var parameters = new[] {
				new SqlParameter
				{
					ParameterName = "@PeriodId",
					SqlDbType = SqlDbType.Int,
					Value = periodId
				}
			};

			var templates = unitOfWork.GetRows<ReportContent>("EXEC [GetTemplatesForLinking] @PeriodId", parameters).ToList();
			if (!CollectionHelpers.HasItems(templates))
				return;

			var templateIds = new List<int>();

			foreach (var template in templates)
			{
				// A template counts as linked if any cell in any of its rows is a linker.
				if (template.ReportRows.SelectMany(c => c.RowCells).Any(c => c.IsLinker()))
					templateIds.Add(template.ReportTemplateId);
			}

			if (CollectionHelpers.HasItems(templateIds))
				unitOfWork.UpdateFromQuery<ReportContent>(c => templateIds.Contains(c.ReportTemplateId), c => new ReportContent { Linked = true });
		}

		public void SetSummaryForAllTemplates()
		{

			// The ids are taken once at the start, so saving summaries during the loop does not
			// change which templates fall on later pages.
			var count = reportTemplates.Count(x => x.ReportContent.Summary == null);
			var templateIds = reportTemplates.Where(x => x.ReportContent.Summary == null).OrderBy(t => t.Id).Select(t => t.Id).ToList();

			const int page = 10;

			// Ceiling division, e.g. 25 templates gives 2 full pages plus 1 for the remainder, so
			// pages of 10, 10 and 5.
			var totalPages = count / page;
			totalPages = count % page == 0 ? totalPages : totalPages + 1;


			for (var i = 0; i < totalPages; i++)
			{
				var pageIds = templateIds.Skip(i * page).Take(page).ToList();
				// Each page loads its templates with their content, so only ten are tracked at a
				// time.
				var templates = reportTemplates.Include(v => v.ReportContent)
					.Where(x => pageIds.Contains(x.Id))
					.OrderBy(t => t.Id)
					.ToList();

				foreach (var template in templates)
				{
					var reportContent = template.ReportContent;
					if (reportContent == null)
						continue;

					// Balance sheet, profit and loss and cash flow templates get a node-based
					// summary starting from an empty node map.
					if (template.TemplateTableType == TemplateTableType.BalanceSheet ||
						template.TemplateTableType == TemplateTableType.ProfitAndLossStatement ||
						template.TemplateTableType == TemplateTableType.CashFlowStatement)
					{
						var summary = BuildSummaryWithNodes(reportContent.ReportRows, new Dictionary<int, List<NodeViewModel>>());

						reportContent.UpdateSummary(summary);
						unitOfWork.MarkAsChanged(reportContent);
						continue;
					}

					// Report templates get a table summary; templates of any other type are loaded
					// but left unchanged.
					if (template.TemplateTableType == TemplateTableType.Report)
					{
						var summary = BuildTableSummary(reportContent.ReportRows, string.Empty);

						reportContent.UpdateSummary(summary);
						unitOfWork.MarkAsChanged(reportContent);
					}
				}

				// Committing once per page keeps each batch small; a failure on a later page does
				// not undo pages already committed.
				unitOfWork.BulkCommit();
			}
		}


	}
}
