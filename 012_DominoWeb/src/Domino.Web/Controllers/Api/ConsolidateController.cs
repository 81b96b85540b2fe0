/*
 * Web API endpoints for consolidating a group's submitted periods. Each action reads the session's
 * current period, company and user through GetUserData, copies them into the incoming model and
 * passes it to services that are resolved lazily. FilterBy and Post both clear the user's earlier
 * consolidation processes for the period. Post then registers a ConsolidateOwnerships process and
 * returns its id. PutOwnership reads the ownerships before and after an update and commit, diffs
 * the two, and uses the result to pick the records to return and the keys for workflow
 * recalculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.Security.Filters;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.ServiceLayer.Process;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;

namespace Domino.Web.Controllers.Api
{
    using Helper = Domino.Utility.Helper;
    /// <inheritdoc />
    /// <summary>
    /// CRUD for Consolidate(Consolidation)
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class ConsolidateController : ApiControllerBase
    {
        /// <summary>
        /// Unit of work used only by PutOwnership, whose BulkCommitAsync saves the direct and
        /// indirect ownership changes together.
        /// </summary>
        private readonly IUnitOfWork _uow;
        /// <summary>
        /// Services are wrapped in Lazy, so each is created only when an action first reads its
        /// Value; GetOwnerships, for example, never creates the period or workflow services.
        /// </summary>
        private readonly Lazy<IPeriodService> _periodService;
        private readonly Lazy<IOwnershipService> _ownershipService;
        private readonly Lazy<IProcessService> _processService;
        private readonly Lazy<IWorkflowService> _workflowService;
        private readonly Lazy<ICompanyService> _companyService;

        /// <inheritdoc />
        public ConsolidateController(IUnitOfWork uow, Lazy<IPeriodService> periodService,
            Lazy<IOwnershipService> ownershipService, Lazy<IProcessService> processService,
            Lazy<IWorkflowService> workflowService, Lazy<ICompanyService> companyService, Lazy<ITokenService> tokenHandler, IMapper mapper)
            : base(tokenHandler, mapper)
        {
            _uow = uow;
            _periodService = periodService;
            _ownershipService = ownershipService;
            _processService = processService;
            _workflowService = workflowService;
            _companyService = companyService;
        }

        /// <inheritdoc />
        /// <summary>
        /// Get filtered submitted periods
        /// </summary>
        /// <returns>Page model containing results of search and paging information</returns>
        [HttpGet]
        [PermissionRequired]
        [Route("api/consolidate/filterby")]
        public IHttpActionResult FilterBy([FromUri]SubmittedPeriodsFilterModel model)
        {
            var user = GetUserData();
            // FilterBy has no CheckPeriod attribute, so a session without a selected period is
            // answered here with the insufficient-information response.
            if (user.Period is null) return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());

            // Period id and reference period come from the session and overwrite any values the
            // client sent in the query string.
            model.GroupPeriodId = user.Period.Id;
            model.ReferencePeriod = user.Period.ReferencePeriod;

            PageModel<OwnershipViewModel> viewModels = _periodService.Value.ConsolidatedPeriods(model);

            // The cleanup runs after the page of results is built, so it doesn't change the
            // returned data.
            _processService.Value.DeletePreviousConsolidationProcesses(user.Period.Id, user.User.UserId);
            if (ProcessInfoProvider.HaveConsolidationProcess(user.Period.Id))
            {
                // A consolidation that is still running doesn't block the listing; it is reported
                // as a warning on the page model.
                viewModels.Warnings.Add(new ErrorMessage
                {
                    Code = ErrorCodes.ConsolidationIsInProgress
                });
            }

            return Ok(viewModels);
        }

        /// <inheritdoc />
        /// <summary>
        /// Consolidating submitted periods
        /// </summary>
        /// <returns>Response model containing consolidation process that has started</returns>
        [HttpPost]
        [CreatedByInfo]
        [CheckConsolidationProcess]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/consolidate/post")]
        public IHttpActionResult Post([FromBody]ConsolidationProcessModel model)
        {
            var user = GetUserData();

            // Only the id of the registered process is returned; the consolidation itself isn't
            // performed during this request.
            var responseModel = new ProcessStartResponse();
            model.GroupPeriodId = user.Period.Id;
            model.ReferencePeriodId = user.Period.ReferencePeriod;
            model.PeriodTitle = user.Period.Title;
            // Completion runs after the session values are copied in, so the service receives the
            // model with GroupPeriodId, ReferencePeriodId and PeriodTitle already set.
            _periodService.Value.CompleteConsolidationModel(model);
            _processService.Value.DeletePreviousConsolidationProcesses(user.Period.Id, user.User.UserId);
            // The completed model is registered with the user, company and period ids, and the
            // returned id lets the client follow the process.
            var processId = _processService.Value.RegisterProcess(ProcessType.ConsolidateOwnerships, model,
                user.User.UserId, user.Company.Id, user.Period.Id);
            responseModel.ProcessId = processId;

            return Ok(responseModel);
        }

        /// <inheritdoc />
        /// <summary>
        /// Get Ownerships of a company
        /// </summary>
        /// <returns>Response model containing information about Owner and list of Owners and their percent</returns>
        [HttpGet]
        [PermissionRequired]
        [CheckPeriod]
        [Route("api/consolidate/getownerships")]
        public IHttpActionResult GetOwnerships(int companyId)
        {
            var user = GetUserData();
            var userData = user.Period;

            // A zero company id is refused before any service call.
            if (companyId == 0)
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());

            var viewModel = _ownershipService.Value.GetModel(userData.Id, companyId);
            return Ok(viewModel);
        }

        /// <summary>
        /// Modifying company`s ownerships
        /// </summary>
        /// <returns>Response model containing updated company</returns>
        [HttpPost]
        [CreatedByInfo]
        [CheckConsolidationProcess]
        [CheckPeriod]
        [PermissionRequired(PermissionType.OwnershipModification)]
        [Route("api/consolidate/putownership")]
        public async Task<IHttpActionResult> PutOwnership([FromBody]OwnershipAddModel model)
        {
            var currentData = GetUserData();
            var userData = currentData.Period;

            // If Companies is null, `null <= 0` evaluates to false, so a null list passes this
            // check; only a zero OwnerId or an empty list (Count 0) is refused.
            if (model.OwnerId == 0 || model.Companies?.Count <= 0)
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());

            model.GroupPeriodId = userData.Id;
            // The owner's display name is looked up for the session's reference period and stored
            // on the model before the update.
            model.Name = _companyService.Value.Get(model.OwnerId, currentData.Period.ReferencePeriod).Name;
            // This snapshot is taken before any change so it can be diffed against the one read
            // after the commit.
            var beforeOwnerShips =
                await _ownershipService.Value.GetOwnershipsToCheckAsync(currentData.Period.Id);

            _ownershipService.Value.UpdateOwnership(model);
            // Indirect ownerships are recomputed for the whole group period after the direct
            // update, and the bulk commit saves both; the second snapshot is read only after this
            // commit.
            _ownershipService.Value.UpdateIndirectOwnerships(model.GroupPeriodId, model.CreatedByCategoryId,
                model.CreatedByUserId);
            await _uow.BulkCommitAsync();

            var afterOwnerShips =
                await _ownershipService.Value.GetOwnershipsToCheckAsync(currentData.Period.Id);

            // The diff returns a tuple. Item1 is passed to GetUpdatedConsolidations to select the
            // returned rows, and Item2 becomes FinalModifiedKeys for recalculation.
            var updatedConsolidationKeys =
                _ownershipService.Value.GetUpdatedCompanyOwnerships(beforeOwnerShips, afterOwnerShips);
            var modifiedConsKeys = updatedConsolidationKeys.Item2;

            // The owner id is passed as a one-element list together with the changed keys.
            var updatedRecords = _periodService.Value.GetUpdatedConsolidations(
                                 model.GroupPeriodId, currentData.Period.ReferencePeriod,
                                 currentData.Company.Id, updatedConsolidationKeys.Item1,
                                 new List<int>() { model.OwnerId });

            var payload = new RecalculationModel()
            {
                PeriodId = currentData.Period.Id,
                ReferencePeriod = currentData.Period.ReferencePeriod,
                CompanyId = currentData.Company.Id,
                CompanyType = currentData.Company.CompanyType,
                FinalModifiedKeys = modifiedConsKeys
            };
            // Workflow completion is awaited, so the response is sent only after this call has
            // finished.
            await _workflowService.Value.CompletionAfterOperation(payload);

            var responseModel = new ResponseModel<OwnershipViewModel>() { Models = updatedRecords };
            return Ok(responseModel);
        }

        /// <inheritdoc />
        /// <summary>
        /// Get SelectivePeriods
        /// </summary>
        /// <returns>Response model containing information about selective periods</returns>
        [HttpGet]
        [PermissionRequired(PermissionType.SelectiveConsolidation)]
        [CheckConsolidationProcess]
        [Route("api/consolidate/getselectiveperiods")]
        public IHttpActionResult GetSelectivePeriods()
        {
            var user = GetUserData();
            // This action has no CheckPeriod attribute, so it checks both the company and the
            // period here.
            if (user.Company == null || user.Period == null)
                return ResponseMessage(Helper.CustomResponseMessages.InsufficientInformation());

            var responseViewModel = _periodService.Value.SelectivePeriods(user.Company.Id, user.Period.Id,
                user.Period.ReferencePeriod, out var unSelectedCompaniesByStartPeriod);
            // SelectivePeriods reports companies through an out string. When that string is null
            // or empty, the periods model is returned. Otherwise only the string is returned, so
            // the client receives one shape or the other.
            if (string.IsNullOrEmpty(unSelectedCompaniesByStartPeriod))
                return Ok(responseViewModel);
            return Ok(unSelectedCompaniesByStartPeriod);

        }
    }
}
