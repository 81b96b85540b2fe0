using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Patterns;
using Domino.DataLayer;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.FileIO.Excel;
using Domino.FileIO.Html;
using Domino.FileIO.Pdf;
using Domino.Security;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using Newtonsoft.Json;

namespace Domino.ServiceLayer
{
    public partial class FinancialStatementService : IFinancialStatementService
    {
        private readonly IUnitOfWork _uow;
        private readonly IMapper _mapper;
        private readonly IFluentValidationService _validationService;
        /// <summary>
        /// Obtained once from the unit of work in the constructor; every query and Add in this
        /// class goes through this set, while commits go through _uow.
        /// </summary>
        private readonly IDbSet<FinancialStatement> _financialStatements;
        private readonly IProcessService _processService;
        private readonly ITreeService _treeService;
        private readonly IFolderService _folderService;
        private readonly ICommonService _commonService;
        private readonly IPeriodService _periodService;
        private readonly ISettingService _settingService;

        public FinancialStatementService(IUnitOfWork uow,
            IMapper mapper,
            IFluentValidationService validationService,
            IProcessService processService,
            ITreeService treeService,
            IFolderService folderService,
            ICommonService commonService,
            IPeriodService periodService, 
            ISettingService settingService)
        {
            _uow = uow;
            _mapper = mapper;
            _validationService = validationService;
            _processService = processService;
            _treeService = treeService;
            _folderService = folderService;
            _commonService = commonService;
            _periodService = periodService;
            _settingService = settingService;
            _financialStatements = _uow.Set<FinancialStatement>();
        }

        #region Magazine CRUD

        /// <summary>
        /// Sets FolderName on each model to the title of the folder whose Id equals the model's
        /// FolderId, reading PeriodId and FolderId through a cast to MagazineAddModel. Folders are
        /// loaded for the first model's period when none are passed, so the list is expected to
        /// share one period. An empty model or folder list leaves the names as they are, and a
        /// FolderId with no match gives null.
        /// </summary>
        private void AssignFolderName(List<MagazineViewModel> models, List<Folder> folders = null)
        {
            if (!models.Any())
                return;

            // Only the first model decides which period's section folders are loaded.
            var periodId = ((MagazineAddModel)models.FirstOrDefault()).PeriodId;
            folders = (folders ?? _folderService.GetSectionFolders(ControllerName.FinancialStatement, periodId));
            if (!folders.Any())
                return;

            models.ForEach(m =>
            {
                m.FolderName = folders.FirstOrDefault(f => f.Id == ((MagazineAddModel)m).FolderId)?.Title;
            });
        }

        public List<ErrorMessage> ValidateBeforeCreate(MagazineAddModel model)
        {
            // Field validation only; any existence or uniqueness checks are whatever the
            // registered validator does.
            return _validationService.Validate(model);
        }

        /// <summary>
        /// The add model is mapped to a new entity, its comparatives are stored, and the entity is
        /// committed and mapped back. Added = true marks the new row for the caller. The folder
        /// name and auto comparatives are set only on the returned view model after the commit, so
        /// neither is written to the database here.
        /// </summary>
        public ResponseModel<MagazineViewModel> Create(MagazineAddModel model)
        {
            var response = new ResponseModel<MagazineViewModel>();
            var magazine = _mapper.Map<FinancialStatement>(model);
            // Stores the requested comparative periods on the entity before the Add, so they are
            // part of the committed row.
            magazine.UpdateComparatives(model.ComparativePeriods);
            _financialStatements.Add(magazine);
            _uow.Commit();
            var viewModel = _mapper.Map<MagazineViewModel>(magazine);
            viewModel.Added = true;
            response.Models.Add(viewModel);
            // Runs after the commit and reads the folder list for the model's period, because the
            // mapped view model carries only FolderId.
            AssignFolderName(response.Models);
            SetCreatedMagazineComparatives(viewModel, model.PeriodId, model.CreatedByCategoryId);

            return response;
        }

        /// <summary>
        /// With AutoSetComparatives off, the view model keeps the comparatives already on it.
        /// Otherwise it refills them from the period's previous-period comparatives and from the id
        /// list of all periods for the given category or company id. Create, Update and both
        /// preview-option methods call this with the statement's period.
        /// </summary>
        private void SetCreatedMagazineComparatives(MagazineViewModel viewModel, int periodId, int createdByCategoryId)
        {
            if (!viewModel.AutoSetComparatives)
                return;
            
            var previousPeriodComparatives = _periodService.GetPeriodComparatives(periodId);
            var samePeriodCompaniesIdList = _periodService.GetAllPeriodsOfCompanyIdList(createdByCategoryId);
            ((MagazineAddModel)viewModel).FillComparatives(previousPeriodComparatives, samePeriodCompaniesIdList);
        }

        /// <summary>
        /// Field validation runs first, and its errors are returned without touching the database.
        /// The existence query runs only when validation passes and adds RecordNotFound on a miss.
        /// Update depends on this check having run, because it reads the loaded entity without a
        /// null test.
        /// </summary>
        public List<ErrorMessage> ValidateBeforeUpdate(MagazineViewModel model)
        {
            var errors = _validationService.Validate(model);
            if (errors.Any())
                return errors;

            if (_financialStatements.FirstOrDefault(f => f.Id == model.Id) == null)
            {
                errors.Add(new ErrorMessage
                {
                    Code = ErrorCodes.RecordNotFound
                });

                return errors;
            }

            return errors;
        }

        /// <summary>
        /// Copies only the editable fields onto the tracked entity instead of mapping a new one, so
        /// Pages, ReportTemplates, SavedVersions and the creation fields keep their stored values.
        /// </summary>
        public ResponseModel<MagazineViewModel> Update(MagazineViewModel model)
        {
            var response = new ResponseModel<MagazineViewModel>();

            var magazine = _financialStatements.FirstOrDefault(f => f.Id == model.Id);
            // Compared before StartPageNumber is overwritten below; computed after the assignment
            // it would always be false.
            var isStatementTitlePageNumberChanged = model.StartPageNumber != magazine.StartPageNumber;
            magazine.Title = model.Title;
            magazine.PaperSize = model.PaperSize;
            magazine.PeriodsCount = model.PeriodsCount;
            magazine.StartPageNumber = model.StartPageNumber;
            // A null FolderId is stored as 0.
            magazine.FolderId = model.FolderId.GetValueOrDefault();
            magazine.AutoSetComparatives = model.AutoSetComparatives;
            magazine.UpdateComparatives(model.ComparativePeriods);
            // Stored page HTML is renumbered from the new start number only when that number
            // changed and pages exist; unchanged numbers or empty pages leave Pages as it is.
            if (isStatementTitlePageNumberChanged && !string.IsNullOrEmpty(magazine.Pages))
            {
                magazine.Pages = HtmlParser.ResetPageNumbers(magazine.Pages, model.StartPageNumber);
            }
            _uow.MarkAsChanged(magazine);
            _uow.Commit();
            var viewModel = _mapper.Map<MagazineViewModel>(magazine);
            response.Models.Add(viewModel);
            AssignFolderName(response.Models);
            // Uses the incoming model's period and category, not values reread from the entity.
            SetCreatedMagazineComparatives(viewModel, model.PeriodId, model.CreatedByCategoryId);

            return response;
        }

        public void Delete(int id)
        {
            // Deletes through the unit of work's query delete, without loading the entity and with
            // no Commit call in this method; an unknown id matches no rows.
            _uow.DeleteFromQuery<FinancialStatement>(m => m.Id == id);
        }

        private void UpdatePdfOptions(FinancialStatement magazine, List<ComparativePeriod> comparativePeriods)
        {
            if (!comparativePeriods.Any())
            {
                magazine.PeriodsCount = 1;
                magazine.UpdateComparatives(new List<ComparativePeriod>());
            }

            if (magazine.AutoSetComparatives)
            {
                magazine.PeriodsCount = comparativePeriods.Count + 1;
                magazine.UpdateComparatives(new List<ComparativePeriod>());
            }
        }

