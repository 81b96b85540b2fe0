/*
 * Web API actions that list, create, update, delete, copy and archive dynamic tables, and that
 * query and remove the data held in them. Each action reads the caller's session through
 * GetUserData and writes the period and reference period onto the incoming model, overwriting any
 * values the client sent, before handing the model to the services. Create, update and delete also
 * ask the table service for tables whose priority was shifted, and return them next to the main
 * table so the client can redraw the order. Validation failures come back with status 200 and the
 * errors in the response body, not as an HTTP error status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using AutoMapper;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.Security.Filters;
using Domino.Security.Handler;
using Domino.ServiceLayer;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.Web.Controllers.ControllersBase;
using Domino.Web.Filters;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// Both filters apply to every action in this controller.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class DynamicTableController : ApiControllerBase
    {
        /// <summary>
        /// Each service is wrapped in Lazy and built only on its first .Value access, so an action
        /// only resolves the services it touches; for example, FilterBy never builds the document
        /// service.
        /// </summary>
        private readonly Lazy<IDynamicTableService> _tableService;
        private readonly Lazy<IDynamicDocumentService> _documentService;
        private readonly Lazy<IConnectionService> _connectionService;
        private readonly Lazy<IPeriodService> _periodService;

        /// <summary>
        /// The token service and mapper are passed to the base controller; the remaining services
        /// are only stored here.
        /// </summary>
        public DynamicTableController(Lazy<IDynamicTableService> tableService,
            Lazy<IDynamicDocumentService> documentService,
            Lazy<IConnectionService> connectionService,
            Lazy<ITokenService> tokenHandler,
            IMapper mapper,
            Lazy<IPeriodService> periodService) : base(tokenHandler, mapper)
        {
            _tableService = tableService;
            _documentService = documentService;
            _connectionService = connectionService;
            _periodService = periodService;
        }

        [HttpGet]
        [PermissionRequired]
        [Route("api/dynamictable/filterby")]
        public IHttpActionResult FilterBy([FromUri] TableFilterModel model)
        {
            var user = GetUserData();
            // A null model, an empty SortProperty or a session with no period returns
            // InsufficientInformation before any service is called. The company is not checked
            // here, and the lines below read it.
            if (String.IsNullOrEmpty(model?.SortProperty) || user.Period == null)
            {
                return ResponseMessage(CustomResponseMessages.
                    InsufficientInformation());
            }

            // These values come from the session, so a client cannot query another company, period
            // or user by putting them in the query string.
            model.CompanyId = user.Company.Id;
            model.PeriodId = user.Period.Id;
            model.ReferencePeriodId = user.Period.ReferencePeriod;
            model.UserId = user.User.UserId;

            // Both preparation calls run on every filter request, before TablesFilterBy, and their
            // return values are ignored.
            _tableService.Value.CreateShippingTablePatterns(
                model.PeriodId, model.ReferencePeriodId,
                model.CompanyId,
                model.UserId);

            _tableService.Value.CheckEnumTypeFormats
                (model.ReferencePeriodId, model.PeriodId);

            var result = _tableService.Value.TablesFilterBy(model);

            // When the RAFT header is present, its first value is echoed back in result.Aft; any
            // later values are dropped.
            if (Request.Headers.Contains("RAFT"))
            {
                result.Aft = Request.Headers
                    .GetValues("RAFT").FirstOrDefault();
            }

            return Ok(result);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [Route("api/dynamictable/post")]
        public IHttpActionResult Post([FromBody] TableAddModel model)
        {
            var user = GetUserData();
            model.PeriodId = user.Period.Id;
            model.ReferencePeriodId = user.Period.ReferencePeriod;
            var response = new ResponseWithPriorityModel<TableViewModel>();
            
            // Completion runs before validation, so ValidateBeforeCreate sees the completed model.
            _tableService.Value.CompleteModelBeforeCreate(model);
            var errors = _tableService.Value.ValidateBeforeCreate(model);
            // On errors, nothing is created and no priorities move; the response carries the
            // errors plus whatever FillResponseModel adds.
            if (errors.Any())
            {
                response.Errors.AddRange(errors);
                _tableService.Value.FillResponseModel(response,
                    model.ReferencePeriodId, model.PeriodId);
                return Ok(response);   
            }

            // Priorities are rearranged before CreateTable inserts the new row. The response lists
            // the new table first, then every table whose priority moved.
            var rearrangedTables = _tableService.Value
                .RearrangePrioritiesBeforeCreate(model.ReferencePeriodId,
                model.PeriodId, model.Priority);

            var main = _tableService.Value.CreateTable(model);
            response.Models.Add(main);
            response.Models.AddRange(rearrangedTables);
            _tableService.Value.FillResponseModel(response,
                model.ReferencePeriodId, model.PeriodId);
            return Ok(response);
        }

        [HttpPost]
        [CreatedByInfo]
        [PermissionRequired]
        [Route("api/dynamictable/put")]
        public IHttpActionResult Put([FromBody] TableViewModel model)
        {
            var user = GetUserData();
            model.PeriodId = user.Period.Id;
            model.ReferencePeriodId = user.Period.ReferencePeriod;
            var response = new ResponseWithPriorityModel<TableViewModel>();

            // The stored table is loaded first, because completion, validation and the priority
            // rearrangement all compare it with the incoming model.
            var item = _tableService.Value.GetTable(model.ReferencePeriodId,
                model.PeriodId, model.Id);

            _tableService.Value.CompleteBeforeUpdate(model, item);
            var errors = _tableService.Value.ValidateBeforeUpdate(
                model, item);
            // Unlike Post, a null error list from ValidateBeforeUpdate is accepted here and
            // treated as no errors.
            if (errors != null && errors.Any())
            {
                response.Errors.AddRange(errors);
                // GetLastPriority takes the period id first and the reference period id second,
                // the reverse of most other calls here.
                response.LastPriority = _tableService.Value
                    .GetLastPriority(model.PeriodId,
                    model.ReferencePeriodId);
                return Ok(response);   
            }

            // The old priority is read from item before Update runs, so the service gets both the
            // previous and the requested position.
            var rearrangedTables = _tableService.Value
                .RearrangePrioritiesBeforeUpdate(
                model.ReferencePeriodId, model.PeriodId,
                item.Priority, model.Priority);

            // The updated table goes first in Models and the shifted tables follow; LastPriority
            // is read after the update so it reflects the new order.
            response.Models.Add(_tableService.Value.Update(model, item));
            response.Models.AddRange(rearrangedTables);
            response.LastPriority = _tableService.Value
                .GetLastPriority(model.PeriodId, model.ReferencePeriodId);
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/dynamictable/delete")]
        public IHttpActionResult Delete([FromBody]
        IdNameHolderModel<string> model)
        {

            var user = GetUserData();

            var periodId = user.Period.Id;
            var refPeriodId = user.Period.ReferencePeriod;
            var response = new ResponseWithPriorityModel<TableViewModel>();
            // Two guards run in order, and each returns at most one error: a table with documents
            // is rejected first, then the service's own delete validation runs.
            var error = _documentService.Value.TableHasDocument(model.Id, periodId,
                refPeriodId);
            if (error != null)
            {
                response.Errors.Add(error);
                _tableService.Value.FillResponseModel(response, refPeriodId,
                    periodId);
                return Ok(response);
            }

            var error1 = _tableService.Value.ValidateBeforeDelete(model.Id,
            periodId, refPeriodId);
            if (error1 != null)
            {
                response.Errors.Add(error1);
                _tableService.Value.FillResponseModel(response, refPeriodId,
                    periodId);
                return Ok(response);
            }

            // The table is read before deletion, while its name, priority and code still exist;
            // model.Name is filled from it.
            var item = _tableService.Value.FindScheme(model.Id, periodId,
                refPeriodId);
            model.Name = item.Name;
            // The check runs against the state before the delete. Priorities are rearranged only
            // when a table with lower priority existed, and the shifted tables are returned.
            var hasLowerPriority = _tableService.Value.IsLowerPriorityExist
            (periodId, refPeriodId, item.Priority);
            _tableService.Value.Delete(model.Id, periodId,
                refPeriodId, item.Code);

            if (hasLowerPriority)
            {
                response.Models.AddRange(_tableService.Value
                    .RearrangePrioritiesAfterDelete
                    (periodId, refPeriodId, item.Priority));
            }

            _tableService.Value.FillResponseModel(response, refPeriodId, 
                periodId);
            return Ok(response);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/dynamictable/postcopy")]
        public IHttpActionResult Copy(DynamicTableCopyModel model)
        {
            // Copy does no validation in the controller. It takes the name from the source table,
            // lets CopyTable build the whole response, then refreshes LastPriority.
            var user = GetUserData();
            model.PeriodId = user.Period.Id;
            model.ReferencePeriodId = user.Period.ReferencePeriod;
            var item = _tableService.Value.FindScheme(model.Id,
                model.PeriodId, model.ReferencePeriodId);
            model.Name = item.Name;
            var response = _tableService.Value.CopyTable(model);
            response.LastPriority = _tableService.Value
                .GetLastPriority(model.PeriodId, model.ReferencePeriodId);
            return Ok(response);
        }

        #region data

        [HttpGet]
        [PermissionRequired]
        [Route("api/dynamictabledata/filterby")]
        public IHttpActionResult DataFilterBy([FromUri] DynamicTableFilterModel model)
        {
            // Normalisation runs before the session check, so it also runs on requests that are
            // then rejected.
            model.NormalizeConditionPhrases();
            var user = GetUserData();
            if (user.Period == null)
            {
                return ResponseMessage(CustomResponseMessages.
                    InsufficientInformation());
            }

            model.PeriodId = user.Period.Id;
            model.ReferencePeriodId = user.Period.ReferencePeriod;
            model.CompanyId = user.Company.Id;
            model.CompanyType = user.Company.CompanyType;
            // When TableId is null, the scheme is looked up by SourceTableId instead.
            var scheme = _tableService.Value.FindScheme(model.TableId 
                ?? model.SourceTableId,
                model.PeriodId, model.ReferencePeriodId);
            model.Name = scheme.Name;

            // The reference period is looked up only for a positive source period id. Null or zero
            // leaves SourcePeriodReferencePeriodId unset; the calculation period below follows the
            // same rule.
            if (model.SourcePeriodId.HasValue && model.SourcePeriodId.Value > 0)
            {
                model.SourcePeriodReferencePeriodId = _periodService.Value
                    .GetReferencePeriodId(model.SourcePeriodId.Value);
            }

            if (model.CalculationPeriodId.HasValue 
                && model.CalculationPeriodId.Value > 0)
            {
                model.CalculationPeriodReferencePeriodId = _periodService.Value
                    .GetReferencePeriodId(model.CalculationPeriodId.Value);
            }

            var result = _tableService.Value.DynamicDataFilterBy(model);
            return Ok(result);
        }

        [HttpPost]
        [PermissionRequired]
        [Route("api/dynamictabledata/delete")]
        public IHttpActionResult RemoveData([FromBody]
        IdNameHolderModel<string> model)
        {
            var user = GetUserData();

            var periodId = user.Period.Id;
            var refPeriodId = user.Period.ReferencePeriod;

            // The table is looked up only to fill model.Name; RemoveDynamicData builds the
            // response that is returned.
            var item = _tableService.Value.FindScheme(model.Id, periodId,
                refPeriodId);
            model.Name = item.Name;

            var response = _tableService.Value.RemoveDynamicData(model.Id, 
                periodId, refPeriodId);
            return Ok(response);
        }
        #endregion data

        [HttpPost]
        [PermissionRequired]
        [Route("api/dynamictable/putarchivestate")]
        public IHttpActionResult Archive(DynamicTableArchiveModel model)
        {
            var user = GetUserData();
            var response = new ResponseWithPriorityModel<TableViewModel>();

            model.PeriodId = user.Period.Id;
            model.ReferencePeriodId = user.Period.ReferencePeriod;
            var items = _tableService.Value.FindSchemes(model.IdList, 
                model.PeriodId, model.ReferencePeriodId);
            // When archiving, each requested table is checked for use in documents, in connections
            // (by company id and table code) and in reports. Any of these adds a warning, but only
            // document or connection use keeps the table out of the archive list; a report warning
            // alone does not.
            if (model.Archive)
            {
                var tableIdList = new List<string>();
                foreach (var tableId in model.IdList)
                {
                    var table = items.FirstOrDefault(a => a.Id == tableId);
                    var warningDocument = _documentService.Value
                        .TableUsedInDocument(tableId, model.PeriodId, model.ReferencePeriodId);
                    if (warningDocument != null)
                    {
                        response.Warnings.Add(warningDocument);    
                    }
                    var warningExpContext = _connectionService.Value.TableUsedInConnection
                        (user.Company.Id, table.Code);
                    if (warningExpContext != null)
                    {
                        response.Warnings.Add(warningExpContext);    
                    }
                    
                    var warningReport = _tableService.Value
                        .TableHasReport(tableId, user.Period.Id);
                    if (warningReport!= null)
                    {
                        response.Warnings.Add(warningReport);    
                    }

                    // Example: IdList is [a, b, c] and b is used in a document. tableIdList
                    // becomes [a, c], NameList gets the names of a and c, and b's warning stays in
                    // the response.
                    if (warningDocument == null && warningExpContext == null) 
                    {
                        tableIdList.Add(tableId);
                        model.NameList.Add(table.Name);
                    }
                }

                // If no table qualifies, nothing is archived and the collected warnings are
                // returned as errors instead.
                if (!tableIdList.Any())
                {
                    response.Errors = response.Warnings;
                    response.Warnings = new List<ErrorMessage>();
                }
                else
                {
                    // The service call replaces the local response, so the warnings gathered above
                    // are saved first and appended after the service's own warnings.
                    model.IdList = tableIdList;
                    var collectedWarnings = response.Warnings;
                    response = _tableService.Value.UpdateArchivedTables(model);
                    response.Warnings.AddRange(collectedWarnings);
                }
            }
            else
            {
                // Unarchiving skips all usage checks and restores every requested table by name.
                model.NameList = items.Select(a => a.Name).ToList();
                response = _tableService.Value.UpdateArchivedTables(model);
            }

            // LastPriority is set after either branch, so both archive and unarchive return the
            // current last priority.
            response.LastPriority = _tableService.Value
                .GetLastPriority(model.PeriodId, model.ReferencePeriodId);
            return Ok(response);
        }
    }
}
