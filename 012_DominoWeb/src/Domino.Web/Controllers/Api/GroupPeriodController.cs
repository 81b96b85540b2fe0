/*
 * API endpoints for periods that affiliates submit to a group: listing them, changing their submit
 * state, and returning a period's table templates, saved financial statement and rendered table
 * content. Group, period and user come from session data through GetUserData and overwrite values
 * in incoming models. PutSubmit validates the state change, applies it, adds a history entry and
 * then commits once through the unit of work. PeriodDetail also repairs a saved statement that has
 * no file code by registering its file path and storing the new code.
 */
using System;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.Security.Filters;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;

namespace Domino.Web.Controllers.Api
{
    using Helper = Domino.Utility.Helper;
    /// <inheritdoc />
    /// <summary>
    /// CRUD for Submitted Periods
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class GroupPeriodController : ApiControllerBase
    {
        /// <summary>
        /// Commit in PutSubmit saves both the submit-state change and its history entry.
        /// </summary>
        private readonly IUnitOfWork _uow;
        private readonly Lazy<IPeriodService> _periodService;
        private readonly Lazy<ICompanyService> _companyService;
        private readonly Lazy<ITableTemplateService> _tableTemplateService;
        private readonly Lazy<IHistoryService> _historyService;
        private readonly Lazy<IReportGeneratorService> _reportGeneratorService;
        /// <summary>
        /// Finds the saved statement of a period and stores a file code for it once one has been
        /// registered.
        /// </summary>
        private readonly Lazy<IFinancialStatementService> _financialStatementService;

        /// <inheritdoc />
        public GroupPeriodController(IUnitOfWork uow, Lazy<IPeriodService> periodService,
            Lazy<ICompanyService> companyService, Lazy<ITableTemplateService> tableTemplateService,
            Lazy<IHistoryService> historyService, Lazy<IReportGeneratorService> reportGeneratorService,
            Lazy<IFinancialStatementService> financialStatementService, Lazy<ICommonService> commonService, Lazy<ITokenService> tokenHandler, IMapper mapper) :
            base(commonService, tokenHandler, mapper)
        {
            _uow = uow;
            _periodService = periodService;
            _companyService = companyService;
            _tableTemplateService = tableTemplateService;
            _historyService = historyService;
            _reportGeneratorService = reportGeneratorService;
            _financialStatementService = financialStatementService;
        }

        /// <inheritdoc />
        /// <summary>
        /// Filtering submitted periods
        /// </summary>
        /// <param name="model">data for filtering</param>
        /// <returns>Response model containing submitted periods</returns>
        [HttpGet]
        [PermissionRequired]
        [Route("api/groupperiod/filterby")]
        public IHttpActionResult FilterBy([FromUri]SubmittedPeriodsFilterModel model)
        {
            var user = GetUserData();
            // A missing sort property or a null model is refused before the session values are
            // copied in.
            if (string.IsNullOrEmpty(model?.SortProperty) || user == null)
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());

            model.GroupId = user.Company.Id;
            model.GroupPeriodId = user.Period.Id;
            model.ReferencePeriod = user.Period.ReferencePeriod;

            PageModel<SubmittedPeriodModel> viewModels = _periodService.Value.ReceivedPeriods(model);
            // When the request carries a RAFT header, its first value is copied onto the page
            // model's Aft property.
            if (this.Request.Headers.Contains("RAFT"))
            {
                viewModels.Aft = this.Request.Headers.GetValues("RAFT").FirstOrDefault();
            }
            return Ok(viewModels);
        }

        /// <inheritdoc />
        /// <summary>
        /// Changing period`s submitted state
        /// </summary>
        /// <param name="model">Period and State to be submitted</param>
        /// <returns>Response model containing submitted period</returns>
        [HttpPost]
        [CreatedByInfo]
        [CheckConsolidationProcess]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/groupperiod/putsubmit")]
        public IHttpActionResult PutSubmit([FromBody]PeriodSubmitModel model)
        {
            var userData = GetUserData().Period;
            model.groupPeriodId = userData.Id;
            // The client's Id is the affiliate period being changed, while groupPeriodId is the
            // session's group period.
            model.PeriodId = model.Id;
            // Name is filled with the title of the affiliate period being changed.
            model.Name = _periodService.Value.GetPeriod(model.PeriodId).Title;
            if (model.PeriodId == 0)
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());

            var responseModel = new ResponseModel<SubmittedPeriodModel>();