        /// <summary>
        /// Period and title-substring filters run in the database. Mapping, folder names, sorting
        /// and paging then run in memory on the view models, so SortProperty can name any view
        /// model property, including FolderName. Total counts all matches before paging.
        /// </summary>
        public PageModel<MagazineViewModel> FilterBy(MagazineFilterModel model)
        {
            var query = _financialStatements.Where(m => m.PeriodId == model.PeriodId);
            if (!string.IsNullOrEmpty(model.SimpleSearchKey))
            {
                query = query.Where(m => m.Title.Contains(model.SimpleSearchKey));
            }

            var list = _mapper.Map<List<MagazineViewModel>>(query.ToList());
            AssignFolderName(list);
            return new PageModel<MagazineViewModel>
            {
                Total = list.Count,
                List = list.OrderBy(model.SortProperty, (int)model.SortDirection).Paging(model.PageNumber, model.PageSize).ToList()
            };
        }

        /// <summary>
        /// Clones every statement of the source period into the destination period inside one
        /// Commit. Template connections become an old-to-new id dictionary; when an old id appears
        /// more than once, the first new id wins. Folder connections are looked up the same way per
        /// statement. With checkForTitle, statements whose title already exists in the destination
        /// are skipped; rows added earlier in this loop are not committed yet, so the check sees
        /// only rows already stored.
        /// </summary>
        public void CopyPeriodStatements(int sourcePeriodId, int desytinationPeriodId, string userId,
            List<CopyRecordsConnection<int>> templateConnection, List<CopyRecordsConnection<int>> folders, bool checkForTitle = false)
        {
            var templates = (templateConnection ?? new List<CopyRecordsConnection<int>>())
                .GroupBy(t => t.OldRecordId).ToDictionary(t => t.Key, t => t.First().NewRecordId);
            // Loaded with AsNoTracking, so Add below treats each loaded instance as a new entity
            // to insert instead of a change to the source row.
            var statements = _financialStatements.AsNoTracking().Where(m => m.PeriodId == sourcePeriodId).ToList();
            foreach (var statement in statements)
            {
                if (checkForTitle && !IsFinancialStatementTitleUnique(desytinationPeriodId, 0, statement.Title))
                    continue;

                statement.PeriodId = desytinationPeriodId;
                // A folder with no connection, or a null folder list, keeps the source FolderId.
                statement.FolderId = folders?.FirstOrDefault(f => f.OldRecordId == statement.FolderId)?.NewRecordId ?? statement.FolderId;
                // The same old-to-new map is applied to the template ids embedded in the page
                // HTML; null or empty pages are copied unchanged.
                statement.Pages = string.IsNullOrEmpty(statement.Pages) ? statement.Pages : statement.Pages.ReplaceTableTemplateIdWithEqualId(templates);
                // Used template ids with no mapping keep their old value; with the map {12: 40},
                // the list [12, 7] becomes [40, 7].
                statement.UpdateReportTemplates(statement.UsedReportTemplates.Select(t => templates.ContainsKey(t) ? templates[t] : t).ToList());
                // Saved file versions belong to the source statement and are not carried into the
                // copy.
                statement.SavedVersions = null;
                statement.CreatedByUserId = userId;
                statement.TimeCreated = DateTime.Now;
                _financialStatements.Add(statement);
            }

            _uow.Commit();
        }

        /// <summary>
        /// Exact title match within one period. A positive id excludes that record, so a statement
        /// being edited does not clash with its own title; an id of 0 or less checks against every
        /// statement in the period.
        /// </summary>
        public bool IsFinancialStatementTitleUnique(int periodId, int id, string value)
        {
            if (id > 0)
            {
                return !_financialStatements.Any(m => m.Title == value && m.PeriodId == periodId && m.Id != id);
            }

            return !_financialStatements.Any(m => m.Title == value && m.PeriodId == periodId);
        }
        #endregion

        #region FinancialStatement

        /// <summary>
        /// An unknown id returns silently. Before storing, the page HTML has its table template
        /// tags emptied and its chart image sources cleared. Template HTML is inserted again by id
        /// when a page is rendered, and GetPages resets the chart sources.
        /// </summary>
        public void SavePages(StatementContent model)
        {
            var statement = _financialStatements.FirstOrDefault(f => f.Id == model.Id);
            if (statement == null)
                return;
            
            if (!string.IsNullOrEmpty(model.Pages))
            {
                // Cleaning is skipped for null or empty pages, which are stored as given.
                model.Pages = HtmlParser.ClearChartTagsImageSrc(HtmlParser.MakeTableTemplateTagsEmpty(model.Pages));
            }
            
            statement.Pages = model.Pages;
            statement.Setting = model.Setting;
            // ReportTemplates is rebuilt from the template ids found in the saved HTML, and empty
            // pages clear it. This keeps the used-template queries below in step with the page
            // content.
            if (!string.IsNullOrEmpty(statement.Pages))
            {
                var usedTableTemplates = HtmlParser.GetTableTemplateIdList(statement.Pages);
                statement.UpdateReportTemplates(usedTableTemplates);
            }
            else
            {
                statement.UpdateReportTemplates(new List<int>());
            }

            _uow.MarkAsChanged(statement);
            _uow.Commit();
        }

        /// <summary>
        /// An unknown id yields a new StatementContent with default values rather than null.
        /// </summary>
        public StatementContent GetPages(int id)
        {
            var pages = _financialStatements.FirstOrDefault(f => f.Id == id);
            if (pages != null)
            {
                // Chart image sources cleared by SavePages are reset here before the pages go back
                // to the editor.
                var model = new StatementContent { Id = pages.Id, Pages = HtmlParser.ResetChartTagsImageSrc(pages.Pages), Setting = pages.Setting };
                return model;
            }

            return new StatementContent();
        }

        /// <summary>
        /// Finds the first statement in the period whose ReportTemplates JSON contains the id. Only
        /// Id and the JSON column are selected, and the JSON is parsed in memory after ToList. That
        /// statement is then loaded to find where the template sits in its pages; a position of 0
        /// or none returns null, and any other position produces a
        /// TemplateIsUsedInFinancialStatement error with the title and formatted position.
        /// </summary>
        public ErrorMessage IsReportTemplateUsedInStatements(int templateId, int periodId)
        {
            var usedTemplates = _financialStatements.Where(m => m.PeriodId == periodId && !string.IsNullOrEmpty(m.ReportTemplates))
                .Select(m => new { m.Id, m.ReportTemplates })
                .ToList()
                .FirstOrDefault(m => m.ReportTemplates.ListFromJson<int>().Contains(templateId));
            
            if (usedTemplates == null)
                return null;

            var statement = _financialStatements.FirstOrDefault(m => m.Id == usedTemplates.Id);

            // Position 0 is treated the same as not found; a value such as 3 is formatted through
            // NumberAndDotPositionPattern for the PageNumber key.
            var position = statement == null ? null : (int?)statement.Pages.GetTableTemplatePosition(templateId);
            if (position == 0 || position == null)
                return null;

            return new ErrorMessage
            {
                Code = ErrorCodes.TemplateIsUsedInFinancialStatement,
                KeyValues =
                {
                    new KeyValuePair { Key = KeyValuePairs.FinancialStatementTitle, Value = statement?.Title },
                    new KeyValuePair { Key = KeyValuePairs.PageNumber, Value = string.Format(FormatStringPatterns.NumberAndDotPositionPattern.Trim(), position) }
                }
            };
        }

        public MagazineType GetMagazineType(int id)
        {
            // FirstOrDefault gives null for an unknown id, so reading MagazineType then throws
            // NullReferenceException.
            return _financialStatements.FirstOrDefault(m => m.Id == id).MagazineType;
        }

        #endregion

        #region FinancialStatement and SavedStatement

        #region get and save pdf

