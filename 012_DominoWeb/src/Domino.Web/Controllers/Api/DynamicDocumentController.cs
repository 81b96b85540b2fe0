/*
 * Serves the API endpoints for dynamic documents in the caller's current period: filtering,
 * create, update, delete, copy, starting and removing calculations, and two autocomplete lookups.
 * Each action reads the session user through GetUserData and uses its period id and reference
 * period to scope the document, table, process, node and workflow service calls. Create, update
 * and delete keep document priorities in order by having the document service shift other
 * documents, and they return those shifted documents with the changed one so the client can
 * refresh every affected row. Delete and calculation removal can change table nodes. When they do,
 * they build formula keys for those nodes and await a workflow completion step before responding.
 */
using Domino.CommonResource.Enums;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.ServiceLayer;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;
using Domino.ViewModels;
using Domino.ViewModels.Contracts;
using Domino.Web.Filters;
using Domino.Security.Filters;
using Domino.Security.Handler;
using Domino.Web.Controllers.ControllersBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;
using AutoMapper;

namespace Domino.Web.Controllers.Api
{
    /// <summary>
    /// These class-level filters apply to every action below, including the two autocomplete
    /// actions that carry no PermissionRequired attribute.
    /// </summary>
    [CheckSession]
    [ApiValidateAntiForgeryToken]
    public class DynamicDocumentController : ApiControllerBase
    {
        /// <summary>
        /// Each service is wrapped in Lazy, so it is only resolved on its first Value access, and
        /// an action builds only the services it touches.
        /// </summary>
        private readonly Lazy<IDynamicTableService> _tableService;
        private readonly Lazy<IDynamicDocumentService> _documentService;
        private readonly Lazy<IUserService> _userService;
        private readonly Lazy<ITreeService> _treeService;
        private readonly Lazy<IProcessService> _processService;
        private readonly Lazy<INodeService> _nodeService;
        private readonly Lazy<IWorkflowService> _workflowService;

        /// <summary>
        /// The token service and mapper go to the base controller and are not kept in fields here.
        /// </summary>
        public DynamicDocumentController(Lazy<IDynamicTableService> tableService, Lazy<IDynamicDocumentService> documentService, Lazy<IUserService> userService, Lazy<ITreeService> treeService, Lazy<IProcessService> processService, Lazy<ITokenService> tokenHandler, Lazy<INodeService> nodeService, Lazy<IWorkflowService> workflowService, IMapper mapper) : base(tokenHandler, mapper)
        {
            _tableService = tableService;
            _documentService = documentService;
            _userService = userService;
            _treeService = treeService;
            _processService = processService;
            _nodeService = nodeService;
            _workflowService = workflowService;
        }

        #region HttpGets

        [HttpGet]
        [Route("api/dynamicdocument/filterby")]
        [PermissionRequired]
        public IHttpActionResult FilterBy([FromUri] DynamicDocumentFilterModel model)
        {
            var userInfo = GetUserData();
            // The null-conditional covers a missing query model as well as an empty SortProperty,
            // and a user with no period is rejected before Period.Id is read.
            if (string.IsNullOrEmpty(model?.SortProperty) || userInfo.Period == null)
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            model.PeriodId = userInfo.Period.Id;
            model.CompanyId = userInfo.Company.Id;
            model.ReferencePeriodId = userInfo.Period.ReferencePeriod;
            // The result holds either a flat List or a GroupList, depending on whether
            // GroupProperty was supplied.
            var result = _documentService.Value.DocumentFilterBy(model);

            // Display names are filled on the flat list when there is no grouping, otherwise group
            // by group. Each item is cast to IUserNameInfo, so an item type that does not
            // implement it throws at runtime.
            if (string.IsNullOrEmpty(model.GroupProperty))
                _userService.Value.SetUserCompleteName(result.List.Select(a => (IUserNameInfo)a).ToList());
            else
                foreach (var k in result.GroupList)
                    _userService.Value.SetUserCompleteName(k.List.Select(a => (IUserNameInfo)a).ToList());
            return Ok(result);
        }

        #endregion

        #region HttpPosts