            // A non-null message means the change is refused: it goes back in Errors with no state
            // change, no history entry and no commit.
            var errorMessage = _periodService.Value.CheckPeriodToChangeSubmitState(model);
            if (errorMessage != null)
            {
                responseModel.Errors.Add(errorMessage);
            }
            else
            {
                // The state change and the history entry are queued first, and the single Commit
                // saves them together.
                responseModel.Models.Add(_periodService.Value.ChangeAffiliatePeriodSubmit(model));
                AddSubmitStateHistory(model.PeriodId, model.SubmitState, model.Description);
                _uow.Commit();
            }

            return Ok(responseModel);
        }

        /// <inheritdoc />
        /// <summary>
        /// Getting tables templates of a period
        /// </summary>
        /// <param name="id">Period to be get</param>
        /// <returns>SelectPeriodModel containing tables content with their related systemName</returns>
        [HttpGet]
        [Route("api/groupperiod/getperioddetail")]
        public IHttpActionResult PeriodDetail(int id)
        {
            if (id == 0)
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());

            var model = _tableTemplateService.Value.FinancialTemplatesForPeriod(id);
            // A null result is returned as Ok with an empty body, and the statement lookup is
            // skipped.
            if (model is null)
            {
                return Ok(model);
            }
            // Looks up the saved statement for the period's submitted magazine; when one is found,
            // its code and title replace the model's values.
            var report = _financialStatementService.Value.GetStatementNameOfSavedFile(id, model.SubmittedMagazine);
            if (report != null)
            {
                model.MagazineFileCode = report.Code;
                model.MagazineTitle = report.Title;
            }

            // Runs only when a report exists but its Code was empty or whitespace. The file under
            // ~/Files/Pdf/SavedFiles/ is registered as a Financial file, and the returned code is
            // set on the model and stored on the saved version through FixSavedVersion, so later
            // calls get a non-empty code from the lookup.
            if (string.IsNullOrWhiteSpace(model.MagazineFileCode) && report != null)
            {
                string url = "~/Files/Pdf/SavedFiles/" + report.FileName;
                string fileCode = _commonService.Value.SaveFilePath(url, FileType.Financial, true);
                model.MagazineFileCode = fileCode;
                _financialStatementService.Value.FixSavedVersion(id, model.SubmittedMagazine, fileCode);
            }
            return Ok(model);
        }

        /// <inheritdoc />
        /// <summary>
        /// Getting tables templates of a period
        /// </summary>
        /// <param name="templateId">Template to be filtered and ordered</param>
        /// <param name="periodId">period to be get related TableTemplate</param>
        /// <returns>SelectPeriodModel containing tables content with their related systemName</returns>
        [HttpGet]
        [Route("api/groupperiod/gettabletemplatecontent")]
        public IHttpActionResult TableTemplateContent(int templateId, int periodId)
        {
            // Both the template id and the period id must be nonzero.
            if (templateId == 0 || periodId == 0)
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());

            var tableOption = _tableTemplateService.Value.GetCompanyTableTemplateOptionsInGroup(templateId, periodId);
            // The options resolved for the template and period drive the report calculation; the
            // resulting model is rendered as an HTML data table and returned as Data.
            var pageModel = _reportGeneratorService.Value.CalculateReportTableData(tableOption);
            var responseModel = new ReportTransferModel()
            {
                Data = FileIO.Html.Html.CreatePageDataTable(pageModel.Model)
            };
            return Ok(responseModel);
        }

        /// <summary>
        /// Builds the base history entry for a GroupPeriod record, stamped with the session user's
        /// id and with the company id as the category.
        /// </summary>
        private HistoryAddModel CreateHistoryModel(int periodId)
        {
            var user = GetUserData();
            var model = new HistoryAddModel()
            {
                RecordId = periodId,
                TableName = TableName.GroupPeriod,
                CreatedByUserId = user.User.UserId,
                CreatedByCategoryId = user.Company.Id
            };
            return model;
        }
        /// <summary>
        /// Queues the history entry without committing it; PutSubmit's Commit saves it along with
        /// the state change.
        /// </summary>
        private void AddSubmitStateHistory(int periodId, SubmitState submitState, string description)
        {
            var model = CreateHistoryModel(periodId);
            model.OperationType = OperationType.SubmitStateChange;
            model.SubmitState = submitState;
            model.Description = description;
            _historyService.Value.Create(model);
        }
    }
}