        /// <summary>
        /// Builds table preview options for one magazine. Only the period and comparative columns
        /// are read, and the comparatives are recomputed against the current company. Amounts
        /// default to original currency and display to labels. If the user has saved options under
        /// the single-page or multi-page key, chosen by singlePage, their AmountType and
        /// DisplayType replace the defaults.
        /// </summary>
        public TableTemplatePreviewOptions GetReportPreviewOptionsForMagazine(int magazineId, int referencePeriod,
            MiniTokenCompanyInfo currentCompany, string userId, bool singlePage, int? templateId = null)
        {
            var magazine = _financialStatements.Where(m => m.Id == magazineId)
                .Select(m => new
                {
                    m.PeriodId,
                    m.Comparatives,
                    m.AutoSetComparatives
                })
                .FirstOrDefault();


            // A temporary view model lets SetCreatedMagazineComparatives and
            // GetAutoSetComparativeList run without loading the whole entity; a missing magazine
            // leaves the projection null and fails here.
            var magazineViewModel = new MagazineViewModel
            {
                PeriodId = magazine.PeriodId,
                AutoSetComparatives = magazine.AutoSetComparatives,
                ComparativePeriods = magazine.Comparatives.ListFromJson<ComparativePeriod>()
            };

            SetCreatedMagazineComparatives(magazineViewModel, magazine.PeriodId, currentCompany.Id);

            TableTemplatePreviewOptions options = new TableTemplatePreviewOptions
            {
                AmountType = AmountType.OriginalCurrency,
                DisplayType = DisplayType.Label,
                TableTemplateId = templateId.GetValueOrDefault(),
                CurrentCompanyPeriodId = magazineViewModel.PeriodId,
                ComparativePeriods = magazineViewModel.GetAutoSetComparativeList(),
                CurrentCompanyId = currentCompany.Id,
                CurrentCompanyType = currentCompany.CompanyType,
                CurrentCompanyName = currentCompany.Name,
                ShouldCompareCells = true,
                ReferencePeriod = referencePeriod
            };

            // The saved setting is JSON of FinancialStatementPdfOptions; only its amount and
            // display types are used.
            var savedSettings = _settingService.GetUserSetting(singlePage ? nameof(UserSettingKey.MagazineSinglePagePdfOptions) : nameof(UserSettingKey.MagazineMultiPagePdfOptions), userId);
            if (!string.IsNullOrWhiteSpace(savedSettings))
            {
                var previousSavedOptions = JsonConvert.DeserializeObject<FinancialStatementPdfOptions>(savedSettings);
                options.AmountType = previousSavedOptions.AmountType;
                options.DisplayType = previousSavedOptions.DisplayType;
            }
                
            return options;
        }

        /// <summary>
        /// Same comparative handling as the overload above. Here the amount type, display type,
        /// company and reference period come from the request, there is no user-setting lookup, and
        /// TableTemplateId keeps its default.
        /// </summary>
        public TableTemplatePreviewOptions GetReportPreviewOptionsForMagazine(FinancialStatementPdfRequest model)
        {
            var magazine = _financialStatements.Where(m => m.Id == model.Id)
                .Select(m => new
                {
                    m.PeriodId,
                    m.AutoSetComparatives,
                    m.Comparatives
                })
                .FirstOrDefault();


            var magazineViewModel = new MagazineViewModel
            {
                PeriodId = magazine.PeriodId,
                AutoSetComparatives = magazine.AutoSetComparatives,
                ComparativePeriods = magazine.Comparatives.ListFromJson<ComparativePeriod>()
            };

            SetCreatedMagazineComparatives(magazineViewModel, magazine.PeriodId, model.CompanyId);

            TableTemplatePreviewOptions options = new TableTemplatePreviewOptions
            {
                AmountType = model.AmountType,
                DisplayType = model.DisplayType,
                CurrentCompanyPeriodId = magazineViewModel.PeriodId,
                ComparativePeriods = magazineViewModel.GetAutoSetComparativeList(),
                CurrentCompanyId = model.CompanyId,
                CurrentCompanyType = model.CompanyType,
                CurrentCompanyName = model.CompanyName,
                ShouldCompareCells = true,
                ReferencePeriod = model.ReferencePeriod
            };

            return options;
        }

        public List<int> GetUsedReportTemplatesInPeriod(int periodId)
        {
            // The ReportTemplates JSON of every statement in the period is flattened in memory; an
            // id used by several statements appears once for each of them.
            return _financialStatements.Where(m => m.PeriodId == periodId).Select(m => m.ReportTemplates).ToList().SelectMany(m => m.ListFromJson<int>()).ToList();
        }

        public List<int> GetUsedReportTemplatesInStatement(int id)
        {
            var statement = _financialStatements.FirstOrDefault(m => m.Id == id);
            // Null for an unknown id, otherwise the parsed JSON list of template ids.
            return statement?.ReportTemplates.ListFromJson<int>();
        }

        /// <summary>
        /// Find returns an already tracked entity without a query when one is loaded. Options start
        /// from the entity's mapping and then get the current company, cell comparison and
        /// reference period. All pages are included, and template ids are deduplicated.
        /// </summary>
        public StatementPdfRequirements GetPdfRequirements(int id, MiniTokenCompanyInfo currentCompany, int referencePeriod)
        {
            var statement = _financialStatements.Find(id);
            var options = _mapper.Map<TableTemplatePreviewOptions>(statement);
            options.CurrentCompanyId = currentCompany.Id;
            options.CurrentCompanyName = currentCompany.Name;
            options.CurrentCompanyType = currentCompany.CompanyType;
            options.ShouldCompareCells = true;
            options.ReferencePeriod = referencePeriod;
            return new StatementPdfRequirements
            {
                Id = statement.Id,
                Title = statement.Title,
                Options = options,
                Pages = statement.Pages,
                UsedReportTemplates = statement.UsedReportTemplates.Distinct().ToList(),
                MagazineType = statement.MagazineType,
                HeaderSetting = statement.HeaderSetting
            };
        }

        /// <summary>
        /// Validates the page-selection text only when not every page is wanted. Checks go from
        /// coarse to fine: the whole string pattern, then each comma-separated part, then the order
        /// of each range. A range part "5-3" fails with InvalidSelectedRangeForPages and the value
        /// "3-5", since the two pieces are swapped in the message. Null means the options are
        /// acceptable.
        /// </summary>
        public ErrorMessage CheckPdfOptions(FinancialStatementPdfOptions options)
        {
            if (options.PageSelectionType == MagazinePageSelectionType.AllPages)
                return null;

            if (string.IsNullOrWhiteSpace(options.SelectedPages))
                return new ErrorMessage(ErrorCodes.NoPageHasBeenSelected);

            if (!RegexHandler.IsMatch(options.SelectedPages, GeneralPatterns.NumberOrRangeCollectionPattern))
                return new ErrorMessage(ErrorCodes.SelectedPagesAreNotInCorrectFormat);

            // int.Parse below relies on the range pattern having matched each part before the
            // pieces are split.
            var ranges = options.SelectedPages.Split(',').ToList();
            if (ranges.Any(r => !RegexHandler.IsMatch(r, GeneralPatterns.NumberOrRangePattern)))
                return new ErrorMessage(ErrorCodes.SelectedPagesAreNotInCorrectFormat);

            if (ranges.Any(r => RegexHandler.IsMatch(r, GeneralPatterns.NumberRangePattern)))
            {
                foreach (var range in ranges.Where(r => RegexHandler.IsMatch(r, GeneralPatterns.NumberRangePattern)).ToList())
                {
                    var rangePieces = range.Split('-');
                    if (int.Parse(rangePieces[0]) > int.Parse(rangePieces[1]))
                        return new ErrorMessage(ErrorCodes.InvalidSelectedRangeForPages, new KeyValuePair { Key = KeyValuePairs.PageNumber, Value = $"{rangePieces[1]}-{rangePieces[0]}" });
                }
            }

            return null;
        }

