/*
 * Exposes HTTP endpoints for table templates: filtering, create, update, delete, copy, preview
 * settings and preview, export, magazine lookup and a linked-template summary. Each action takes
 * the period, company and user from GetUserData, writes those ids into the incoming model and
 * hands the work to services held as Lazy, so a service is only built when an action first reads
 * its Value. Create and update can parse an uploaded file into freshly built empty report content,
 * save the template, and then initialize report data from the parsed content under the saved
 * template id. Priorities are rearranged around create, update and delete, and the other templates
 * this touches are returned next to the edited one. Post, Put and Delete call FillResponseInfo
 * before every return that carries a response model.
 */
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.CommonResource.Constants;
using Domino.DomainClasses;
using Domino.Security.Filters;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Domino.ViewModels.Utility;
using Domino.FileIO.Html;
using Html = Domino.FileIO.Html.Html;
using Newtonsoft.Json;
using Domino.Utility.Helper;
using Domino.Security.Handler;
using Domino.ServiceLayer.Process;

namespace Domino.Web.Controllers.Api
{
    using Helper = Domino.Utility.Helper;
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class TableTemplateController : ApiControllerBase
    {
        /// <summary>
        /// Each service is wrapped in Lazy, so one that an action never touches is never
        /// constructed for that request; _commonService, _tokenHandler and _mapper come from
        /// ApiControllerBase.
        /// </summary>
        private readonly Lazy<ITableTemplateService> _tableTemplateService;
        private readonly Lazy<IReportGeneratorService> _reportGeneratorService;
        private readonly Lazy<IFinancialStatementService> _financialStatementService;
        private readonly Lazy<IPeriodService> _periodService;
        private readonly Lazy<IBackupService> _backupService;
        private readonly Lazy<ISettingService> _settingService;

        /// <summary>
        /// commonService, tokenHandler and mapper go to the base class and are reached there as
        /// _commonService, _tokenHandler and _mapper; the other services are kept in this class.
        /// </summary>
        public TableTemplateController(Lazy<ITableTemplateService> tableTemplateService,
                                     Lazy<IReportGeneratorService> reportGeneratorService,
                                     Lazy<IFinancialStatementService> financialStatementService,
                                     Lazy<IPeriodService> periodService,
                                     Lazy<IBackupService> backupService,
                                     Lazy<ICommonService> commonService,
                                     Lazy<ITokenService> tokenHandler,
                                     IMapper mapper,
                                     Lazy<ISettingService> settingService
                                     ) : base(commonService, tokenHandler, mapper)
        {
            _tableTemplateService = tableTemplateService;
            _reportGeneratorService = reportGeneratorService;
            _financialStatementService = financialStatementService;
            _periodService = periodService;
            _backupService = backupService;
            _settingService = settingService;
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/tabletemplate/filterby")]
        public IHttpActionResult FilterBy([FromUri] TableTemplateFilterModel model)
        {
            var userData = GetUserData();
            // A null model is caught here as well, because model?.SortProperty yields null and
            // IsNullOrEmpty then returns true, so the action answers InsufficientInformation
            // instead of throwing.
            if (userData.Period == null || string.IsNullOrEmpty(model?.SortProperty))
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }
            // PeriodId and UserId are overwritten from the session, so any values the client sends
            // for them are ignored.
            model.PeriodId = userData.Period.Id;
            model.UserId = userData.User.UserId;
            var response = _tableTemplateService.Value.FilterBy(model);
            // A running consolidation for the period only adds a warning; the filtered results are
            // still returned.
            if (ProcessInfoProvider.HaveConsolidationProcess(userData.Period.Id))
            {
                response.Warnings.Add(new ErrorMessage() { Code = ErrorCodes.ConsolidationIsInProgress });
            }

            // The RAFT request header, when present, is echoed back in the response's Aft field;
            // only its first value is used.
            if (Request.Headers.Contains("RAFT"))
                response.Aft = Request.Headers.GetValues("RAFT").FirstOrDefault();

            return Ok(response);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/tabletemplate/post")]
        public IHttpActionResult Post([FromBody] TableTemplateAddModel model)
        {
            var userData = GetUserData();
            model.PeriodId = userData.Period.Id;

            var response = new ResponseWithPriorityModel<TableTemplateViewModel>();
            // Validation errors stop creation: nothing is saved, and the flow falls through to
            // FillResponseInfo at the end.
            var error = _tableTemplateService.Value.ValidateBeforeCreate(model);
            if (error != null && error.Any())
            {
                response.Errors.AddRange(error);
            }
            else
            {
                ReportContent reportContent = null;
                TableTemplateData reportData = null;
                // Uploaded bytes are only parsed for FreeTable and TableWithHeader; for any other
                // type the file is ignored and the template is created without report content.
                if (model.FileBytes != null)
                {
                    if (model.TemplateTableType == TemplateTableType.FreeTable ||
                        model.TemplateTableType == TemplateTableType.TableWithHeader)
                    {
                        // Empty content sized by DefaultRowNumber by DefaultColumnNumber is built
                        // first, then mapped to TableTemplateData, which ReadTableTemplateFromFile
                        // fills from the file.
                        reportContent = _reportGeneratorService.Value.CreateEmptyContent(model.DefaultRowNumber, model.DefaultColumnNumber, model.CreatedByUserId, model.CreatedByCategoryId, model.AccountType, false);
                        reportData = _mapper.Map<TableTemplateData>(reportContent);
                        var error1 = _tableTemplateService.Value.ReadTableTemplateFromFile(model.FileBytes, model.FileType, reportData);
                        // A parse error returns before RearrangePrioritiesBeforeCreate and Create
                        // run, so no template is stored and no priority is shifted.
                        if (error1 != null)
                        {
                            response.Errors.Add(error1);
                            _tableTemplateService.Value.FillResponseInfo(response, userData.User.UserId, model.PeriodId);
                            return Ok(response);
                        }
                    }
                }

                // Priorities are shifted before Create so the new template can take
                // model.Priority; the shifted templates are returned after the new one, which
                // stays at Models[0].
                var otherTemplatesList = _tableTemplateService.Value.RearrangePrioritiesBeforeCreate(model.PeriodId, model.Priority);
                var viewModel = _tableTemplateService.Value.Create(model);
                response.Models.Add(viewModel);
                response.Models.AddRange(otherTemplatesList);
                // Report data is only initialized when a file was parsed and Create returned a
                // non-zero id, and that id is copied into reportData first so the content belongs
                // to the new template.
                if (reportData != null && viewModel.Id != 0)
                {
                    reportData.Id = viewModel.Id;
                    _reportGeneratorService.Value.InitializeFinancialReportData(reportContent, reportData, userData.Period.Id, userData.Company.Id, userData.Company.CompanyType);
                }
            }
            _tableTemplateService.Value.FillResponseInfo(response, userData.User.UserId, model.PeriodId);
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/tabletemplate/put")]
        public IHttpActionResult Put([FromBody] TableTemplateViewModel model)
        {
            // An id of 0 names no stored template, so the request is rejected before any service
            // call.
            if (model.Id == 0)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }
            var response = new ResponseWithPriorityModel<TableTemplateViewModel>();
            var userData = GetUserData();

            // The stored account type is read before Update overwrites it; it is compared with
            // model.AccountType further down.
            var oldAccountType = _tableTemplateService.Value.GetTemplateAccountType(model.Id);
            var errors = _tableTemplateService.Value.ValidateBeforeUpdate(model);
            if (errors != null && errors.Any())
            {
                response.Errors.AddRange(errors);
                _tableTemplateService.Value.FillResponseInfo(response, userData.User.UserId, model.PeriodId);
                return Ok(response);
            }

            ReportContent reportContent = null;
            TableTemplateData reportData = null;

            // File handling matches Post: only FreeTable and TableWithHeader parse the upload, and
            // a parse error returns before the template or its priorities change.
            if (model.FileBytes != null)
            {
                if (model.TemplateTableType == TemplateTableType.FreeTable || 
                    model.TemplateTableType == TemplateTableType.TableWithHeader)
                {
                    reportContent = _reportGeneratorService.Value.CreateEmptyContent(model.DefaultRowNumber, model.DefaultColumnNumber,
                                                                                     model.CreatedByUserId, model.CreatedByCategoryId, 
                                                                                     model.AccountType, false);
                    reportData = _mapper.Map<TableTemplateData>(reportContent);
                    var error = _tableTemplateService.Value.ReadTableTemplateFromFile(model.FileBytes, model.FileType, reportData);
                    if (error != null)
                    {
                        response.Errors.Add(error);
                        _tableTemplateService.Value.FillResponseInfo(response, userData.User.UserId, model.PeriodId);
                        return Ok(response);
                    }
                }
            }
            // The previous priority has to be read before Update saves the new one, because
            // RearrangePrioritiesBeforeUpdate moves the other templates between the old and the
            // new position.
            var previousPriority = _tableTemplateService.Value.GetReportTemplatePriority(userData.Period.Id, model.Id);
            var otherTemplatesList = _tableTemplateService.Value.RearrangePrioritiesBeforeUpdate(userData.Period.Id, previousPriority, model.Priority);
            response.Models.Add(_tableTemplateService.Value.Update(model));
            response.Models.AddRange(otherTemplatesList);

            if (!response.Errors.Any())
            {
                // An uploaded file replaces the content: links from and to the template are
                // deleted, a remaining link use becomes a warning, the old content is deleted, and
                // then the parsed content is initialized under model.Id.
                if (reportData != null)
                {
                    reportData.Id = model.Id;
                    _reportGeneratorService.Value.DeleteLinkSourcesOfTemplate(userData.Period.Id, model.Id);
                    _reportGeneratorService.Value.DeleteLinkDestinationsOfTemplate(userData.Period.Id, model.Id);
                    var linkError = _reportGeneratorService.Value.IsReportTemplateUsedForLink(model.Id, userData.Period.Id);
                    if (linkError != null)
                    {
                        response.Warnings.Add(linkError);
                    }
                    _reportGeneratorService.Value.DeleteReportContent(model.Id);
                    _reportGeneratorService.Value.InitializeFinancialReportData(reportContent, reportData, userData.Period.Id, userData.Company.Id, userData.Company.CompanyType);
                }
                else if (oldAccountType.HasValue && (oldAccountType != model.AccountType))
                {
                    _reportGeneratorService.Value.RefreshCellsAccountType(model.Id, oldAccountType.Value, (AccountType)model.AccountType, userData.Company.CompanyType);
                }
            }

            _tableTemplateService.Value.FillResponseInfo(response, userData.User.UserId, model.PeriodId);
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/tabletemplate/delete")]
        public IHttpActionResult Delete([FromBody] IdNameHolderModel<int> model)
        {
            var userData = GetUserData();
            // GetUserData runs before this check, but nothing uses it until the id is known to be
            // non-zero.
            if (model == null || model.Id == 0)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }
            model.Name = _commonService.Value.GetEntityName(model.Id, ControllerName.ReportTemplateController);
            var response = new ResponseWithPriorityModel<TableTemplateViewModel>();

            // A template used in financial statements cannot be deleted; this check runs first and
            // returns with an error.
            var errorUsedInFs = _financialStatementService.Value.IsReportTemplateUsedInStatements(model.Id, userData.Period.Id);
            if (errorUsedInFs != null)
            {
                response.Errors.Add(errorUsedInFs);
                _tableTemplateService.Value.FillResponseInfo(response, userData.User.UserId, userData.Period.Id);
                return Ok(response);
            }
            
            var error = _tableTemplateService.Value.ValidateBeforeDelete(userData.Period.Id, model.Id);
            if (error != null)
            {
                response.Errors.Add(error);
                _tableTemplateService.Value.FillResponseInfo(response, userData.User.UserId, userData.Period.Id);
                return Ok(response);
            }

            // Use in links only warns; deletion goes ahead and the links are removed after the
            // template is deleted.
            var warning = _reportGeneratorService.Value.IsReportTemplateUsedForLink(model.Id, userData.Period.Id);
            if (warning != null)
            {
                response.Warnings.Add(warning);
            }

            // The old priority, and whether any template has a lower priority, must be read before
            // Delete removes the row these lookups depend on.
            var oldPriority = _tableTemplateService.Value.GetReportTemplatePriority(userData.Period.Id, model.Id);
            var otherTemplates = _tableTemplateService.Value.IsLowerPriorityExist(userData.Period.Id, oldPriority);
            _tableTemplateService.Value.Delete(model.Id);

            _reportGeneratorService.Value.DeleteLinkSourcesOfTemplate(userData.Period.Id, model.Id);
            _reportGeneratorService.Value.DeleteLinkDestinationsOfTemplate(userData.Period.Id, model.Id);
            // Priorities are only rearranged when lower-priority templates exist; the templates
            // that shift are returned so the client can update them.
            if (otherTemplates)
                response.Models.AddRange(_tableTemplateService.Value.RearrangePrioritiesAfterDelete(userData.Period.Id, oldPriority));

            _tableTemplateService.Value.FillResponseInfo(response, userData.User.UserId, userData.Period.Id);
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/tabletemplate/postcopy")]
        public IHttpActionResult Copy([FromBody] IdNameHolderModel<int> model)
        {
            var userData = GetUserData();
            var response = new ResponseWithPriorityModel<TableTemplateViewModel>();
            if (model == null || model.Id == 0)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }
            model.Name = _commonService.Value.GetEntityName(model.Id, ControllerName.ReportTemplateController);
            // A null copy leaves Models empty, but LastPriority is still returned, so the client
            // always receives the period's current last priority.
            var copyModel = _tableTemplateService.Value.CopyReportTemplate(model.Id, userData.User.UserId);
            if (copyModel != null)
            {
                response.Models.Add(copyModel);
                // FirstOrDefault is the copy just added, and content is copied into it from the
                // source template model.Id.
                _reportGeneratorService.Value.CopyReportTemplateContent(response.Models.FirstOrDefault(), model.Id, userData.Company.CompanyType);
                _tableTemplateService.Value.FillTemplatesInfo(response.Models, userData.User.UserId);
            }

            response.LastPriority = _tableTemplateService.Value.GetLastPriority(userData.Period.Id);
            return Ok(response);
        }

        [HttpGet]
        [PermissionRequired(PermissionType.PreviewTableTemplates)]
        [Route("api/tabletemplate/getpreviewoptions")]
        public IHttpActionResult GetPreviewOptions(int id)
        {
            var userData = GetUserData();
            // Both a company and a period are needed, because the preview periods and default
            // options are looked up for that pair.
            if (userData.Company == null || userData.Period == null)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }

            var periodModel = _periodService.Value.GetPeriodsForCreateMagazine(userData.Period.Id, userData.Company.Id);
            // The comparative periods offered for the magazine are passed in when the default
            // preview options are built, so both lists are based on the same periods.
            var periods = _reportGeneratorService.Value.GetDefaultTemplatePreviewOptions(userData.Period.Id, userData.Company.Id,
                                                                                               periodModel.ComparativePeriods);

            var model = new TableTemplatePreviewModel(periodModel, periods) { TableTemplateId = id };
            return Ok(model);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/tabletemplate/postpreviewoptions")]
        public IHttpActionResult SetPreviewOptions([FromBody] DefaultTemplatePreviewModel model)
        {
            var userData = GetUserData();
            // The settings are stored per company, user and period, and the whole preview model is
            // serialized to JSON under the PreviewTableTemplateOptions key.
            var settingSetModel = new SettingSetModel() { CompanyId = userData.Company.Id, UserId = userData.User.UserId, PeriodId = userData.Period.Id };
            settingSetModel.Settings.Add(new SettingKeyValue() { Key = PeriodSettingKey.PreviewTableTemplateOptions.ToString(), Value = JsonConvert.SerializeObject(model) });
            // The user's permissions, looked up by user name, go with the settings into
            // SetSettings.
            settingSetModel.Permissions = _tokenHandler.Value.GetPermissionsByUser(userData.User.UserName);
            var response = _settingService.Value.SetSettings(settingSetModel);
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/tabletemplate/postpreview")]
        public IHttpActionResult Preview([FromBody] TableTemplatePreviewOptions model)
        {
            var userData = GetUserData();
            if (userData.Company == null || userData.Period == null)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }
            model.Name = _commonService.Value.GetEntityName(model.TableTemplateId, ControllerName.ReportTemplateController);
            // Defaults come from the stored preview options for this period and company, and
            // SetDefaults applies them to the request model before either branch runs.
            var defaults = _reportGeneratorService.Value.GetDefaultTemplatePreviewOptions(userData.Period.Id, userData.Company.Id);
            model.SetDefaults(defaults);

            // With no Data in the request, the stored template is calculated in full with cell
            // comparison turned on, and the result is returned as page table data built by
            // Html.CreatePageDataTable.
            if (model.Data == null)
            {
                model.CurrentCompanyId = userData.Company.Id;
                model.CurrentCompanyName = userData.Company.Name;
                model.CurrentCompanyType = userData.Company.CompanyType;
                model.CurrentCompanyPeriodId = userData.Period.Id;
                model.ReferencePeriod = userData.Period.ReferencePeriod;
                model.ShouldCompareCells = true;

                var res = _reportGeneratorService.Value.CalculateReportTableData(model);
                var res2 = new ReportTransferModel() { Data = Html.CreatePageDataTable(res.Model) };
                return Ok(res2);
            }
            var response = new ReportPreviewResponseModel();
            // Data sent by the client is edited content: its rows are filled, the nodes it uses
            // are found, and it is validated before any calculation.
            model.Data.FillReportRows();

            var usedNodes = _reportGeneratorService.Value.FindNodesInReportContentToSave(model.Data, userData.Period.Id, defaults.ComparativePeriods.ToComparativePeriod());
            var validationResponse = _reportGeneratorService.Value.ValidateExcelData(model.Data, userData.Period.Id, userData.Period.ReferencePeriod, userData.Company.Id, usedNodes, defaults.ComparativePeriods.ToComparativePeriod());
            // Validation errors are returned without calculating; otherwise only dynamic values
            // are calculated, limited to the nodes found above.
            if (validationResponse.Errors.Any())
            {
                response.Errors.AddRange(validationResponse.Errors);
            }
            else
            {
                model.CurrentCompanyId = userData.Company.Id;
                model.CurrentCompanyName = userData.Company.Name;
                model.CurrentCompanyType = userData.Company.CompanyType;
                model.CurrentCompanyPeriodId = userData.Period.Id;
                model.ReferencePeriod = userData.Period.ReferencePeriod;
                model.JustDynamicValues = true;
                model.UsedNodes = usedNodes;
                response = _reportGeneratorService.Value.CalculateDynamicReportTableData(model);
            }
            // In both branches the validation warnings replace the Warnings list, including any
            // warnings the calculation set.
            response.Warnings = validationResponse.Warnings;

            return Ok(response);
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/tabletemplate/gettoexport")]
        public IHttpActionResult Export([FromUri] IdNameCollectionContainerModel<int> model)
        {
            var models = _tableTemplateService.Value.GetTemplatesToExport(model.IdList);
            // The exported titles are copied into model.NameList in the order GetTemplatesToExport
            // returns them.
            model.NameList = models.Select(a => a.Title).ToList();

            var excelFile = _backupService.Value.Export(GetUserData(), ControllerName.ReportTemplateController, models);
            // A null or whitespace export result gives an empty path; otherwise the result is
            // saved as an Excel file and its path is returned.
            var filePath = !string.IsNullOrWhiteSpace(excelFile) ? _commonService.Value.SaveFilePath(excelFile, FileType.Excel) : string.Empty;
            return Ok(filePath);
        }

        [HttpGet]
        [PermissionRequired(PermissionType.PreviewMagazine)]
        [Route("api/tabletemplate/gettemplatesformagazine")]
        public IHttpActionResult TemplatesForMagazine([FromUri] TableTemplateFilterModel model)
        {
            // MagazineId 0 is rejected, because the magazine type is looked up from this id.
            if (model.MagazineId == 0)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }
            model.PeriodId = GetUserData().Period.Id;
            // The period comes from the session, and the magazine type is resolved here and
            // written into the filter model before the templates are queried.
            model.MagazineType = _financialStatementService.Value.GetMagazineType(model.MagazineId);

            var response = _tableTemplateService.Value.GetTableTemplatesForMagazine(model);
            return Ok(response);
        }

        [HttpGet]
        [Route("api/tabletemplate/gettemplatesummary")]
        public IHttpActionResult TemplateSummary(int id)
        {
            var userData = GetUserData();
            // Builds a report of templates linked to template id within the current session
            // period.
            var result = _reportGeneratorService.Value.LinkedTemplatesReport(id, userData.Period.Id);
            return Ok(result);
        }
    }
}
