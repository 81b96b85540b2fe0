/*
 * Exposes balance sheet operations as Web API routes: listing, creating, updating and deleting
 * sheets, filtering their content rows, and listing sheets for selection. Each action reads the
 * caller's company and period from GetUserData and writes those ids into the request model,
 * replacing any values the client sent. Actions that change data first ask a service to validate.
 * On failure they return HTTP 200 with the error inside a ResponseModel, not an error status. Only
 * missing input produces the InsufficientInformation response. Services are held as Lazy, so each
 * is built only when an action first reads its Value.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using Domino.CommonResource;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.ServiceLayer;
using Domino.ViewModels;
using Domino.Security.Filters;
using Domino.Utility.Helper;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using AutoMapper;
using Domino.Security.Handler;

namespace Domino.Web.Controllers.Api
{
    using Helper = Domino.Utility.Helper;
    /// <summary>
    /// These class attributes apply session and anti-forgery checks to every action.
    /// GetFileSelectList is the only action here without PermissionRequired.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class BalanceSheetController : ApiControllerBase
    {
        /// <summary>
        /// Each Lazy defers resolving its service until .Value is first read, so an action that
        /// touches one service does not build the others.
        /// </summary>
        private readonly Lazy<IBalanceSheetService> _balanceSheetService;
        private readonly Lazy<IAdjustmentService> _adjustmentService;
        private readonly Lazy<IMappingService> _mappingService;
        private readonly Lazy<IWorkflowService> _workflowService;

        public BalanceSheetController(
            Lazy<IBalanceSheetService> balanceSheetService,
            Lazy<IAdjustmentService> adjustmentService,
            Lazy<IMappingService> mappingService,
            Lazy<IWorkflowService> workflowService,
            Lazy<ICommonService> commonService,
            Lazy<ITokenService> tokenHandler,
            IMapper mapper)
            : base(commonService, tokenHandler, mapper)
        {
            _balanceSheetService = balanceSheetService;
            _adjustmentService = adjustmentService;
            _mappingService = mappingService;
            _workflowService = workflowService;
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/balancesheet/filterby")]
        public IHttpActionResult FilterBy([FromUri] BalanceSheetFilterModel model)
        {
            var tokenData = GetUserData();
            // A null model, which binding can produce, is caught by the null-conditional and
            // treated like an empty sort key. A token without an active company or period cannot
            // scope the query either.
            if (string.IsNullOrEmpty(model?.SortProperty) ||
                tokenData.Company == null ||
                tokenData.Period == null)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }

            // Overwriting these ids scopes the results to the caller's active period and company,
            // whatever the query string held.
            model.PeriodId = tokenData.Period.Id;
            model.CompanyId = tokenData.Company.Id;

            var balanceSheets = _balanceSheetService.Value.FilterBy(model);

            return Ok(balanceSheets);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/balancesheet/post")]
        public IHttpActionResult Post(BalanceSheetAddModel model)
        {
            var tokenPeriod = GetUserData().Period;
            var response = new ResponseModel<BalanceSheetViewModel>();

            // Validation returns one error or null. A non-null error stops the request before
            // Create and is reported in an otherwise empty response.
            var validationError = _balanceSheetService.Value.ValidateBeforeCreateBalanceSheet(model);
            if (validationError != null)
            {
                response.Errors.Add(validationError);
                return Ok(response);
            }
            // Create takes the period id from the token, not from the model. Its ResponseModel
            // replaces the local one entirely.
            response = _balanceSheetService.Value.Create(model, tokenPeriod.Id);
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/balancesheet/put")]
        public async Task<IHttpActionResult> Put([FromBody] BalanceSheetViewModel model)
        {
            var tokenData = GetUserData();
            // An id of 0 means there is no stored sheet to update.
            if (model.Id == 0)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }

            var response = new ResponseModel<BalanceSheetViewModel>();

            var validationError = _balanceSheetService.Value.ValidateBeforeUpdateBalanceSheet(model);
            if (validationError != null)
            {
                response.Errors.Add(validationError);
                return Ok(response);
            }
            response = _balanceSheetService.Value.Update(model);

            // The file workflow runs only when Update reported no errors, the sheet is Automatic,
            // and the request carries both a file name and its bytes. For example, an Automatic
            // sheet with File set but FileBytes null skips this block and returns the Update
            // result unchanged.
            if (!response.Errors.Any() &&
                model.BalancesheetType == BalancesheetType.Automatic &&
                !string.IsNullOrWhiteSpace(model.File) &&
                model.FileBytes != null)
            {
                // The workflow's error list replaces the response's errors, which are empty at
                // this point.
                response.Errors = await _workflowService.Value.UpdateBalanceCodesWorkflow(new AutoBalanceSheetUpdateModel
                {
                    PeriodId = tokenData.Period.Id,
                    SheetId = model.Id,
                    File = model.File,
                    FileType = model.FileType,
                    CompanyType = tokenData.Company.CompanyType
                });
                if (response.Errors.Any())
                {
                    return Ok(response);
                }
                // After the workflow has changed balance codes, the model that Update returned is
                // replaced with a fresh Get of the same sheet.
                response.Models.Clear();
                response.Models.Add(_balanceSheetService.Value.Get(model.Id));
            }

            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/balancesheet/delete")]
        public IHttpActionResult Delete([FromBody] IdNameHolderModel<int> model)
        {
            var tokenData = GetUserData();
            if (model == null || model.Id == 0)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }

            var response = new ResponseModel<BalanceSheetViewModel>();
            // Name is looked up from the stored sheet, overwriting whatever the client sent.
            model.Name = _commonService.Value.GetEntityName(model.Id, ControllerName.BalanceSheet);
            // Deletion is refused if the sheet is affected by mappings or has adjustments in the
            // current period. Both checks run before anything is removed.
            var validationError = _mappingService.Value.CheckBalancesheetEffected(model.Id);
            if (validationError != null)
            {
                response.Errors.Add(validationError);
                return Ok(response);
            }

            var adjustmentError = _adjustmentService.Value.IsAdjustmentForBalancesheet(tokenData.Period.Id, model.Id);
            if (adjustmentError != null)
            {
                response.Errors.Add(adjustmentError);
                return Ok(response);
            }
            // Mappings for this period are removed first, so the sheet has no mapping rows for the
            // period when it is deleted.
            _mappingService.Value.DeleteBalanceSheetMappings(tokenData.Period.Id, model.Id);
            _balanceSheetService.Value.Delete(model.Id);

            return Ok(response);
        }

        [HttpGet]
        [PermissionRequired(PermissionType.EditDataTable)]
        [Route("api/balancesheetcontent/filterby")]
        public IHttpActionResult DataFilterBy([FromUri] BalanceDataFilterModel model)
        {
            var tokenData = GetUserData();
            model.PeriodId = tokenData.Period.Id;

            // The sheet's name is looked up from SheetId and set on the filter model before any of
            // the checks below.
            model.Name = _commonService.Value.GetEntityName(model.SheetId, ControllerName.BalanceSheet);

            if (string.IsNullOrEmpty(model?.SortProperty))
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }
            // Filtering by tree needs mapping enabled on the company. A TreeId sent while mapping
            // is disabled is rejected as insufficient information.
            if (model.TreeId != null && !tokenData.Company.MappingEnabled)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }

            var balanceSheetData = _balanceSheetService.Value.DataFilterBy(model);
            // Mapping info is merged only for a positive TreeId; 0 or a negative id passes the
            // check above but skips this step. With ReturnAll, the whole mapped result replaces
            // the data. Otherwise only its List is taken, and the other fields from DataFilterBy
            // are kept.
            if (model.TreeId != null && model.TreeId > 0)
            {
                var mappedSheet = _mappingService.Value.SetMappingInfoForBalanceSheet(model, balanceSheetData.List);
                if (model.ReturnAll)
                {
                    balanceSheetData = mappedSheet;
                }
                else
                {
                    balanceSheetData.List = mappedSheet.List;
                }
            }

            return Ok(balanceSheetData);
        }

        [HttpGet]
        [Route("api/balancesheet/getfileselectlist")]
        public IHttpActionResult GetFileSelectList()
        {
            var tokenData = GetUserData();
            if (tokenData.Company == null ||
                tokenData.Period == null)
            {
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());
            }

            // Only the period id scopes the select list; the company check above only requires a
            // complete session.
            var selectList = _balanceSheetService.Value.GetSelectList(tokenData.Period.Id);

            return Ok(selectList);
        }
    }
}