        /// <summary>
        /// Options are mapped from the request instead of the entity and then filled with the
        /// requested comparative periods. TotalCost magazines are always reported as all pages.
        /// Only Financial magazines get explicit page numbers from GetSelectedPages, and other
        /// types get an empty list.
        /// </summary>
        public StatementPdfRequirements GetPdfRequirements(FinancialStatementPdfOptions pdfOptions)
        {
            var statement = _financialStatements.Find(pdfOptions.Id);
            
            var options = _mapper.Map<TableTemplatePreviewOptions>(pdfOptions);
            options.FillWithComparativePeriods(pdfOptions.ComparativePeriods);

            var result = new StatementPdfRequirements
            {
                Id = statement.Id,
                Title = statement.Title,
                Options = options,
                MagazineType = statement.MagazineType,
                HeaderSetting = statement.HeaderSetting,
                PdfSaveState = pdfOptions.PdfSaveState,
                Description = pdfOptions.Description,
                PageSelectionType = statement.MagazineType == MagazineType.TotalCost ? MagazinePageSelectionType.AllPages : pdfOptions.PageSelectionType,
                SelectedPages = pdfOptions.SelectedPages,
                SaveTitle = pdfOptions.Title,
                PdfPages = statement.MagazineType == MagazineType.Financial
                    ? pdfOptions.GetSelectedPages()
                    : new List<int>(),
                PageCount = HtmlParser.PageCount(statement.Pages)
            };

            // A selection at least as long as the page count is treated as all pages; with 5
            // pages, a selection of five numbers returns the full stored HTML.
            if (pdfOptions.PageSelectionType == MagazinePageSelectionType.AllPages || result.PdfPages.Count >= result.PageCount)
            {
                result.Pages = statement.Pages;
                result.UsedReportTemplates = statement.UsedReportTemplates.Distinct().ToList();
                return result;
            }

            var pages = statement.Pages;
            // Page numbers in the selection are 1-based indexes into this list.
            var pageList = HtmlParser.SeparatePages(pages);

            // Numbers past the last page are dropped; with 3 pages, the selection [2, 7] becomes
            // [2].
            result.PdfPages.RemoveAll(p => p > pageList.Count);

            // Everything outside the body is kept, and the body is refilled with the chosen pages
            // in selection order.
            var emptyPages = HtmlParser.EmptyBodyTag(pages);
            var pageBodies = result.PdfPages.Select(p => pageList[p - 1]).ToList();
            pages = HtmlParser.FillBodyTag(emptyPages, string.Join(string.Empty, pageBodies));
            result.Pages = pages;
            // Template ids are recomputed from the assembled HTML, so only templates on the chosen
            // pages need rendering.
            result.UsedReportTemplates = HtmlParser.GetTableTemplateIdList(pages).Distinct().ToList();

            return result;
        }

        /// <summary>
        /// Renders one HTML string to a PDF. Template HTML is substituted first, so the chart,
        /// image, underline and style passes also act on the inserted template markup. ToDictionary
        /// throws if two templates share an Id. An empty result from Pdf.Create is the only failure
        /// signal and becomes PostSaveMagazinePdfError.
        /// </summary>
        public ReturnModel<string> GetPagePdf(string htmlString, List<TableTemplateHtmlModel> templates,
            List<ChartHtmlModel> charts)
        {
            var response = new ReturnModel<string>();

            var fullText =
                HtmlParser
                    .ReplaceStyleFile(HtmlParser
                        .ReplaceUnderlinedText(HtmlParser
                            .ReplaceImagesAddresses(HtmlParser.SetChartImageTagsSource(
                                HtmlParser.ReplaceTableTemplateIdsWithHtml(htmlString, templates.ToDictionary(t => t.Id, t => t.Content)), charts))));

            string file = Pdf.Create(fullText, PdfMode.Text);
            if (string.IsNullOrEmpty(file))
            {
                response.Errors.Add(new ErrorMessage { Code = ErrorCodes.PostSaveMagazinePdfError });
                return response;
            }

            response.Model = file;
            return response;
        }

        /// <summary>
        /// Builds a one-page total-cost preview from only the first page of the HTML. A page
        /// without a table template is emitted as is. With a template, the rows flagged IsRepeated
        /// are kept first, then following rows are added while the remaining table height stays
        /// positive, so the preview holds only what fits on that page.
        /// </summary>
        public ReturnModel<string> GetTotalCostPagePdf(string htmlString, List<TableTemplateDataViewModel> templates)
        {
            var response = new ReturnModel<string>();
            htmlString = HtmlParser.ReplaceStyleFile(HtmlParser.ReplaceUnderlinedText(HtmlParser.ReformUserInputHtml(htmlString)));
            var emptyPages = HtmlParser.EmptyBodyTag(htmlString);
            var orgPage = HtmlParser.SeparatePages(htmlString).FirstOrDefault();
            var fullText = string.Empty;
            if (!HtmlParser.HasTableTemplate(orgPage))
            {
                fullText = fullText + orgPage;
            }
            else
            {
                var pageOrientation = HtmlParser.FindPageOrientation(orgPage);
                var pageTableTemplateId = HtmlParser.GetTableTemplateIdList(orgPage).FirstOrDefault();
                // If the page's template is not among those passed, nothing is emitted and the PDF
                // body stays empty.
                var template = templates.FirstOrDefault(t => pageTableTemplateId == t.Id);
                if (template != null)
                {
                    orgPage = HtmlParser.PrepareBasicPageContent(orgPage, pageOrientation);
                    var prevPageTableHeight = HtmlParser.GetTableTemplateHeightPx(orgPage, pageOrientation);
                    List<TableTemplateRowViewModel> reportRows = new List<TableTemplateRowViewModel>();
                    template.ReportRows.Select(t => t).Where(t => t.IsRepeated).ToList().ForEach(t =>
                    {
                        reportRows.Add(t);
                        // Heights are strings in pixels; the "px" suffix is stripped before
                        // parsing, so 400 available minus rows of 24 and 30 leaves 346.
                        prevPageTableHeight -= Convert.ToDouble(t.Height.Replace("px", string.Empty));
                    });

                    // The next candidate row follows the last repeated row's number, or row 1 when
                    // no row is flagged.
                    int lastPageLastRow = reportRows.LastOrDefault()?.RowNumber ?? 0;

                    // Each row's height is subtracted first, and the row is kept only if space is
                    // still positive, so the row that overflows is dropped and the loop ends. With
                    // 100 left and rows of 40, 40 and 40, the first two are kept (60, then 20) and
                    // the third makes -20 and is left out.
                    while (prevPageTableHeight > 0)
                    {
                        var templateRow = template.ReportRows.FirstOrDefault(t => t.RowNumber == lastPageLastRow + 1);
                        if (templateRow == null)
                            break;

                        prevPageTableHeight -= Convert.ToDouble(templateRow.Height.Replace("px", string.Empty));
                        if (prevPageTableHeight > 0)
                        {
                            reportRows.Add(templateRow);
                            lastPageLastRow = templateRow.RowNumber;
                        }
                    }


                    // Kept rows are renumbered 1..n and their cells' Row is updated to match, so
                    // the generated table is contiguous; this changes the row objects of the
                    // passed template.
                    int j = 0;
                    reportRows.ForEach(r =>
                    {
                        r.RowNumber = ++j;
                        r.RowCells.ForEach(cell => cell.Row = r.RowNumber);
                    });

                    TableTemplateDataViewModel newTemplate = new TableTemplateDataViewModel
                    {
                        Cols = template.Cols,
                        ColsWidth = template.ColsWidth,
                        HiddenCols = template.HiddenCols,
                        Id = template.Id,
                        Name = template.Name,
                        Rows = reportRows.Count,
                        ReportRows = reportRows
                    };

                    // Only this page's trimmed copy of the template is rendered and substituted by
                    // its id.
                    Dictionary<int, string> dic = new Dictionary<int, string>
                        { { newTemplate.Id, Domino.FileIO.Html.Html.CreatePageDataTable(newTemplate) } };
                    orgPage = HtmlParser.ReplaceTableTemplateIdsWithHtml(orgPage, dic);

                    fullText = fullText + HtmlParser.ReplaceUnderlinedText(HtmlParser.ReplaceImagesAddresses(orgPage));
                }
            }

            emptyPages = HtmlParser.FillBodyTag(emptyPages, fullText);
            string file = Pdf.Create(emptyPages, PdfMode.Text);
            if (string.IsNullOrEmpty(file))
            {
                response.Errors.Add(new ErrorMessage { Code = ErrorCodes.PostSaveMagazinePdfError });
                return response;
            }

            response.Model = file;
            return response;
        }