        [HttpPost]
        [Route("api/dynamicdocument/post")]
        [CreatedByInfo]
        [PermissionRequired]
        [CheckPeriod]
        public IHttpActionResult Post([FromBody] DynamicDocumentAddModel model)
        {
            // The response collects the created document first, then every document whose priority
            // was shifted to make room for it.
            var response = new ResponseWithPriorityModel<DynamicDocumentViewModel>();
            var userInfo = GetUserData();
            model.PeriodId = userInfo.Period.Id;
            model.ReferencePeriodId = userInfo.Period.ReferencePeriod;
            // A null or empty error list means the model passed. On failure, the response still
            // goes through FillResponseModel with the same period pair before it is returned.
            var errors = _documentService.Value.ValidateBeforeCreate(model);
            if (errors != null && errors.Any())
            {
                response.Errors.AddRange(errors);
                _documentService.Value.FillResponseModel(response, model.ReferencePeriodId, model.PeriodId);
                return Ok(response);
            }

            // The rearrangement runs before CreateDocument with the requested priority, and its
            // results are appended after the new document, so Models[0] is always the created one.
            var modifiedPriorityDoc = _documentService.Value.RearrangePrioritiesBeforeCreate(model.ReferencePeriodId, model.PeriodId, model.Priority);
            response.Models.Add(_documentService.Value.CreateDocument(model));
            response.Models.AddRange(modifiedPriorityDoc);
            _documentService.Value.FillResponseModel(response, model.ReferencePeriodId, model.PeriodId);
            // Names are resolved once for the whole combined list instead of per document.
            _userService.Value.SetUserCompleteName(response.Models.Select(a => (IUserNameInfo)a).ToList());
            return Ok(response);
        }

        [HttpPost]
        [Route("api/dynamicdocument/put")]
        [PermissionRequired]
        [CheckPeriod]
        public IHttpActionResult Put([FromBody] DynamicDocumentViewModel model)
        {
            var userInfo = GetUserData();
            // Only the View and ViewGroup types need mapping enabled on the company. Other
            // document types skip this check.
            if (model.DynamicDocumentType == DynamicDocumentType.View || model.DynamicDocumentType == DynamicDocumentType.ViewGroup)
                if (!userInfo.Company.MappingEnabled)
                    return ResponseMessage(CustomResponseMessages.InsufficientInformation());
           
            model.PeriodId = userInfo.Period.Id;
            model.ReferencePeriodId = userInfo.Period.ReferencePeriod;
            // CreatedByCategoryId is set to the company id on every update.
            model.CreatedByCategoryId = userInfo.Company.Id;
            var response = new ResponseWithPriorityModel<DynamicDocumentViewModel>();
            // The stored document is loaded before validation because both the validator and the
            // priority shift need its current values.
            var document = _documentService.Value.GetDocument(model.Id, model.PeriodId, model.ReferencePeriodId);
            var errors = _documentService.Value.ValidateBeforeUpdate(model, document);
            if (errors.Any())
            {
                response.Errors.AddRange(errors);
                // An error response carries only LastPriority, not the FillResponseModel data that
                // a successful update gets.
                response.LastPriority = _documentService.Value.GetLastPriority(model.PeriodId, model.ReferencePeriodId);
                return Ok(response);
            }

            // The shift goes from the stored priority to the requested one. For example, moving a
            // document from 5 to 2 passes 5 then 2, and it runs before UpdateDocument writes the
            // new value.
            var modifiedDoc = _documentService.Value.RearrangePrioritiesBeforeUpdate(model.ReferencePeriodId, model.PeriodId, document.Priority, model.Priority);
            response.Models.Add(_documentService.Value.UpdateDocument(model, document));
            response.Models.AddRange(modifiedDoc);
            _documentService.Value.FillResponseModel(response, model.ReferencePeriodId, model.PeriodId);
            _userService.Value.SetUserCompleteName(response.Models.Select(a => (IUserNameInfo)a).ToList());
            return Ok(response);
        }

