/*
 * Exposes HTTP endpoints for managing connection records, which are ordered by a priority within a
 * category and a target controller, and for starting them as background processes. Every action
 * first reads the caller's session data through GetUserData, and the create, update and delete
 * actions look up the user's permissions and pass them to the private permission helpers before
 * doing anything else. Create, update and delete shift the priorities of neighbouring connections
 * through the connection service. They return the shifted rows alongside the changed one in a
 * ResponseWithPriorityModel, which FillResponseModel then completes. The remaining actions feed
 * select lists and connection details to the client, scoped to the session's period.
 */
using AutoMapper;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ServiceLayer;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;
using Domino.ConnectedService;
using Domino.Security.Handler;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// Both filter attributes sit on the class, so they apply to every action below.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class ConnectionController : ApiControllerBase
    {
        /// <summary>
        /// Each service is wrapped in Lazy, so it is only created when an action first reads its
        /// Value; the token and common services come from the base class.
        /// </summary>
        private readonly Lazy<IConnectionService> _connectionService;
        private readonly Lazy<IFluentValidationService> _validationService;
        private readonly Lazy<IBalanceSheetService> _balanceSheetService;
        private readonly Lazy<IDynamicTableService> _dynamicTableService;
        private readonly Lazy<IProcessService> _processService;

        public ConnectionController(Lazy<IConnectionService> connectionService,
                                    Lazy<IFluentValidationService> validationService,
                                    Lazy<ITokenService> tokenHandler,
                                    Lazy<IBalanceSheetService> balanceSheetService,
                                    Lazy<IDynamicTableService> dynamicTableService,
                                    Lazy<IProcessService> processService,
                                    Lazy<ICommonService> commonService,  IMapper mapper) : base(commonService, tokenHandler, mapper)
        {
            this._connectionService = connectionService;
            this._validationService = validationService;
            this._balanceSheetService = balanceSheetService;
            this._dynamicTableService = dynamicTableService;
            this._processService = processService;
        }

        /// <summary>
        /// Returns a filtered page of connections, but only if the user may view the requested
        /// target controller.
        /// </summary>
        [HttpGet]
        [Route("api/connection/filterby")]
        public IHttpActionResult FilterBy([FromUri] ConnectionFilterModel model)
        {
            MiniTokenData miniTokenData = GetUserData();
            List<PermissionType> userPermissions = this._tokenHandler.Value.GetPermissionsByUser(miniTokenData.User.UserName);
            if (!HasUserRightPermissionsToSee(model.ControllerName, userPermissions))
                return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());
            // Period, company and permission list are overwritten from the session, so values sent
            // by the client for these fields are never used.
            model.PeriodId = miniTokenData.Period.Id;
            model.PermissionTypes = userPermissions;
            model.CompanyId = miniTokenData.Company.Id;
            ConnectionPageModel conList = this._connectionService.Value.FilterBy(model);
            return Ok(conList);
        }

        /// <summary>
        /// Creates a connection, shifting existing priorities to make room for the new one.
        /// </summary>
        [HttpPost]
        [CreatedByInfo]
        [Route("api/connection/post")]
        public IHttpActionResult Post([FromBody] ConnectionAddModel model)
        {
            ResponseWithPriorityModel<ConnectionViewModel> responseModel = new ResponseWithPriorityModel<ConnectionViewModel>();
            MiniTokenData miniTokenData = GetUserData();

            List<PermissionType> userPermissions = this._tokenHandler.Value.GetPermissionsByUser(miniTokenData.User.UserName);
            if (!HasUserRightPermissionsToManage(model.ControllerName, userPermissions))
                return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());
            // On validation failure nothing is created or shifted; the errors are returned along
            // with whatever FillResponseModel adds for the category.
            var validationFailResults = _validationService.Value.Validate(model);

            if (validationFailResults.Any())
            {
                responseModel.Errors.AddRange(validationFailResults);
                _connectionService.Value.FillResponseModel(responseModel, miniTokenData.Period.Id, model.CreatedByCategoryId, model.ControllerName);

                return Ok(responseModel);
            }

            model.PeriodId = miniTokenData.Period.Id;
            // Priorities are shifted before the create so the new row can take its requested slot;
            // the shifted rows are collected for the response.
            var connectionsToUpdate = _connectionService.Value.RearrangePrioritiesBeforeCreate(model.CreatedByCategoryId, model.ControllerName, model.Priority, model.PeriodId);

            // The created connection is added first, followed by the rows whose priority moved.
            responseModel.Models.Add(_connectionService.Value.Create(model));
            responseModel.Models.AddRange(connectionsToUpdate);
            _connectionService.Value.FillResponseModel(responseModel, miniTokenData.Period.Id, model.CreatedByCategoryId, model.ControllerName);

            return Ok(responseModel);
        }

        /// <summary>
        /// Updates a connection and moves it from its stored priority to the requested one.
        /// </summary>
        [HttpPost]
        [Route("api/connection/put")]
        public IHttpActionResult Put([FromBody] ConnectionViewModel model)
        {
            ResponseWithPriorityModel<ConnectionViewModel> responseModel = new ResponseWithPriorityModel<ConnectionViewModel>();
            MiniTokenData miniTokenData = GetUserData();
            // The category is always taken from the session company, replacing the client value
            // before validation and before the priority lookup.
            model.CreatedByCategoryId = miniTokenData.Company.Id;

            List<PermissionType> userPermissions = _tokenHandler.Value.GetPermissionsByUser(miniTokenData.User.UserName);
            if (!HasUserRightPermissionsToManage(model.ControllerName, userPermissions))
                return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());
            var validationFailResults = _validationService.Value.Validate(model);

            if (validationFailResults.Any())
            {
                responseModel.Errors.AddRange(validationFailResults);
                // Unlike the other failure paths, this one fills only LastPriority and does not
                // call FillResponseModel.
                responseModel.LastPriority = _connectionService.Value.GetLastPriority(model.CreatedByCategoryId, model.ControllerName);

                return Ok(responseModel);
            }
            model.PeriodId = miniTokenData.Period.Id;

            var entity = _connectionService.Value.GetConnection(model.Id);
            // A second permission check runs against the stored record's controller, so passing
            // the first check with a different ControllerName in the body is not enough.
            if (!HasUserRightPermissionsToManage(entity.ControllerName, userPermissions))
                return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());

            // The shift uses the stored category, controller and old priority together with the
            // new priority from the body; for example, moving from 5 to 2 passes (5, 2).
            responseModel.Models.AddRange(_connectionService.Value.RearrangePrioritiesBeforeUpdate(
                entity.CreatedByCategoryId,
                entity.ControllerName,
                entity.Priority,
                model.Priority
            ));

            // The updated row is added after the shifted rows, so it is the last item in Models.
            responseModel.Models.Add(_connectionService.Value.Update(model));
            _connectionService.Value.FillResponseModel(responseModel, model.PeriodId, model.CreatedByCategoryId, model.ControllerName);
            return Ok(responseModel);
        }

        /// <summary>
        /// Deletes a connection and closes the priority gap it leaves.
        /// </summary>
        [HttpPost]
        [Route("api/connection/delete")]
        public IHttpActionResult Delete([FromBody] IdNameHolderModel<int> model)
        {
            MiniTokenData miniTokenData = GetUserData();
            List<PermissionType> userPermissions = _tokenHandler.Value.GetPermissionsByUser(miniTokenData.User.UserName);
            // The record is loaded before deletion because its controller, category and priority
            // are needed both for the permission check and for the rearrangement afterwards.
            Connection entity = this._connectionService.Value.GetConnection(model.Id);
            if (!HasUserRightPermissionsToManage(entity.ControllerName, userPermissions))
                return ResponseMessage(CustomResponseMessages.UserDoesNotHavePermission());

            ResponseWithPriorityModel<ConnectionViewModel> responseModel = new ResponseWithPriorityModel<ConnectionViewModel>();
            // The name is looked up before Delete runs, while the record still exists.
            model.Name = _commonService.Value.GetEntityName(model.Id, ControllerName.Connection);

            // This check happens before the delete, and its result decides whether the
            // rearrangement after the delete is called at all.
            var needRearrange = _connectionService.Value.IsLowerPriorityExist(entity.CreatedByCategoryId, entity.ControllerName, entity.Priority);

            _connectionService.Value.Delete(model.Id);

            if (needRearrange)
            {
                responseModel.Models.AddRange(_connectionService.Value.RearrangePrioritiesAfterDelete(entity.CreatedByCategoryId, entity.ControllerName, entity.Priority));
            }

            // Here the company from the session is passed as the category, whereas Post and Put
            // pass the model's CreatedByCategoryId.
            _connectionService.Value.FillResponseModel(responseModel, miniTokenData.Period.Id, miniTokenData.Company.Id, entity.ControllerName);

            return Ok(responseModel);
        }

        /// <summary>
        /// Queues a connection run as a background process and returns its process id.
        /// </summary>
        [HttpPost]
        [Route("api/connection/postrun")]
        public IHttpActionResult Run(ConnectionRunModel model)
        {
            ProcessStartResponse processResponseModel = new ProcessStartResponse();
            MiniTokenData miniTokenData = GetUserData();
            // Parameters are parsed and the period, user and company fields are filled in from the
            // session before the model is saved or registered.
            model.ParameterValues = model.GetParameters();

            // A missing period gives an id and reference of 0 and a null title; User and Company
            // are read without a null guard.
            model.PeriodId = miniTokenData.Period?.Id ?? 0;
            model.ReferencePeriodId = miniTokenData.Period?.ReferencePeriod ?? 0;
            model.PeriodTitle = miniTokenData.Period?.Title;
            model.UserId = miniTokenData.User.UserId;
            model.CompanyId = miniTokenData.Company.Id;
            model.CompanyType = miniTokenData.Company.CompanyType;

            model.Name = _connectionService.Value.GetConnectionTitle(model.ConnectionId);
            // File parameters are saved before the running-process check, so they are stored even
            // when the run is then rejected.
            _connectionService.Value.SaveFileParameters(model);

            // A non-null result means the run is refused: it is returned as an error and no
            // process is registered.
            var existingProcess = _connectionService.Value.CheckRunningConnection(model.ConnectionId, model.UserId);
            if (existingProcess != null)
            {
                processResponseModel.Errors.Add(existingProcess);
                return Ok(processResponseModel);
            }
            // The whole model is handed to the process service; the returned id lets the client
            // follow the run.
            string processId = _processService.Value.RegisterProcess(ProcessType.Connection, model, model.UserId, miniTokenData.Company.Id, model.PeriodId);
            processResponseModel.ProcessId = processId;

            return Ok(processResponseModel);
        }

        /// <summary>
        /// Returns select items for the target controller given as a raw int cast to
        /// ControllerName.
        /// </summary>
        [HttpGet]
        [Route("api/connection/getselectitems")]
        public IHttpActionResult GetSelectItems(int controllerName)
        {
            var resultList = new List<SelectItem>();
            MiniTokenData miniTokenData = GetUserData();
            // Only BalanceSheet and DynamicTable have sources; any other value, including an
            // undefined number, falls through to the empty list.
            switch ((ControllerName)controllerName)
            {
                case ControllerName.BalanceSheet:
                    // The balance sheet branch returns the service's own list type rather than
                    // resultList.
                    var fiscalResults = _balanceSheetService.Value.GetSelectList(miniTokenData.Period.Id, BalancesheetType.Current);

                    return Ok(fiscalResults);
                case ControllerName.DynamicTable:
                    resultList = _dynamicTableService.Value.GetTableCodeList(miniTokenData.Period.Id, miniTokenData.Period.ReferencePeriod);

                    return Ok(resultList);
            }

            return Ok(resultList);
        }

        /// <summary>
        /// Loads select items from the named procedure for the session period; the name is passed
        /// on as received.
        /// </summary>
        [HttpGet]
        [Route("api/connection/getcustomselectitems")]
        public IHttpActionResult GetCustomSelectItems(string procedureName)
        {
            MiniTokenData miniTokenData = GetUserData();
            List<SelectItem> resultList = _connectionService.Value.GetSelectListFromProcedure(procedureName, miniTokenData.Period.Id);

            return Ok(resultList);
        }

        /// <summary>
        /// Returns the custom select lists tied to one connection for the session period.
        /// </summary>
        [HttpGet]
        [Route("api/connection/getconnectioninfo")]
        public IHttpActionResult GetConnectionInfo(int id)
        {
            MiniTokenData miniTokenData = GetUserData();
            var resultList = _connectionService.Value.GetConnectionCustomSelectLists(id, miniTokenData.Period.Id);

            return Ok(resultList);
        }

        /// <summary>
        /// Viewing is allowed with either the view or the management permission of the matching
        /// area.
        /// </summary>
        private bool HasUserRightPermissionsToSee(ControllerName controllerName, List<PermissionType> permissions)
        {
            List<PermissionType> acceptables = new List<PermissionType>();
            switch (controllerName)
            {
                case ControllerName.BalanceSheet:
                    acceptables.Add(PermissionType.BalanceSheetView);
                    acceptables.Add(PermissionType.BalanceSheetManagement);
                    break;
                case ControllerName.DynamicTable:
                    acceptables.Add(PermissionType.DynamicTableView);
                    acceptables.Add(PermissionType.DynamicTableManagement);
                    break;
                case ControllerName.AnnexManagement:
                    acceptables.Add(PermissionType.AnnexView);
                    acceptables.Add(PermissionType.AnnexManagement);
                    break;
            }

            // For a controller outside the three cases the acceptable list stays empty, so this
            // returns false and access is denied; an empty permission list is denied too.
            return permissions.Any(a => acceptables.Contains(a));
        }
        /// <summary>
        /// Managing requires the management permission alone; for example, BalanceSheetView lets a
        /// user call FilterBy for BalanceSheet but not Post.
        /// </summary>
        private bool HasUserRightPermissionsToManage(ControllerName controllerName, List<PermissionType> permissions)
        {
            List<PermissionType> acceptables = new List<PermissionType>();
            switch (controllerName)
            {
                case ControllerName.BalanceSheet:
                    acceptables.Add(PermissionType.BalanceSheetManagement);
                    break;
                case ControllerName.DynamicTable:
                    acceptables.Add(PermissionType.DynamicTableManagement);
                    break;
                case ControllerName.AnnexManagement:
                    acceptables.Add(PermissionType.AnnexManagement);
                    break;
            }

            return permissions.Any(a => acceptables.Contains(a));
        }
    }
}