        /// <summary>
        /// Writes the statement as an HTML file instead of a PDF; empty pages give
        /// LoadPdfEmptyFileError. Html.Save returns the saved path. The tilde is removed for the
        /// returned address, filename gets the bare file name, and the path is registered as an
        /// operational file.
        /// </summary>
        public ReturnModel<string> GetStatementHtml(StatementPdfRequirements requirements, List<TableTemplateHtmlModel> templates, out string filename)
        {
            var response = new ReturnModel<string> { Model = string.Empty };
            filename = string.Empty;
            if (string.IsNullOrEmpty(requirements.Pages))
            {
                response.Errors.Add(new ErrorMessage() {Code = ErrorCodes.LoadPdfEmptyFileError});
                return response;
            }

            var fullText = Html.Save(HtmlParser.ReplaceOverflowForHtmlResult(HtmlParser.ReplaceStyleFile(HtmlParser.ReformUserInputHtml(HtmlParser.ReplaceUnderlinedText(HtmlParser.ReplaceTableTemplateIdsWithHtml(
                        requirements.Pages,
                        templates.ToDictionary(t => t.Id, t => t.Content)))))), requirements.Title, string.Empty);
            if (string.IsNullOrEmpty(fullText))
            {
                response.Errors.Add(new ErrorMessage { Code = ErrorCodes.PostSaveMagazinePdfError });
                return response;
            }
            
            response.Model = ($"{fullText}").RemoveTilde();
            filename = Path.GetFileName(fullText);
            _commonService.SaveFilePath(fullText, FileType.OperationalFile);
            return response;
        }

        /// <summary>
        /// HTML counterpart of GetTotalCostStatementPdfProcess, without progress reporting. Each
        /// page whose template is found is split over as many pages as its rows need, pages without
        /// a template are copied, and pages whose template is missing are dropped. The rewritten
        /// HTML is also stored back on requirements.Pages.
        /// </summary>
        public ReturnModel<string> GetTotalCostStatementHtml(StatementPdfRequirements requirements, List<TableTemplateDataViewModel> templates, out string filename)
        {
            var response = new ReturnModel<string> { Model = string.Empty };
            filename = string.Empty;
            if (string.IsNullOrEmpty(requirements.Pages))
            {
                response.Errors.Add(new ErrorMessage() { Code = ErrorCodes.LoadPdfEmptyFileError });
                return response;
            }

            requirements.Pages = HtmlParser.ReplaceOverflowForHtmlResult(HtmlParser.ReplaceStyleFile(HtmlParser.ReplaceUnderlinedText(HtmlParser.ReformUserInputHtml(requirements.Pages))));
            var emptyPages = HtmlParser.EmptyBodyTag(requirements.Pages);
            var orgPages = HtmlParser.SeparatePages(requirements.Pages);
            var fullText = string.Empty;
            // Running output page number written into each generated page, starting at 1; pages
            // copied without a template do not advance it.
            int total = 1;
            for (int i = 0; i < orgPages.Count; i++)
            {
                var orgPage = orgPages[i];
                if (!HtmlParser.HasTableTemplate(orgPage))
                {
                    fullText = fullText + orgPage;
                    continue;
                }

                var pageOrientation = HtmlParser.FindPageOrientation(orgPage);
                var orgPagePreparePage = orgPage;
                var pageTableTemplateId = HtmlParser.GetTableTemplateIdList(orgPage).FirstOrDefault();
                var template = templates.FirstOrDefault(t => pageTableTemplateId == t.Id);
                if (template == null)
                {
                    continue;
                }

                // The first call fills the original page. forceGo set to true means rows remain,
                // and lastPageLastRow is where the continuation resumes.
                var forceGo = false;
                var lastPageLastRow = 0;
                string eachPageText;
                eachPageText = GetTotalCostStatementPageHtml(orgPage, template, total, pageOrientation, out forceGo,
                    out lastPageLastRow);

                fullText = fullText + eachPageText;
                total++;

                // Continuation pages are built from the original page with the resume overload.
                // That overload returns an empty string and clears forceGo once lastPageLastRow
                // reaches the template's row count, which ends the loop.
                while (forceGo)
                {
                    var preparedPage = GetTotalCostStatementPageHtml(orgPagePreparePage, template, total, pageOrientation, lastPageLastRow, out forceGo, out lastPageLastRow);
                    if (string.IsNullOrEmpty(preparedPage))
                        continue;

                    fullText = fullText + preparedPage;
                    total++;
                }
            }

            emptyPages = HtmlParser.FillBodyTag(emptyPages, fullText);
            string file = Html.Save(emptyPages, requirements.Title, string.Empty);
            if (string.IsNullOrEmpty(file))
            {
                response.Errors.Add(new ErrorMessage { Code = ErrorCodes.PostSaveMagazinePdfError });
                return response;
            }

            response.Model = ($"{file}").RemoveTilde();
            filename = Path.GetFileName(file);
            _commonService.SaveFilePath(file, FileType.OperationalFile);
            return response;
        }

        /// <summary>
        /// Runs as a tracked process. Between stages it calls UpdateProcess and returns without
        /// output whenever the status is Stop. The increment is set to Share/2/5 before the five
        /// transformation stages and to Share/2 before the save step, so Share 50 gives 5 and then
        /// 25; with integer division, a Share below 10 gives 0 for the stages.
        /// </summary>
        public void GetFinancialStatementPdfProcess(StatementPdfRequirements requirements,
            List<TableTemplateHtmlModel> templates, List<ChartHtmlModel> charts, ProcessingUpdateModel processingUpdate)
        {
            var htmlString = string.Empty;
            if (string.IsNullOrEmpty(requirements.Pages))
            {
                // Empty pages are reported through the process output instead of an exception.
                processingUpdate.Output.Errors.Add(new ErrorMessage { Code = ErrorCodes.LoadPdfEmptyFileError });
                _processService.UpdateProcess(processingUpdate);
                return;
            }

            int calcPercent = processingUpdate.Share / 2 / 5;
            _processService.SetIncrementValue(processingUpdate.Id, calcPercent);
            htmlString = HtmlParser.ReplaceImagesAddresses(requirements.Pages);
            _processService.UpdateProcess(processingUpdate);
            htmlString = HtmlParser.ReplaceStyleFile(htmlString);
            _processService.UpdateProcess(processingUpdate);
            if (_processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Stop)
                return;
            // Template HTML is substituted by id after images and styles have been handled.
            htmlString = HtmlParser.ReplaceTableTemplateIdsWithHtml(htmlString,
                templates.Distinct().ToDictionary(t => t.Id, t => t.Content));
            htmlString = HtmlParser.SetChartImageTagsSource(htmlString, charts);
            _processService.UpdateProcess(processingUpdate);
            if (_processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Stop)
                return;
            htmlString = HtmlParser.ReplaceUnderlinedText(htmlString);
            _processService.UpdateProcess(processingUpdate);
            if (_processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Stop)
                return;
            // The body height and width in the page HTML are replaced with the HtmlConstants A4
            // values, and the width attribute is removed, so every page renders at a fixed A4
            // size.
            htmlString = Regex.Replace(htmlString, GeneralPatterns.BodyStyleHeightPersianStringPattern, HtmlConstants.A4Height);
            htmlString = Regex.Replace(htmlString, GeneralPatterns.BodyStyleWidthPersianStringPattern, HtmlConstants.A4Width).Trim();
            htmlString = Regex.Replace(htmlString, GeneralPatterns.BodyAttributeHeightPersianStringPattern, HtmlConstants.A4Height);
            htmlString = Regex.Replace(htmlString, GeneralPatterns.BodyAttributeWidthPersianStringPattern, string.Empty);
            _processService.UpdateProcess(processingUpdate);
            if (_processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Stop)
                return;
            _processService.SetIncrementValue(processingUpdate.Id, (processingUpdate.Share / 2));
            // SaveTitle takes precedence over Title, and a Saved state also adds a random number
            // to the file name.
            string filename = SaveFinancialStatementHtml(htmlString, requirements.SaveTitle ?? requirements.Title, requirements.PdfSaveState == PdfSaveState.Saved);
            _processService.UpdateProcess(processingUpdate);
            if (string.IsNullOrEmpty(filename))
            {
                processingUpdate.Output.Errors.Add(new ErrorMessage { Code = ErrorCodes.PostSaveMagazinePdfError });
                _processService.UpdateProcess(processingUpdate);
                return;
            }

            var filenameOnDisk = Path.GetFileName(filename);
            // The returned path is used both as the file's address in the process output and as
            // the code stored on a saved version.
            var filePath = _commonService.SaveFilePath(filename, FileType.PdfFile, requirements.PdfSaveState == PdfSaveState.Saved);
            // Only Saved requests add a SavedStatement version to the statement.
            if (requirements.PdfSaveState == PdfSaveState.Saved && !string.IsNullOrEmpty(filenameOnDisk))
            {
                SaveStatementFile(requirements.Id, filenameOnDisk, filePath, requirements.SaveTitle, requirements.Description, requirements.SelectedPages);
            }

            // Any file list already in the process output is parsed from JSON and the new file
            // appended, so earlier entries are kept.
            var pdfAddresses = (processingUpdate.Output.Output == null
                    ? new List<FileProperty>()
                    : processingUpdate.Output.Output.ToString().ListFromJson<FileProperty>())
                .ToList();
            pdfAddresses.Add(new FileProperty { Address = filePath, FileType = FileType.PdfFile, FileName = filenameOnDisk });
            processingUpdate.Output.Output = pdfAddresses.ListToJson();

            processingUpdate.Percent = 100;
            _processService.UpdateProcess(processingUpdate);
        }

