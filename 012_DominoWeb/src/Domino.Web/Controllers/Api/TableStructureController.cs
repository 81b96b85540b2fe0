/*
 * Serves the Web API endpoints behind the table template editor: loading and saving its
 * spreadsheet data, checking node formulas in a cell, listing templates, reading and saving custom
 * report info, and listing companies for consolidation. Each action starts by taking the user,
 * company and period from GetUserData and passes their ids to the services, so request bodies
 * never supply those values. Saving runs in a fixed order: fill the model, check the template can
 * be saved, get the default preview options, find the nodes to save, validate, save, then compute
 * bind errors. Loading and saving both end in GetBindErrors when the template has cell binds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Domino.CommonResource.Enums;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using Domino.ViewModels.ViewModels.Report;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using AutoMapper;
using Domino.Security.Filters;

namespace Domino.Web.Controllers.Api
{
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class TableStructureController : ApiControllerBase
    {
        /// <summary>
        /// Each service is wrapped in Lazy, so it is only created on the first .Value access, and
        /// an action that never touches a service never builds it.
        /// </summary>
        private readonly System.Lazy<IReportGeneratorService> _reportGeneratorService;
        private readonly System.Lazy<ITableTemplateService> _tableTemplateService;
        private readonly System.Lazy<ICompanyService> _companyService;

        /// <summary>
        /// The common service, token handler and mapper go to the base class; _commonService, used
        /// below for entity names, comes from there.
        /// </summary>
        public TableStructureController(System.Lazy<IReportGeneratorService> reportGeneratorService,
            System.Lazy<ITableTemplateService> tableTemplateService,
            System.Lazy<ICompanyService> companyService,
            System.Lazy<ICommonService> commonService,
            System.Lazy<Security.Handler.ITokenService> tokenHandler,
            IMapper mapper)
            : base(commonService, tokenHandler, mapper)
        {
            _reportGeneratorService = reportGeneratorService;
            _tableTemplateService = tableTemplateService;
            _companyService = companyService;
        }

        [HttpGet]
        [PermissionRequired(PermissionType.ViewTemplate)]
        [Route("api/tablestructure/getexceldata")]
        public IHttpActionResult GetExcelData([FromUri]IdNameHolderModel<int> model)
        {
            var miniTokenData = GetUserData();

            // The name is looked up from the id on the server, so any Name sent in the query is
            // replaced.
            model.Name = _commonService.Value.GetEntityName(model.Id, ControllerName.TableTemplateController);

            var returnModel = new ReportLoadingModel
            {
                Model = _reportGeneratorService.Value.PrepareReportDataToDisplay(model.Id, miniTokenData.User.UserId, miniTokenData.Company.Id,
                    miniTokenData.Period.ReferencePeriod, miniTokenData.Company.CompanyType)
            };

            // Bind errors need a second, full dynamic calculation, so it only runs when the loaded
            // data has at least one cell bind; otherwise BindErrors is left unset.
            if (returnModel.Model.CellBinds != null && returnModel.Model.CellBinds.Any())
            {
                returnModel.BindErrors = GetBindErrors(model.Id);
            }

            return Ok(returnModel);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/tablestructure/postsaveexceldata")]
        public IHttpActionResult SaveExcelData([FromBody]TableTemplateDataViewModel model)
        {
            var miniTokenData = GetUserData();

            // Both fill calls run before the lock check and validation, so every later step sees
            // the filled model.
            model.FillCellInfoTypes();
            model.FillReportRows();
            model.Name = _commonService.Value.GetEntityName(model.Id, ControllerName.TableTemplateController);

            var returnModel = new ReportSaveResponseModel();

            // A non-null result is an error entry meaning the template cannot be saved now; the
            // early return skips validation and saving altogether.
            var isTableTemplateBeingEdited = _tableTemplateService.Value.IsTableTemplateOpenToSave(model.Id, miniTokenData.User.UserId);
            if (isTableTemplateBeingEdited != null)
            {
                returnModel.Errors.Add(isTableTemplateBeingEdited);

                return Ok(returnModel);
            }

            // The comparative periods from these options are passed to both node lookup and
            // validation, so both steps work on the same set of periods.
            var previewOptions = _reportGeneratorService.Value.GetDefaultTemplatePreviewOptions(miniTokenData.Period.Id, miniTokenData.Company.Id, null);

            var nodeWithCells = _reportGeneratorService.Value.FindNodesInReportContentToSave(model, miniTokenData.Period.Id, previewOptions.ComparativePeriods.ToComparativePeriod());

            var validationResult = _reportGeneratorService.Value.ValidateExcelData(model, miniTokenData.Period.Id, miniTokenData.Period.ReferencePeriod, miniTokenData.Company.Id, nodeWithCells, previewOptions.ComparativePeriods.ToComparativePeriod());

            // On any validation error, the validation result itself is the response, carrying its
            // warnings with it, and nothing is saved.
            if (validationResult.Errors.Any())
                return Ok(validationResult);

            returnModel = _reportGeneratorService.Value.SaveReportData(model, miniTokenData.Period.Id, miniTokenData.Company.Id,
                 miniTokenData.Company.CompanyType, nodeWithCells);

            // Bind errors are only computed after a save that returned no errors and for a model
            // that has cell binds.
            if (!returnModel.Errors.Any() && model.CellBinds.Any())
            {
                returnModel.BindErrors = GetBindErrors(model.Id);
            }

            // SaveReportData returns a new response object, so the warnings from validation are
            // copied onto it here or they would be lost.
            returnModel.Warnings = validationResult.Warnings;

            return Ok(returnModel);
        }

        [HttpPost]
        [Route("api/tablestructure/postchecknodesincell")]
        public IHttpActionResult CheckNodesInCell([FromBody]FormulaViewModel model)
        {
            var miniTokenData = GetUserData();

            var returnModel = new NodesInCellCheckModel
            {
                IsValid = _reportGeneratorService.Value.IsNodeFormulaValid(model.Formula),
            };

            // For an invalid formula, Nodes is left unset and the client only gets IsValid as
            // false.
            if (returnModel.IsValid)
                returnModel.Nodes =
                    _reportGeneratorService.Value.GetNodeFormulaParts(model.Formula, model.FinancialPeriod,
                        miniTokenData.Period.Id);

            return Ok(returnModel);
        }

        [HttpGet]
        [PermissionRequired(PermissionType.ViewTemplate)]
        [Route("api/tablestructure/gettabletemplateslist")]
        public IHttpActionResult GetTableTemplatesList()
        {
            var miniTokenData = GetUserData();

            var response = _tableTemplateService.Value.GetTableTemplatesForLink(miniTokenData.Period.Id);

            return Ok(response);
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/tablestructure/getcustomreportinfo")]
        public IHttpActionResult GetCustomReportInfo()
        {
            var miniTokenData = GetUserData();

            var results = _reportGeneratorService.Value.GetCustomReportInfos(miniTokenData.Period.Id,
                miniTokenData.Company.Name);

            return Ok(results);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [Route("api/tablestructure/postcustomreportinfo")]
        public IHttpActionResult SetCustomReportInfo([FromBody]SetCustomReportInfoModel model)
        {
            var returnModel = new CommonResponse();
            var miniTokenData = GetUserData();

            // Period and company name come from the session and overwrite whatever the body sent,
            // so the save always targets the caller's own period and company.
            model.PeriodId = miniTokenData.Period.Id;
            model.CompanyName = miniTokenData.Company.Name;

            var validationResult = _reportGeneratorService.Value.ValidateCustomReportInfo(model.List);

            // A non-null result is a single validation error; it is added to the response and the
            // save is skipped, so a response with no errors means the list was saved.
            if (validationResult != null)
            {
                returnModel.Errors.Add(validationResult);
            }
            else
            {
                _reportGeneratorService.Value.SaveCustomReportInfo(model);
            }

            return Ok(returnModel);
        }

        [HttpGet]
        [Route("api/tablestructure/getconsolidated")]
        public IHttpActionResult GetConsolidated([FromUri]IdNameHolderModel<int> model)
        {
            var miniTokenData = GetUserData();

            var result = new List<CompanyWithIsRootSelectItem>();

            // Only group companies get a list; for any other company type the action returns the
            // empty list created above, so it never fails for those callers.
            switch (miniTokenData.Company.CompanyType)
            {
                case CompanyType.GroupCompany:

                    var tableTemplateType = _tableTemplateService.Value.GetTemplateType(model.Id);

                    // The second argument is true only for tree-structure templates; for any other
                    // template type the service is called with false.
                    result = _companyService.Value.GetGroupAndChildren(miniTokenData.Company.Id,
                        tableTemplateType == TemplateTableType.TreeStructure, miniTokenData.Period.Id,
                        miniTokenData.Period.ReferencePeriod);

                    return Ok(result);

                default:

                    return Ok(result);
            }
        }

        /// <summary>
        /// Builds preview options for one template with hierarchical display, default amounts, only
        /// dynamic values and cell comparison turned on, completes them from the period's default
        /// preview options, runs the dynamic table calculation and keeps only its BindErrors. Its
        /// own GetUserData call keeps it usable from both the load and save actions.
        /// </summary>
        private List<KeyValuePair> GetBindErrors(int tableTemplateId)
        {
            var miniTokenData = GetUserData();

            var tableTemplateOptions = new TableTemplatePreviewOptions
            {
                TableTemplateId = tableTemplateId,
                AmountType = AmountType.Default,
                DisplayType = DisplayType.Hierarchical,

                CurrentCompanyPeriodId = miniTokenData.Period.Id,
                CurrentCompanyId = miniTokenData.Company.Id,
                CurrentCompanyType = miniTokenData.Company.CompanyType,
                CurrentCompanyName = miniTokenData.Company.Name,
                JustDynamicValues = true,
                ShouldCompareCells = true
            };

            var previewOptions = _reportGeneratorService.Value.GetDefaultTemplatePreviewOptions(miniTokenData.Period.Id, miniTokenData.Company.Id, null);
            // The default preview options for the current period and company are applied to the
            // options built above before they are used in the calculation.
            tableTemplateOptions.SetDefaults(previewOptions);

            // The rest of the calculated table data is discarded; callers only attach the bind
            // errors to their response.
            return _reportGeneratorService.Value.CalculateDynamicReportTableData( tableTemplateOptions).BindErrors;
        }
    }
}