        [HttpPost]
        [Route("api/dynamicdocument/delete")]
        [PermissionRequired]
        [CheckPeriod]
        public async Task<IHttpActionResult> Delete([FromBody] IdNameHolderModel<string> model)
        {
            var userInfo = GetUserData();
            var periodId = userInfo.Period.Id;
            var referencePeriodId = userInfo.Period.ReferencePeriod;
            var response = new ResponseWithPriorityModel<DynamicDocumentViewModel>();
            // Name is set from the stored title, or to an empty string when nothing is found,
            // before the null check returns.
            var document = _documentService.Value.GetDocument(model.Id, periodId, referencePeriodId);
            model.Name = document?.Title ?? string.Empty;
            if (document == null)
                return ResponseMessage(CustomResponseMessages.InsufficientInformation());
            // Calculation results are removed while the document still exists, and the ids of the
            // table nodes that changed are kept for the recalculation below.
            var changedNodeIds = _tableService.Value.RemoveDocumentCalculationResult(new List<string> { model.Id }, periodId, referencePeriodId, userInfo.Company.CompanyType, userInfo.User.UserId);
            // This check must run before Delete, and it decides whether any documents need their
            // priorities rearranged afterward.
            var isLowerPriority = _documentService.Value.IsLowerPriorityExist(periodId, referencePeriodId, document.Priority);
            _documentService.Value.Delete(model.Id, periodId, referencePeriodId);
            if (isLowerPriority)
                response.Models.AddRange(_documentService.Value.RearrangePrioritiesAfterDelete(periodId, referencePeriodId, document.Priority));
            // Arguments are passed as reference period and then period, which is the order
            // FillResponseModel takes everywhere in this controller.
            _documentService.Value.FillResponseModel(response, referencePeriodId, userInfo.Period.Id);

            // Recalculation only happens when removing results actually changed nodes.
            // BuildFormulaKeys is awaited inside the initializer, so the keys are ready before the
            // workflow call.
            if (changedNodeIds.Any())
            {
                var recalculationModel = new RecalculationModel
                { PeriodId = userInfo.Period.Id, ReferencePeriod = userInfo.Period.ReferencePeriod, CompanyId = userInfo.Company.Id, CompanyType = userInfo.Company.CompanyType, UserId = userInfo.User.UserId, FinalModifiedKeys = await _nodeService.Value.BuildFormulaKeys(userInfo.Period.Id, userInfo.Company.Id, userInfo.Company.CompanyType, changedNodeIds) };
                await _workflowService.Value.CompletionAfterOperation(recalculationModel);
            }
            return Ok(response);
        }

        [HttpPost]
        [Route("api/dynamicdocument/postcopy")]
        [PermissionRequired]
        [CheckPeriod]
        public IHttpActionResult Copy(IdNameCollectionContainerModel<string> model)
        {
            var userInfo = GetUserData();
            var periodId = userInfo.Period.Id;
            var referencePeriodId = userInfo.Period.ReferencePeriod;
            // Titles of the fetched documents are written back to NameList, so the names reflect
            // what was found rather than the ids requested.
            var copiedDocuments = _documentService.Value.GetByIdList(model.IdList, periodId, referencePeriodId);
            model.NameList = copiedDocuments.Select(a => a.Title).ToList();
            var response = _documentService.Value.CopyDocuments(copiedDocuments, userInfo.User.UserId, periodId, referencePeriodId);
            // LastPriority is read after the copies are made, so it includes their priorities.
            response.LastPriority = _documentService.Value.GetLastPriority(periodId, referencePeriodId);
            _userService.Value.SetUserCompleteName(response.Models.Select(a => (IUserNameInfo)a).ToList());
            return Ok(response);
        }

        [HttpPost]
        [Route("api/dynamicdocument/postdocumentscalculation")]
        [PermissionRequired]
        [CheckPeriod]
        public IHttpActionResult ApplyCalculation(IdNameCollectionContainerModel<string> model)
        {
            var response = new ProcessStartResponse();
            var userInfo = GetUserData();
            var periodId = userInfo.Period.Id;
            var referencePeriodId = userInfo.Period.ReferencePeriod;
            // The service returns both the documents it found and any errors. A single error stops
            // the action before any process is touched.
            var documents = _documentService.Value.FindDocumentsToCalculate(model.IdList, periodId, referencePeriodId);
            model.NameList = documents.Models.Select(a => a.Title).ToList();
            if (documents.Errors.Any())
            {
                response.Errors = documents.Errors;
                return Ok(response);
            }

            // Finished calculation processes for this user and company are cleared before a new
            // one is registered.
            _processService.Value.DeleteDoneProcesses(userInfo.Company.Id, userInfo.User.UserId, ProcessType.DynamicDocumentCalculation);
            var processInfo = new DocumentCalculateModel
            {
                DocumentsIdList = model.IdList,
                Documents = documents.Models,
                CompanyId = userInfo.Company.Id,
                PeriodId = userInfo.Period.Id,
                CompanyType = userInfo.Company.CompanyType,
                UserId = userInfo.User.UserId,
                ReferencePeriodId = userInfo.Period.ReferencePeriod
            };
            // The action returns the id from RegisterProcess rather than calculation results.
            var newProcess = _processService.Value.RegisterProcess(ProcessType.DynamicDocumentCalculation, processInfo, userInfo.User.UserId, userInfo.Company.Id, userInfo.Period.Id);
            response.ProcessId = newProcess;
            return Ok(response);
        }