        /// <summary>
        /// Up to 20 pages go to a single Pdf.Create call. Longer documents are split into chunks of
        /// 20 pages, each chunk is rendered into a fresh directory, the chunks are merged in
        /// Orginize mode, and the directory is deleted. With 45 pages, 45/20 = 2 with remainder 5,
        /// giving 3 chunk files of 20, 20 and 5 pages.
        /// </summary>
        private string SaveFinancialStatementHtml(string htmlString, string pagesTitle, bool addRandomNumToParentFileName)
        {
            // A random four-digit suffix separates repeated saves of the same title.
            if (addRandomNumToParentFileName)
                pagesTitle = $"{pagesTitle + "_" + new Random().Next(1000, 9999)}";

            var pages = HtmlParser.SeparatePages(htmlString);
            if (pages.Count <= 20)
                return Pdf.Create(htmlString, PdfMode.Text, string.Empty, pagesTitle, addRandomNumToParentFileName);

            var htmlText = HtmlParser.EmptyBodyTag(htmlString);
            var filesPerPdf = 20;
                var totalPdfFiles = (pages.Count / filesPerPdf);
            if (pages.Count % filesPerPdf > 0)
                totalPdfFiles++;

            var pdfNum = 1;
            // A directory with a random number in its name holds the chunk files until the merge.
            var specificDirectory = $@"/uploads/operational/20{new Random().Next(1000, 9999)}/";
            Directory.CreateDirectory(HostingEnvironment.MapPath(specificDirectory));
            for (int x1 = 0; x1 < totalPdfFiles; x1++)
            {
                // Each chunk reuses the shell outside the body and fills it with its slice of
                // pages; its name comes from the 1-based pdfNum through ToChar.
                Pdf.Create(
                    HtmlParser.FillBodyTag(htmlText, string.Join(string.Empty, pages.Skip(x1 * filesPerPdf).Take(filesPerPdf))), PdfMode.Text, specificDirectory + "x", pdfNum.ToChar().ToString());
                pdfNum++;
            }

            // Given the chunk directory instead of HTML, this call returns the merged file's name,
            // which becomes the method's result.
            var fullText = Pdf.Create(specificDirectory, PdfMode.Orginize, string.Empty, pagesTitle, addRandomNumToParentFileName);
            Directory.Delete(HostingEnvironment.MapPath(specificDirectory), true);
            return fullText;
        }

        /// <summary>
        /// Same splitting as GetTotalCostStatementHtml, with progress updates and stop checks,
        /// ending in a PDF. The process output is replaced by a list with this single file, whereas
        /// GetFinancialStatementPdfProcess appends to the existing list.
        /// </summary>
        public void GetTotalCostStatementPdfProcess(StatementPdfRequirements requirements,
            List<TableTemplateDataViewModel> templates, ProcessingUpdateModel processingUpdate)
        {
            var htmlString = string.Empty;

            if (string.IsNullOrEmpty(requirements.Pages))
            {
                processingUpdate.Output.Errors.Add(new ErrorMessage { Code = ErrorCodes.LoadPdfEmptyFileError });
                _processService.UpdateProcess(processingUpdate);
                return;
            }

            requirements.Pages = HtmlParser.ReplaceStyleFile(HtmlParser.ReplaceUnderlinedText(HtmlParser.ReplaceImagesAddresses(requirements.Pages)));
            var emptyPages = HtmlParser.EmptyBodyTag(requirements.Pages);
            var orgPages = HtmlParser.SeparatePages(requirements.Pages);
            if (_processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Stop)
                return;

            _processService.UpdateProcess(processingUpdate);

            // Share minus one, halved, then spread over the source pages; integer division can
            // give 0, which is raised to 1. Share 41 with 4 pages gives (40/2)/4 = 5. If
            // SeparatePages returns no pages, this division throws DivideByZeroException.
            var calcPercentOrgPages = (((processingUpdate.Share - 1) / 2) / orgPages.Count);
            calcPercentOrgPages = calcPercentOrgPages == 0 ? 1 : calcPercentOrgPages;
            var calcPercentOrgPagesTemp = calcPercentOrgPages;
            var k = 0;

            var htmlText = string.Empty;
            var total = 1;
            foreach (var orgPage in orgPages)
            {
                // Progress is updated when the count of processed pages k reaches the next
                // multiple of the step; with a step of 5, that happens before the 6th and 11th
                // pages.
                if (k > 0 && k == calcPercentOrgPagesTemp)
                {
                    _processService.UpdateProcess(processingUpdate);
                    calcPercentOrgPagesTemp = calcPercentOrgPagesTemp + calcPercentOrgPages;
                }


                if (_processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Stop)
                    return;

                k++;
                if (!HtmlParser.HasTableTemplate(orgPage))
                {
                    htmlText = htmlText + orgPage;
                    continue;
                }

                var pageOrientation = HtmlParser.FindPageOrientation(orgPage);
                var orgPagePreparePage = orgPage;
                var pageTableTemplateId = HtmlParser.GetTableTemplateIdList(orgPage).FirstOrDefault();
                var template = templates.FirstOrDefault(t => pageTableTemplateId == t.Id);
                if (template == null)
                {
                    continue;
                }

                bool forceGo = false;
                var lastPageLastRow = 0;
                var hasMore = GetTotalCostStatementPageHtml(orgPage, template, total, pageOrientation, out forceGo, out lastPageLastRow);
                htmlText = htmlText + hasMore;
                total++;

                while (forceGo)
                {
                    string preparedPage= GetTotalCostStatementPageHtml(orgPagePreparePage, template, total, pageOrientation, lastPageLastRow, out forceGo, out lastPageLastRow);
                    if (string.IsNullOrEmpty(preparedPage))
                        continue;

                    htmlText = htmlText + (preparedPage);
                    total++;
                }
            }

            htmlString = HtmlParser.FillBodyTag(emptyPages, htmlText);
            _processService.UpdateProcess(processingUpdate);
            if (_processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Stop)
                return;

            // Half of Share minus one is set as the increment for the save step.
            _processService.SetIncrementValue(processingUpdate.Id, ((processingUpdate.Share - 1) / 2));
            
            string filename = SaveFinancialStatementHtml(htmlString, requirements.SaveTitle ?? requirements.Title, requirements.PdfSaveState == PdfSaveState.Saved);
            _processService.UpdateProcess(processingUpdate);
            if (string.IsNullOrEmpty(filename))
            {
                processingUpdate.Output.Errors.Add(new ErrorMessage { Code = ErrorCodes.PostSaveMagazinePdfError });
                _processService.UpdateProcess(processingUpdate);
                return;
            }

            // A stop after the file is produced skips registering it, recording it and writing the
            // output.
            if (_processService.GetProcessStatus(processingUpdate.Id) == ProcessStatus.Stop)
                return;

            var filenameOnDisk = Path.GetFileName(filename);
            var filePath = _commonService.SaveFilePath(filename, FileType.PdfFile, requirements.PdfSaveState == PdfSaveState.Saved);
            if (requirements.PdfSaveState == PdfSaveState.Saved && !string.IsNullOrEmpty(filenameOnDisk))
            {
                SaveStatementFile(requirements.Id, filenameOnDisk, filePath, requirements.SaveTitle, requirements.Description, requirements.SelectedPages);
            }

            var pdfAddresses = new List<FileProperty>()
            {
                new FileProperty { Address = filePath, FileType = FileType.PdfFile, FileName = filenameOnDisk }
            };
            
            processingUpdate.Output.Output = pdfAddresses.ListToJson();
            processingUpdate.Percent = 100;
            _processService.UpdateProcess(processingUpdate);
        }

