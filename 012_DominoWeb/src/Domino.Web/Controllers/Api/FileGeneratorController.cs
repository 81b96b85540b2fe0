/*
 * Turns client export requests into generated PDF, HTML and Excel files, or, for magazine PDFs,
 * into a registered background process. Each action overwrites the period and company fields of
 * the incoming model with the caller's session data from GetUserData. It then switches on
 * ControllerName to pick the service calls for that kind of entity. For most branches, a non-blank
 * result Model is passed to SaveFilePath, and the path it returns is sent back in place of the
 * content. Services are held as Lazy values, so a request only builds the services its branch
 * touches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.FileIO.Html;
using Domino.FileIO.Utility;
using Domino.Security.Filters;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.ViewModels.Contracts;
using Domino.ViewModels.Utility;
using Domino.Web.Controllers.ControllersBase;
using Domino.Security.Handler;
using Domino.Utility.Extensions;

namespace Domino.Web.Controllers.Api
{
    public class FileGeneratorController : ApiControllerBase
    {
        /// <summary>
        /// Each Lazy&lt;T&gt; creates its service only on the first .Value access, so unused
        /// branches cost nothing per request.
        /// </summary>
        private readonly Lazy<IAdjustmentService> _adjustmentService;
        private readonly Lazy<IReportGeneratorService> _reportGeneratorService;
        private readonly Lazy<ITableTemplateService> _tableTemplateService;
        private readonly Lazy<IDynamicTableService> _dynamicTableService;
        private readonly Lazy<IBalanceReportService> _balanceReportService;
        private readonly Lazy<IBalanceSheetService> _balanceSheetService;
        private readonly Lazy<ITreeService> _treeService;
        private readonly Lazy<IFinancialStatementService> _financialStatementService;
        private readonly Lazy<IProcessService> _processService;
        private readonly Lazy<IMappingService> _mappingService;
        private readonly Lazy<ICompanyService> _companyService;
        private readonly Lazy<IFormService> _formService;
        private readonly Lazy<IUserService> _userService;
        private readonly Lazy<IActionLogService> _actionLogService;
        private readonly Lazy<WorkflowService> _workflowService;
        private readonly Lazy<IPeriodService> _periodService;

        /// <summary>
        /// The common service, token service and mapper go to the base class, which keeps them as
        /// _commonService and _tokenHandler. The remaining services are stored here.
        /// </summary>
        public FileGeneratorController(Lazy<IAdjustmentService> adjustmentService,
            Lazy<IReportGeneratorService> reportGeneratorService,
            Lazy<ITableTemplateService> tableTemplateService,
            Lazy<IDynamicTableService> dynamicTableService,
            Lazy<IBalanceReportService> balanceReportService,
            Lazy<IBalanceSheetService> balanceSheetService,
            Lazy<ITreeService> treeService,
            Lazy<IFinancialStatementService> financialStatementService,
            Lazy<IProcessService> processService,
            Lazy<IMappingService> mappingService,
            Lazy<IFormService> formService,
            Lazy<ICompanyService> companyService,
            Lazy<IUserService> userService,
            Lazy<IActionLogService> actionLogService,
            Lazy<ICommonService> commonService,
            Lazy<ITokenService> tokenHandler,
            Lazy<WorkflowService> workflowService,
            Lazy<IPeriodService> periodService,
            IMapper mapper) : 
            base(commonService, tokenHandler, mapper)
        {
            _adjustmentService = adjustmentService;
            _reportGeneratorService = reportGeneratorService;
            _tableTemplateService = tableTemplateService;
            _dynamicTableService = dynamicTableService;
            _balanceReportService = balanceReportService;
            _balanceSheetService = balanceSheetService;
            _treeService = treeService;
            _financialStatementService = financialStatementService;
            _processService = processService;
            _mappingService = mappingService;
            _formService = formService;
            _companyService = companyService;
            _userService = userService;
            _actionLogService = actionLogService;
            _workflowService = workflowService;
            _periodService = periodService;
        }

        /// <summary>
        /// Checks the options and starts asynchronous magazine PDF generation instead of building
        /// the file here. The response carries either errors or a process id.
        /// </summary>
        [HttpPost]
        [Route("api/filegenerator/postmagazinepdf")]
        public IHttpActionResult MagazinePdf([FromBody]FinancialStatementPdfOptions model)
        {
            // Session values override any period or company fields the client put in the body, so
            // the export always runs for the caller's current company and period.
            var userData = GetUserData();

            model.Name = _commonService.Value.GetEntityName(model.Id, ControllerName.FinancialStatement);
            model.PeriodId = userData.Period.Id;
            model.ReferencePeriod = userData.Period.ReferencePeriod;
            model.CompanyId = userData.Company.Id;
            model.CompanyName = userData.Company.Name;
            model.CompanyType = userData.Company.CompanyType;
            // Comparative periods are looked up from the session period just assigned above, so
            // this must stay after the PeriodId assignment.
            model.ComparativePeriods = _periodService.Value.GetPeriodComparatives(model.PeriodId);

            var result = new ProcessStartResponse();

            // A non-null message means the options are invalid. The request stops with that single
            // error and no process is registered.
            var errorMessage = _financialStatementService.Value.CheckPdfOptions(model);

            if (errorMessage != null)
            {
                result.Errors.Add(errorMessage);
                return Ok(result);
            }

            var requirements = _financialStatementService.Value.GetPdfRequirements(model);

            // A zero page count yields LoadPdfEmptyFileError rather than starting a process that
            // would have nothing to render.
            if (requirements.PageCount == 0)
            {
                result.Errors.Add(new ErrorMessage(ErrorCodes.LoadPdfEmptyFileError));
                return Ok(result);
            }

            // Url.Authority is the host plus any non-default port, for example "example.org:8443".
            // Together with the scheme taken from IsSecureConnection, this lets the process build
            // addresses back to the current site.
            requirements.SiteName = HttpContext.Current.Request.Url.Authority;
            requirements.RequestScheme = HttpContext.Current.Request.IsSecureConnection ? "https" : "http";

            // The process is registered under the caller's user, company and period ids. Only the
            // returned id reaches the client.
            string processId = _processService.Value.RegisterProcess(ProcessType.MagazinePdfGenerate, requirements,
                userData.User.UserId, userData.Company.Id, userData.Period.Id);

            result.ProcessId = processId;

            return Ok(result);
        }

        /// <summary>
        /// Builds a PDF synchronously for the entity kind in ControllerName. If no case matches,
        /// Model stays "" and nothing is saved.
        /// </summary>
        [HttpPost]
        [Route("api/filegenerator/postpdf")]
        public IHttpActionResult Pdf([FromBody]PdfGenerateModel model)
        {
            var userData = GetUserData();

            model.CurrentPeriodId = userData.Period.Id;
            model.CompanyId = userData.Company.Id;
            model.CompanyType = userData.Company.CompanyType;
            model.CompanyName = userData.Company.Name;
            model.ReferencePeriod = userData.Period.ReferencePeriod;

            // Starts as an empty string so the blank check at the end skips saving when no branch
            // produced content.
            var result = new ReturnModel<string>
            {
                Model = ""
            };

            switch (model.ControllerName)
            {
                case ControllerName.FinancialStatement:
                    // The magazine request's HTML Content is parsed twice: once for the embedded
                    // table template ids and once for the chart ids. Both lists feed the page
                    // rendering below.
                    var financialStatementPdfRequest = model.ForMagazine();

                    financialStatementPdfRequest.Name = _commonService.Value.GetEntityName(financialStatementPdfRequest.Id, ControllerName.FinancialStatement);

                    var tableTemplateIdList = HtmlParser.GetTableTemplateIdList(financialStatementPdfRequest.Content);
                    var chartIdList = HtmlParser.GetChartList(financialStatementPdfRequest.Content);

                    var options = _financialStatementService.Value.GetReportPreviewOptionsForMagazine(financialStatementPdfRequest);

                    var type = _financialStatementService.Value.GetMagazineType(financialStatementPdfRequest.Id);

                    // A magazine type other than the two handled leaves result empty, but
                    // InputData is still set below.
                    switch (type)
                    {
                        case MagazineType.TableTemplates:
                            // Template contents are produced first. Both the HTML rendering and
                            // the model list for charts come from this one list, so each step
                            // works on the same templates.
                            var reportTemplateContents = _reportGeneratorService.Value.GetReportTemplateContents(tableTemplateIdList,
                                options);

                            var reportTemplates = _reportGeneratorService.Value.GetReportTemplateContentsHtml(reportTemplateContents);

                            // The host and scheme come from the current request, in the same way
                            // as MagazinePdf, and are passed on for chart rendering.
                            var host = HttpContext.Current.Request.Url.Authority;
                            var scheme = HttpContext.Current.Request.IsSecureConnection ? "https" : "http";

                            var tableTemplateModels = reportTemplateContents.Select(a => a.Model).ToList();

                            _reportGeneratorService.Value.GetReportTemplateChartsHtml(tableTemplateModels, chartIdList, host, scheme);

                            // GetPagePdf returns a new result object, so warnings have to be
                            // attached after this call or they would be lost.
                            result = _financialStatementService.Value.GetPagePdf(financialStatementPdfRequest.Content, reportTemplates, chartIdList);

                            // Warnings from every template are flattened into one list. For
                            // example, two templates with one warning each give two warnings.
                            result.Warnings = reportTemplateContents.SelectMany(a => a.Warnings).ToList();
                            break;
                        case MagazineType.TotalCostReport:
                            var totalCostReportTemplateContents = _reportGeneratorService.Value.GetTotalCostReportTemplateContents(tableTemplateIdList,
                                options);

                            result = _financialStatementService.Value.GetTotalCostPagePdf(financialStatementPdfRequest.Content, totalCostReportTemplateContents);
                            break;
                    }

                    model.InputData = financialStatementPdfRequest;
                    break;
                case ControllerName.Adjustment:
                    // ForIntId reads the adjustment id from the request. The id and its display
                    // name become the recorded InputData.
                    var adjustmentId = model.ForIntId();

                    var adjustmentResult = new IdNameHolderModel<int>
                    {
                        Id = adjustmentId,
                        Name = _commonService.Value.GetEntityName(adjustmentId, ControllerName.Adjustment)
                    };

                    result = _adjustmentService.Value.GetAdjustmentPdf(adjustmentId, userData.Period.Title, userData.Company.Name);

                    model.InputData = adjustmentResult;
                    break;
                case ControllerName.TableTemplate:
                case ControllerName.Form:
                    // Table templates and forms share this path, and both resolve names as
                    // TableTemplate.
                    var inputData = model.ForTableTemplate();

                    var defaultModel = _reportGeneratorService.Value.GetDefaultTemplatePreviewOptions(userData.Period.Id,
                        userData.Company.Id);

                    // Defaults come from the session period and company. Their ComparativePeriods
                    // are reused below for node lookup and validation.
                    inputData.SetDefaults(defaultModel);

                    inputData.Name = _commonService.Value.GetEntityName(inputData.TableTemplateId,
                        ControllerName.TableTemplate);

                    var warnings = new List<ErrorMessage>();

                    // Null Data means no client-supplied rows, so node lookup and validation are
                    // skipped and no warnings are carried.
                    if (inputData.Data != null)
                    {
                        // Rows are filled before node lookup, because
                        // FindNodesInReportContentToSave and ValidateExcelData both read
                        // inputData.Data.
                        inputData.Data.FillReportRows();

                        var nodesInfo =
                            _reportGeneratorService.Value.FindNodesInReportContentToSave(inputData.Data,
                                userData.Period.Id, defaultModel.ComparativePeriods.ToComparativePeriod());

                        var errors =
                            _reportGeneratorService.Value.ValidateExcelData(inputData.Data, userData.Period.Id,
                                userData.Period.ReferencePeriod, userData.Company.Id, nodesInfo, defaultModel.ComparativePeriods.ToComparativePeriod());

                        // This break leaves the whole switch. The result then holds only the
                        // validation errors, no PDF is built and InputData is not recorded.
                        if (errors.Errors.Any())
                        {
                            result.Errors.AddRange(errors.Errors);
                            break;
                        }

                        warnings = errors.Warnings;
                        inputData.UsedNodes = nodesInfo;
                    }

                    // Generation runs inside TryExecute, which is given no second delegate here.
                    // Result is assigned within the lambda through the captured variable.
                    ExecuteHandler.TryExecute(() =>
                    {
                        var tableTemplate = _tableTemplateService.Value.GetTemplateInfo(inputData.TableTemplateId);

                        // The orientation from the request replaces the template's stored
                        // orientation before rendering.
                        tableTemplate.PageOrientation = inputData.PageOrientation;

                        result = _reportGeneratorService.Value.GetTableTemplatePdf(inputData, tableTemplate);
                        // Set after GetTableTemplatePdf because that call replaces result.
                        // Warnings assigned earlier would be dropped.
                        result.Warnings = warnings;
                    });

                    model.InputData = inputData;
                    break;
                case ControllerName.TemplateGroup:
                    // ForGroupPeriod supplies both the group id and the period whose company
                    // options are gathered.
                    var groupPeriod = model.ForGroupPeriod();

                    var groupOptions =
                        _tableTemplateService.Value.GetCompanyTableTemplateOptionsInGroup(groupPeriod.Id,
                            groupPeriod.PeriodId);

                    var groupTemplate = _tableTemplateService.Value.GetTemplateInfo(groupPeriod.Id);

                    // Group PDFs are always rendered horizontally, whatever the template stores.
                    groupTemplate.PageOrientation = PageOrientation.Horizontal;

                    result = ExecuteHandler.TryExecute(() => _reportGeneratorService.Value.GetTableTemplatePdf(groupOptions, groupTemplate));
                    break;
            }

            // Content in Model is saved as FinancialReport and replaced by the path SaveFilePath
            // returns. A blank or whitespace Model is returned as is.
            if (!string.IsNullOrWhiteSpace(result.Model))
            {
                var path = _commonService.Value.SaveFilePath(result.Model, FileType.FinancialReport);
                result.Model = path;
            }

            return Ok(result);
        }

        /// <summary>
        /// GET variant that renders a financial statement preview as HTML. Input comes from the
        /// query string.
        /// </summary>
        [HttpGet]
        [Route("api/filegenerator/gethtml")]
        public IHttpActionResult GetHtml([FromUri] PdfGenerateModel model)
        {
            var result = new ReturnModel<string>
            {
                Model = ""
            };

            var userData = GetUserData();

            switch (model.ControllerName)
            {
                case ControllerName.FinancialStatement:
                    // Requirements are built from the statement id, the session company and the
                    // reference period, instead of from client options as in MagazinePdf.
                    var requirements = _financialStatementService.Value.GetPdfRequirements(model.Id, userData.Company, userData.Period.ReferencePeriod);

                    // Marks the requirements as a preview before any rendering uses them.
                    requirements.PdfSaveState = PdfSaveState.Preview;

                    var defaultModel = _reportGeneratorService.Value.GetDefaultTemplatePreviewOptions(userData.Period.Id,
                        userData.Company.Id);

                    // Applies the default preview options for the session period and company onto
                    // the requirements' own Options.
                    requirements.Options.SetDefaults(defaultModel);

                    var name = "";

                    // Both branches render the templates listed in UsedReportTemplates.
                    // TotalCostReport uses the total-cost contents and statement builder instead
                    // of per-template HTML.
                    switch (requirements.MagazineType)
                    {
                        case MagazineType.TableTemplates:
                            var reportTemplates = _reportGeneratorService.Value.GetReportTemplateContentsHtml(requirements.UsedReportTemplates,
                                requirements.Options);

                            result = _financialStatementService.Value.GetStatementHtml(requirements, reportTemplates, out name);
                            break;
                        case MagazineType.TotalCostReport:
                            var reports = _reportGeneratorService.Value.GetTotalCostReportTemplateContents(requirements.UsedReportTemplates,
                                requirements.Options);

                            result = _financialStatementService.Value.GetTotalCostStatementHtml(requirements, reports, out name);
                            break;
                    }
                    break;
            }

            // HTML output is saved with FileType.FinancialReportHtml, so it is stored differently
            // from PDF output.
            if (!string.IsNullOrWhiteSpace(result.Model))
            {
                var path = _commonService.Value.SaveFilePath(result.Model, FileType.FinancialReportHtml);
                result.Model = path;
            }

            return Ok(result);
        }

        /// <summary>
        /// Excel exports guarded by the PermissionRequired filter, which is given four controller
        /// names. Only the TreesRelation branch awaits, and every other branch completes
        /// synchronously.
        /// </summary>
        [HttpPost]
        [PermissionRequired(ControllerName.Tree, ControllerName.DynamicTableSearch,
            ControllerName.Worksheet, ControllerName.FormData)]
        [Route("api/filegenerator/postdownloadexcel")]
        public async Task<IHttpActionResult> GetExcel([FromBody] ExcelGenerateModel model)
        {
            var userData = GetUserData();
            model.PeriodId = userData.Period.Id;
            model.ReferencePeriod = userData.Period.ReferencePeriod;
            model.CompanyId = userData.Company.Id;
            model.CompanyType = userData.Company.CompanyType;
            model.CompanyName = userData.Company.Name;

            var result = new ReturnModel<string>
            {
                Model = ""
            };

            switch (model.ControllerName)
            {
                case ControllerName.DynamicTable:
                    result = _dynamicTableService.Value.GetDynamicTableExcel(model.ForDynamicTable());
                    break;
                case ControllerName.Tree:
                    var treeExcelInfo = model.ForTree();
                    result = _treeService.Value.GetTreeExcel(treeExcelInfo);
                    model.InputData = treeExcelInfo;
                    break;
                case ControllerName.TreesRelation:
                    var ids = model.ForIntList();
                    // The only asynchronous service call. Its ids come from the body, while the
                    // period comes from the session values set above.
                    result = await _treeService.Value.GetConsolidatedNodesUsageExcel(model.PeriodId, ids, userData.Period.ReferencePeriod);
                    break;
                case ControllerName.BalanceSheet:
                    var filter = model.ForBalanceData();
                    // The sheet name is resolved before filtering, so the recorded InputData
                    // carries it.
                    filter.Name = _commonService.Value.GetEntityName(filter.SheetId, ControllerName.BalanceSheet);

                    var data = _balanceSheetService.Value.DataFilterBy(filter);

                    // For report exports, the filtered list is replaced by data enriched with
                    // mapping information. Plain exports use the filtered data directly.
                    if (filter.IsReport)
                    {
                        data = _mappingService.Value.SetMappingInfoForBalanceSheet(filter, data.List);
                    }

                    result = _balanceSheetService.Value.GenerateBalanceDataExcelFile(data, filter.SheetId, filter.IsReport);

                    model.InputData = filter;
                    break;
                case ControllerName.TableTemplate:
                    var inputData = model.ForTableTemplate();

                    var defaultModel = _reportGeneratorService.Value.GetDefaultTemplatePreviewOptions(userData.Period.Id,
                        userData.Company.Id);

                    inputData.SetDefaults(defaultModel);

                    // Exactly one id selects that template and its single name. Two or more ids,
                    // or an empty non-null list, fill NameList instead. A null list sets neither.
                    // For example, [7] gives TableTemplateId 7, and [3, 5] gives a two-entry
                    // NameList lookup.
                    if (inputData.IdList != null && inputData.IdList.Count == 1)
                    {
                        inputData.TableTemplateId = inputData.IdList.FirstOrDefault();
                        inputData.Name = _commonService.Value.GetEntityName(inputData.TableTemplateId,
                            ControllerName.TableTemplate);
                    }
                    else if (inputData.IdList != null)
                    {
                        inputData.NameList = _tableTemplateService.Value.GetTableTemplatesName(inputData.IdList, inputData.CurrentCompanyPeriodId);
                    }

                    var warnings = new List<ErrorMessage>();

                    if (inputData.Data != null)
                    {
                        inputData.Data.FillReportRows();
                        var nodesInfo = _reportGeneratorService.Value.FindNodesInReportContentToSave(inputData.Data, userData.Period.Id, defaultModel.ComparativePeriods.ToComparativePeriod());

                        var errors = _reportGeneratorService.Value.ValidateExcelData(inputData.Data,
                            userData.Period.Id,
                            userData.Period.ReferencePeriod, userData.Company.Id, nodesInfo, defaultModel.ComparativePeriods.ToComparativePeriod());
                        // As in Pdf, this break exits the switch with only the errors, skipping
                        // Excel generation and the InputData assignment.
                        if (errors.Errors.Any())
                        {
                            result.Errors.AddRange(errors.Errors);
                            break;
                        }

                        warnings = errors.Warnings;
                        inputData.UsedNodes = nodesInfo;

                    }

                    // TryExecute receives the generation delegate plus a second delegate that adds
                    // SaveFileError to the result.
                    ExecuteHandler.TryExecute(() =>
                    {
                        // Set immediately before generation so the Excel export is built with
                        // RemoveHiddens on.
                        inputData.RemoveHiddens = true;

                        result = _reportGeneratorService.Value.GetTableTemplateExcel(inputData);
                        // Assigned after GetTableTemplateExcel because that call replaces result.
                        result.Warnings = warnings;
                    }, () =>
                    {
                        result.Errors.Add(new ErrorMessage(ErrorCodes.SaveFileError));
                    });

                    model.InputData = inputData;
                    break;
                case ControllerName.DynamicTableSearch:
                    var searchInput = model.ForDynamicTableSearching();

                    // The export name is taken from the table scheme for the table id, period and
                    // reference period in the search input.
                    searchInput.Name = _dynamicTableService.Value.FindScheme(searchInput.TableId, searchInput.PeriodId, searchInput.ReferencePeriod).Name;

                    result = ExecuteHandler.TryExecute(() => _dynamicTableService.Value.GetDynamicTableExcel(searchInput));

                    model.InputData = searchInput;
                    break;
                case ControllerName.Worksheet:
                    result = ExecuteHandler.TryExecute(() => _balanceReportService.Value.GetWorksheetExcel(model));
                    break;
                case ControllerName.MappingRule:
                    var ruleType = model.ForMappingRuleType().Type;
                    // The report is generated the same way for every rule type. The inner switch
                    // only collects names for InputData.
                    result = _mappingService.Value.GetMappingRuleReports(model);

                    switch (ruleType)
                    {
                        case RuleExcelType.Preview:
                            var previewModel = model.ForMappingRulePreview();

                            // NameList receives the balance sheet name first and the tree name
                            // second. The same order is used for the Result type below.
                            previewModel.NameList.Add(_commonService.Value.GetEntityName(previewModel.BalanceSheetId, ControllerName.BalanceSheet));
                            previewModel.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(previewModel.TreeId, model.PeriodId).Name);

                            model.InputData = previewModel;
                            break;
                        case RuleExcelType.Result:
                            var resultModel = model.ForMappingRuleResult();

                            resultModel.NameList.Add(_commonService.Value.GetEntityName(resultModel.BalanceSheetId, ControllerName.BalanceSheet));
                            resultModel.NameList.Add(_treeService.Value.GetTree<TreeViewModel>(resultModel.TreeId, model.PeriodId).Name);

                            model.InputData = resultModel;

                            break;
                    }
                    break;
                case ControllerName.Mapping:
                    var mappingId = model.ForIntId();

                    var mappingResult = new IdNameHolderModel<int>
                    {
                        Id = mappingId,
                        Name = _treeService.Value.GetTree<TreeViewModel>(mappingId, model.PeriodId).Name
                    };

                    // The tree name resolved above goes only into InputData. The report itself is
                    // built from period, mapping id, company id and company type.
                    result = _mappingService.Value.GetNodeMappingReport(model.PeriodId, mappingId, model.CompanyId, model.CompanyType);

                    model.InputData = mappingResult;
                    break;
                case ControllerName.FormData:
                    var formDataFilter = model.ConvertInputData<FormDataFilterModel>();

                    formDataFilter.CompanyId = userData.Company.Id;
                    formDataFilter.CompanyName = userData.Company.Name;
                    formDataFilter.ForExcel = true;
                    formDataFilter.ReferencePeriod = userData.Period.ReferencePeriod;

                    // The filter is limited to the session company's group descendants for the
                    // reference period before the form data is queried.
                    formDataFilter.Companies = _companyService.Value.GetGroupDescendants<CompanyViewModel>(userData.Company.Id, userData.Period.ReferencePeriod);
                    formDataFilter.Name = _formService.Value.GetForm(formDataFilter.FormId).Title;

                    var formDataPage = _formService.Value.FormDataFilterBy(formDataFilter);

                    // Each row is cast with 'as', so rows not implementing IUserNameInfo appear as
                    // null entries in the list handed to SetUserCompleteName.
                    _userService.Value.SetUserCompleteName(formDataPage.List.Select(a => a as IUserNameInfo).ToList());

                    result = _formService.Value.GenerateFormDataExcel(formDataPage.Fields, formDataPage.List);

                    model.InputData = formDataFilter;
                    break;
                case ControllerName.UserAction:
                    var userActionFilterModel = model.ConvertInputData<UserActionFilterModel>();
                    userActionFilterModel.CompanyId = userData.Company.Id;
                    userActionFilterModel.ForExcel = true;
                    // Permissions are looked up by the session user's name and passed into the
                    // filter.
                    userActionFilterModel.UserPermissions = _tokenHandler.Value.GetPermissionsByUser(userData.User.UserName);

                    var userActivityViewModels = _actionLogService.Value.FilterBy(userActionFilterModel);

                    result = _actionLogService.Value.GenerateUserActionExcel(userActivityViewModels.List, userData.Company.Name);
                    break;
                case ControllerName.TemplateGroup:
                    // ForGroupPeriod is evaluated twice, once for the group id and once for the
                    // period id.
                    var tableTemplatePreviewOptions =
                        _tableTemplateService.Value.GetCompanyTableTemplateOptionsInGroup(model.ForGroupPeriod().Id,
                            model.ForGroupPeriod().PeriodId);

                    // Hidden rows are removed for group Excel exports, matching the single
                    // template branch.
                    tableTemplatePreviewOptions.RemoveHiddens = true;

                    result = _reportGeneratorService.Value.GetTableTemplateExcel(tableTemplatePreviewOptions);
                    break;
            }

            if (!string.IsNullOrWhiteSpace(result.Model))
            {
                // Every Excel branch saves as ReportExcel, including TreesRelation and mapping
                // reports.
                var path = _commonService.Value.SaveFilePath(result.Model, FileType.ReportExcel);
                result.Model = path;
            }

            return Ok(result);
        }

        /// <summary>
        /// Returns preview columns and rows directly as a ReportPreviewModel, with no file saved.
        /// Only AdjustmentItem is handled, and other names return an empty model.
        /// </summary>
        [HttpPost]
        [Route("api/filegenerator/postreportpreview")]
        public IHttpActionResult GetReportPreview([FromBody]ReportInput model)
        {
            var userData = GetUserData();

            model.PeriodId = userData.Period.Id;
            model.CompanyId = userData.Company.Id;
            model.CompanyType = userData.Company.CompanyType;

            var result = new ReportPreviewModel();

            switch (model.ControllerName)
            {
                case ControllerName.AdjustmentItem:
                    var input = model.AdjustmentItemInput();

                    // A missing or non-positive TreeId skips the tree lookup through short-circuit
                    // evaluation. Only a tree whose CurrencyType is Currency switches the amount
                    // type to IfrsType.
                    if (input.TreeId != null &&
                        input.TreeId > 0 &&
                        _treeService.Value.GetTree<TreeViewModel>(input.TreeId.Value, model.PeriodId).CurrencyType ==
                        CurrencyType.Currency)
                    {
                        input.AmountType = AmountType.IfrsType;
                    }

                    input.Name = _commonService.Value.GetEntityName(input.AdjustmentId, ControllerName.Adjustment);
                    // Columns depend only on company type, and rows are then computed against
                    // those columns, so columns must be built first.
                    result.Columns = _adjustmentService.Value.GetReportColumns(userData.Company.CompanyType);
                    result.Rows = _adjustmentService.Value.GetReportRows(result.Columns, input);
                    model.InputData = input;
                    break;
            }

            return Ok(result);
        }

        /// <summary>
        /// Builds the adjustment item report as Excel or PDF from the columns the client arranged
        /// in the preview.
        /// </summary>
        [HttpPost]
        [Route("api/filegenerator/postreport")]
        public IHttpActionResult GetReport([FromBody]ReportOutput model)
        {
            var userData = GetUserData();

            model.PeriodId = userData.Period.Id;
            model.CompanyId = userData.Company.Id;
            model.CompanyType = userData.Company.CompanyType;

            var result = new ReturnModel<string>
            {
                Model = ""
            };

            var reportResult = new ReportPreviewModel();

            switch (model.ControllerName)
            {
                case ControllerName.AdjustmentItem:
                    // Order is reassigned from list position, starting at 1. For example, three
                    // columns in the list get orders 1, 2 and 3, whatever order values the client
                    // sent.
                    for (int i = 0; i < model.Columns.Count; i++)
                    {
                        model.Columns[i].Order = i + 1;
                    }

                    var input = model.AdjustmentItemInput();

                    if (input.TreeId != null &&
                        input.TreeId > 0 &&
                        _treeService.Value.GetTree<TreeViewModel>(input.TreeId.Value, model.PeriodId).CurrencyType ==
                        CurrencyType.Currency)
                    {
                        input.AmountType = AmountType.IfrsType;
                    }

                    input.Name = _commonService.Value.GetEntityName(input.AdjustmentId, ControllerName.Adjustment);

                    // Data properties are filled in on the client's columns before rows are
                    // computed from them, so rows match the completed column set.
                    _adjustmentService.Value.CompleteDataPropertiesOfReportColumns(model.Columns, userData.Company.CompanyType);
                    reportResult.Columns = model.Columns;
                    // Rows named in ExcludedRows are passed through so GetReportRows can leave
                    // them out.
                    reportResult.Rows = _adjustmentService.Value.GetReportRows(model.Columns, input, model.ExcludedRows);

                    // Excel is chosen only when ReportType equals Excel. Any other value goes to
                    // the PDF builder with the requested page orientation.
                    result = model.ReportType == ReportType.Excel
                        ? _adjustmentService.Value.GetReportExcel(reportResult, userData.Period.Title, userData.Company.Name, userData.Company.CompanyType)
                        : _adjustmentService.Value.GetReportPdf(reportResult, model.PageOrientation, userData.Period.Title, userData.Company.Name);
                    model.InputData = input;
                    break;
            }

            if (!string.IsNullOrWhiteSpace(result.Model))
            {
                // The saved file type comes from a separate check: Pdf saves as FinancialReport,
                // and any other value saves as ReportExcel.
                var fileType = model.ReportType == ReportType.Pdf
                    ? FileType.FinancialReport
                    : FileType.ReportExcel;
                var path = _commonService.Value.SaveFilePath(result.Model, fileType);
                result.Model = path;
            }

            return Ok(result);
        }

        /// <summary>
        /// Fetches a stored form file for the session company and returns a saved path to it.
        /// </summary>
        [HttpPost]
        [Route("api/filegenerator/postdownloadfile")]
        public IHttpActionResult DownloadFile([FromBody] ObjectReceiver model)
        {
            var result = new ReturnModel<string>
            {
                Model = ""
            };

            var currentData = GetUserData();

            switch (model.ControllerName)
            {
                case ControllerName.FormData:
                    // TryExecute receives the download delegate and a second delegate that records
                    // SaveFileError.
                    ExecuteHandler.TryExecute(() =>
                    {
                        var downloadModel = model.ConvertInputData<FormFileDownloadModel>();

                        downloadModel.CompanyType = currentData.Company.CompanyType;

                        // Only a Normal company has CompanyId forced to the session company. For
                        // other company types the CompanyId from the request body is kept.
                        if (downloadModel.CompanyType == CompanyType.Normal)
                        {
                            downloadModel.CompanyId = currentData.Company.Id;
                        }

                        result.Model = _formService.Value.DownloadStoredFile(downloadModel);
                        return;
                    }, () =>
                    {
                        result.Errors.Add(new ErrorMessage { Code = ErrorCodes.SaveFileError });
                        return;
                    });
                    break;
            }

            if (!string.IsNullOrWhiteSpace(result.Model))
            {
                // The file type is detected from the last '/' segment. For example,
                // "forms/12/report.xlsx" gives "report.xlsx", and a value with no '/' is used
                // whole.
                var fileName = result.Model.Split('/');

                var path = _commonService.Value.SaveFilePath(result.Model, FileUtility.DetectFileType(fileName[fileName.Length - 1]));
                result.Model = path;
            }

            return Ok(result);
        }
    }
}