        [HttpPost]
        [Route("api/dynamicdocument/postremovecalculation")]
        [PermissionRequired]
        [CheckPeriod]
        public async Task<IHttpActionResult> RemoveCalculation(IdNameCollectionContainerModel<string> model)
        {
            var userInfo = GetUserData();
            var periodId = userInfo.Period.Id;
            var referencePeriodId = userInfo.Period.ReferencePeriod;
            // LastPriority is read up front, before any results are removed or states reset.
            var response = new ResponseWithPriorityModel<DynamicDocumentViewModel>
            {
                LastPriority = _documentService.Value.GetLastPriority(periodId, referencePeriodId)
            };
            var documents = _documentService.Value.GetByIdList(model.IdList, periodId, referencePeriodId);
            model.NameList = documents.Select(a => a.Title).ToList();
            // Results are removed for every requested id, and then the documents' calculation
            // state is reset. The reset result replaces response.Models.
            var changedNodeIds = _tableService.Value.RemoveDocumentCalculationResult(model.IdList, periodId, referencePeriodId, userInfo.Company.CompanyType, userInfo.User.UserId);
            response.Models = _documentService.Value.ResetDocumentsCalculationState(model.IdList, periodId, referencePeriodId);
            _userService.Value.SetUserCompleteName(response.Models.Select(a => (IUserNameInfo)a).ToList());
            // Finished calculation processes are cleared here too, the same way ApplyCalculation
            // clears them before starting.
            _processService.Value.DeleteDoneProcesses(userInfo.Company.Id, userInfo.User.UserId, ProcessType.DynamicDocumentCalculation);
            // This is the same node-driven recalculation as in Delete, and it is skipped when no
            // node changed.
            if (changedNodeIds.Any())
            {
                var recalculationModel = new RecalculationModel
                { PeriodId = userInfo.Period.Id, ReferencePeriod = userInfo.Period.ReferencePeriod, CompanyId = userInfo.Company.Id, CompanyType = userInfo.Company.CompanyType, UserId = userInfo.User.UserId, FinalModifiedKeys = await _nodeService.Value.BuildFormulaKeys(userInfo.Period.Id, userInfo.Company.Id, userInfo.Company.CompanyType, changedNodeIds) };
                await _workflowService.Value.CompletionAfterOperation(recalculationModel);
            }
            return Ok(response);
        }

        #endregion

        #region Autocomplete

        [HttpGet]
        [Route("api/dynamicdocument/getaccountcodeautocomplete")]
        public IHttpActionResult AccountCodeAutoComplete(string searchKey)
        {
            var userInfo = GetUserData();
            // The search key is passed through ClearInput(true) before the account-code lookup,
            // which is scoped to the user's period pair.
            var result = _tableService.Value.AccountCodesFinding(searchKey.ClearInput(true), userInfo.Period.Id, userInfo.Period.ReferencePeriod);
            return Ok(result);
        }

        [HttpGet]
        [Route("api/dynamicdocument/getfolderautocomplete")]
        public IHttpActionResult FolderAutoComplete()
        {
            var userInfo = GetUserData();
            // Folder suggestions come from the current period and reference period only, and no
            // search key is taken.
            var results = _documentService.Value.FindFolders(userInfo.Period.Id, userInfo.Period.ReferencePeriod);
            return Ok(results);
        }

        #endregion
    }
}