        /// <summary>
        /// Builds the first output page for one source page. It sets the page number, prepares the
        /// content, measures the available table height, keeps the IsRepeated rows, and then adds
        /// the following rows while height allows. forceGo starts true and becomes false only when
        /// the template runs out of rows, which tells the caller no continuation is needed.
        /// lastPageLastRow returns the row number where the continuation should resume.
        /// </summary>
        private string GetTotalCostStatementPageHtml(string orgPage, TableTemplateDataViewModel template, int currentPageNumber,
            PageOrientation pageOrientation, out bool forceGo, out int lastPageLastRow)
        {
            forceGo = true;
            lastPageLastRow = 0;
            var page = HtmlParser.SetPageNumber(orgPage, currentPageNumber);
            page = HtmlParser.PrepareBasicPageContent(page, pageOrientation);
            var downloadedPageTableHeight = HtmlParser.GetTableTemplateHeightPx(page, pageOrientation);

            List<TableTemplateRowViewModel> reportRows = new List<TableTemplateRowViewModel>();
            template.ReportRows.Select(t => t).Where(t => t.IsRepeated).ToList().ForEach(t =>
            {
                reportRows.Add(t);
                var tempHeight = Convert.ToDouble(t.Height.Replace("px", string.Empty));
                downloadedPageTableHeight -= tempHeight;
            });

            lastPageLastRow = reportRows.LastOrDefault()?.RowNumber ?? 0;
            var c = lastPageLastRow;

            while (downloadedPageTableHeight > 0)
            {
                var templateRow = template.ReportRows.FirstOrDefault(t => t.RowNumber == c + 1);
                if (templateRow == null)
                {
                    forceGo = false;
                    break;
                }

                var tempHeight = Convert.ToDouble(templateRow.Height.Replace("px", string.Empty));
                downloadedPageTableHeight = downloadedPageTableHeight - tempHeight;
                // A row is kept only if the remaining height after subtracting it still exceeds
                // that row's own height. Otherwise c is not advanced, the same row is subtracted
                // again, and the loop ends once the height reaches 0 or less. With 100 left and
                // rows of 30: 70 keeps one, 40 keeps another, 10 skips, -20 ends, so two rows are
                // kept and forceGo stays true.
                if (downloadedPageTableHeight <= tempHeight)
                    continue;

                reportRows.Add(templateRow);
                c = templateRow.RowNumber;
            }


            // Renumbering sets RowNumber on the row objects themselves, which are shared with
            // template.ReportRows.
            var j = 0;
            reportRows.ForEach(r =>
            {
                r.RowNumber = ++j;
                r.RowCells.ForEach(cell => cell.Row = r.RowNumber);
            });

            TableTemplateDataViewModel newTemplate = new TableTemplateDataViewModel
            {
                Cols = template.Cols,
                ColsWidth = template.ColsWidth,
                HiddenCols = template.HiddenCols,
                Id = template.Id,
                Name = template.Name,
                Rows = reportRows.Count,
                ReportRows = reportRows
            };

            Dictionary<int, string> dic = new Dictionary<int, string>
            {{ newTemplate.Id, Domino.FileIO.Html.Html.CreatePageDataTable(newTemplate) }};
            page = HtmlParser.ReplaceTableTemplateIdsWithHtml(page, dic);
            // Returned to the caller as the point where the continuation overload resumes.
            lastPageLastRow = c;
            return HtmlParser.ReplaceUnderlinedText(HtmlParser.ReplaceImagesAddresses(page));
        }

        /// <summary>
        /// Builds a continuation page after row c. When c is at or past the template's row count,
        /// it returns an empty string with forceGo false. Otherwise it takes a prepared copy of the
        /// original page with the new number, measures its content height, puts the repeated rows
        /// first, and then adds rows from c+1 while height stays positive.
        /// </summary>
        private string GetTotalCostStatementPageHtml(string orgPage, TableTemplateDataViewModel template, int currentPageNumber, PageOrientation pageOrientation, int c, out bool forceGo,
            out int lastPageLastRow)
        {
            lastPageLastRow = c;
            if (lastPageLastRow >= template.ReportRows.Count)
            {
                forceGo = false;
                lastPageLastRow = c;
                return string.Empty;
            }

            forceGo = true;
            lastPageLastRow = c;
            var page = PreparePgCopyNewPage(orgPage, currentPageNumber);
            var downloadedPageTableHeight = HtmlParser.GetContentHeightPx(page, pageOrientation);
            List<TableTemplateRowViewModel> reportRows = new List<TableTemplateRowViewModel>();
            template.ReportRows.Select(t => t).Where(t => t.IsRepeated).ToList().ForEach(t =>
            {
                reportRows.Add(t);
                downloadedPageTableHeight -= Convert.ToDouble(t.Height.Replace("px", string.Empty));
            });

            // A c of 0 means no rows were emitted yet, so the page starts after the last repeated
            // row.
            if (c == 0)
                c = reportRows.LastOrDefault()?.RowNumber ?? 0;
            var firstRow = c;

            while (downloadedPageTableHeight > 0)
            {
                var templateRow = template.ReportRows.FirstOrDefault(t => t.RowNumber == c + 1);
                if (templateRow == null)
                {
                    forceGo = false;
                    break;
                }

                downloadedPageTableHeight = downloadedPageTableHeight - Convert.ToDouble(templateRow.Height.Replace("px", string.Empty));
                // The first row after firstRow is always kept even if it overflows, so each
                // continuation page advances by at least one row. A later row that drives the
                // height to 0 or below is not kept, and the loop then ends. With 50 left and a
                // first row of 80, that row is kept at -30 and the page closes.
                if (downloadedPageTableHeight <= 0 && c != firstRow)
                    continue;

                reportRows.Add(templateRow);
                c = templateRow.RowNumber;
            }


            var j = 0;
            reportRows.ForEach(r =>
            {
                r.RowNumber = ++j;
                r.RowCells.ForEach(cell => cell.Row = r.RowNumber);
            });

            TableTemplateDataViewModel newTemplate = new TableTemplateDataViewModel
            {
                Cols = template.Cols,
                ColsWidth = template.ColsWidth,
                HiddenCols = template.HiddenCols,
                Id = template.Id,
                Name = template.Name,
                Rows = reportRows.Count,
                ReportRows = reportRows
            };

            Dictionary<int, string> dic = new Dictionary<int, string>
            {{ newTemplate.Id, Domino.FileIO.Html.Html.CreatePageDataTable(newTemplate) }};
            page = HtmlParser.ReplaceTableTemplateIdsWithHtml(page, dic);
            lastPageLastRow = c;
            return HtmlParser.ReplaceUnderlinedText(HtmlParser.ReplaceImagesAddresses(page));
        }

        /// <summary>
        /// Continuation pages start from copied-page content, and only then is the page number set.
        /// </summary>
        private string PreparePgCopyNewPage(string orgPage, int currentPageNumber)
        {
            orgPage = HtmlParser.PrepareCopiedPageContent(orgPage);
            orgPage = HtmlParser.SetPageNumber(orgPage, currentPageNumber);
            return orgPage;
        }

        /// <summary>
        /// Appends a SavedStatement with a new GUID id and the current time to the statement's
        /// saved versions and commits. fileCode holds the path returned by SaveFilePath, and pages
        /// holds the selection text the file was built from.
        /// </summary>
        public void SaveStatementFile(int id, string fileName, string fileCode, string title, string description, string pages)
        {
            SavedStatement saveSetting = new SavedStatement
            {
                FileName = fileName,
                Id = Guid.NewGuid().ToString(),
                TimeCreated = DateTime.Now,
                Code = fileCode,
                Title = title,
                Description = description,
                Pages = pages
            };
            var statement = _financialStatements.Find(id);
            statement.AddSavedVersion(saveSetting);
            _uow.MarkAsChanged(statement);
            _uow.Commit();
        }

        /// <summary>
        /// Finds the statement by a text match of the file id inside the SavedVersions JSON column
        /// and reads only its Id and that column. Returns (false, 0) when no statement in the
        /// period matches, otherwise (true, statement id) after the version is removed.
        /// </summary>
        public Tuple<bool, int> DeleteStatementFile(string fileId, int periodId)
        {
            var statement = _financialStatements.Where(m => m.PeriodId == periodId && m.SavedVersions.Contains(fileId))
                    .Select(m => new { m.Id, m.SavedVersions })
                    .FirstOrDefault();
            if (statement == null)
                return new Tuple<bool, int>(false, 0);

            // A detached stub carries only Id and SavedVersions, so just that one column is
            // written back.
            var localStatement = new FinancialStatement { Id = statement.Id, SavedVersions = statement.SavedVersions};
            localStatement.RemoveSavedVersion(fileId);
            _uow.UpdateSingleProperty(localStatement, nameof(localStatement.SavedVersions));
            _uow.Commit();
            return new Tuple<bool, int>(true, localStatement.Id);
        }
        #endregion

        public PageModel<MagazineFileViewModel> GetStatementFiles(MagazineFilterModel model)
        {
            // Total is counted before sorting and paging.
            var statementSavedVersions = GetStatementSavedVersions(model.PeriodId, model.SimpleSearchKey);

            return new PageModel<MagazineFileViewModel>
            {
                Total = statementSavedVersions.Count,
                List =
                    statementSavedVersions.OrderBy(model.SortProperty, (int)model.SortDirection)
                        .Paging(model.PageNumber, model.PageSize)
                        .ToList()
            };
        }

        /// <summary>
        /// Saved versions of every statement in the period are flattened in memory, with the
        /// statement id and title attached to each. The search is a case-insensitive substring test
        /// on file name, statement title and description, and a match in any of them keeps the row;
        /// null or empty fields are ignored.
        /// </summary>
        public List<MagazineFileViewModel> GetStatementSavedVersions(int periodId, string searchKey)
        {
            var statements = _financialStatements.Where(m => m.PeriodId == periodId && !string.IsNullOrEmpty(m.SavedVersions))
                    .Select(m => new { m.Id, m.Title, m.SavedVersions })
                    .ToList();

            var result = statements.SelectMany(statement => statement.SavedVersions.ListFromJson<SavedStatement>()
                .Select(version => new MagazineFileViewModel
                {
                    Id = version.Id,
                    FileName = version.FileName,
                    MagazineId = statement.Id,
                    MagazineTitle = statement.Title,
                    TimeCreated = version.TimeCreated,
                    Description = version.Description,
                    Pages = version.Pages,
                    FileCode = version.Code
                })).ToList();

            if (!string.IsNullOrEmpty(searchKey))
            {
                result = result.Where(m => new[] { m.FileName, m.MagazineTitle, m.Description }
                    .Any(v => !string.IsNullOrEmpty(v) && v.IndexOf(searchKey, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            }

            return result;
        }

        public List<TimedSelectItem<string>> GetStatementSavedVersionSelectList(int periodId)
        {
            // Only Financial magazines with saved versions are read.
            var statements = _financialStatements.Where(m => m.PeriodId == periodId && m.MagazineType == MagazineType.Financial && !string.IsNullOrEmpty(m.SavedVersions))
                    .Select(m => new { m.Id, m.Title, m.SavedVersions })
                    .ToList();
            
            List<TimedSelectItem<string>> statementSavedVersions = new List<TimedSelectItem<string>>();

            foreach (var statement in statements)
            {
                // Only versions without a Code are offered, so a version given a code by
                // FixSavedVersion drops out of this list.
                var savedVersions = statement.SavedVersions.ListFromJson<SavedStatement>().Where(m=>string.IsNullOrWhiteSpace(m.Code)).ToList();
                foreach (var version in savedVersions)
                {
                    var statementTitle = statement.Title;
                    // The version title is shown in parentheses only when present and different
                    // from the statement title; statement A with version B gives "A (B) - time".
                    var savedVersionTitle = !string.IsNullOrWhiteSpace(version.Title) && version.Title != statement.Title
                        ? $" ({version.Title})"
                        : string.Empty;
                    var time = version.TimeCreated.ToFullPersianDateTimeString();
                    statementSavedVersions.Add(new TimedSelectItem<string>
                    {
                        Value = version.Id,
                        Text = $"{statementTitle}{savedVersionTitle} - {time}"
                    });
                }
            }

            return statementSavedVersions;
        }

        public SavedStatement GetStatementNameOfSavedFile(int periodId, string fileId)
        {
            // Contains on the JSON column is a text match; the exact Id comparison is done below
            // after parsing.
            var statement = _financialStatements.Where(m => m.PeriodId == periodId && m.SavedVersions.Contains(fileId))
                .Select(m => new { m.Title, m.SavedVersions })
                .FirstOrDefault();
            
            if (statement == null)
                return null;

            var statementFile = statement.SavedVersions.ListFromJson<SavedStatement>().FirstOrDefault(m => m.Id == fileId);
            if (statementFile != null)
            {
                // The returned version's Title is replaced by the statement's title; null is
                // returned when no statement or version matches.
                statementFile.Title = statement.Title;
            }

            return statementFile;
        }

        /// <summary>
        /// Loads the full tracked entity, sets the matching version's Code and writes it back
        /// through UpdateSavedVersion before committing. A missing statement or version makes the
        /// call do nothing.
        /// </summary>
        public void FixSavedVersion(int periodId, string fileId, string code)
        {
            var statement = _financialStatements.FirstOrDefault(m => m.PeriodId == periodId && m.SavedVersions.Contains(fileId));

            if (statement == null)
                return;

            var statementSavedVersion = statement.SavedStatements.FirstOrDefault(m => m.Id == fileId);
            if (statementSavedVersion == null)
                return;

            statementSavedVersion.Code = code;
            statement.UpdateSavedVersion(statementSavedVersion);
            _uow.MarkAsChanged(statement);
            _uow.Commit();
        }
        #endregion
    }
}
