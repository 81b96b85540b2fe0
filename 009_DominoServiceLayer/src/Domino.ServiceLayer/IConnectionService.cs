/*
 * Declares the operations on connections: fetching, creating, updating and deleting them, keeping
 * their priorities in order, filtering them into pages and running them. The priority members
 * return lists or a response of connection view models. The run group covers a plain run, a run as
 * a process, a check on whether a connection is running for a user, file parameters, and select
 * lists backed by procedures.
 */
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    public interface IConnectionService
    {
        #region GET
        Connection GetConnection(int id);
        #endregion

        #region Create
        ConnectionViewModel Create(ConnectionAddModel model);
        #endregion

        #region Delete
        void Delete(int id);
        #endregion

        #region Priority
        /// <summary>
        /// Priorities are looked up per company id and controller name.
        /// </summary>
        int GetLastPriority(int companyId, ControllerName controllerName);
        ResponseWithPriorityModel<ConnectionViewModel> IncreaseOrDecreasePriority(ChangePriorityModel model);
        /// <summary>
        /// Before create, after delete and around update, the caller passes the priority slot
        /// involved, and each of these calls returns a list of connection view models.
        /// </summary>
        List<ConnectionViewModel> RearrangePrioritiesBeforeCreate(int companyId, ControllerName controllerName, int priority, int periodId);
        List<ConnectionViewModel> RearrangePrioritiesBeforeUpdate(int companyId, ControllerName controllerName, int oldPriority, int newPriority);
        bool IsLowerPriorityExist(int companyId, ControllerName controllerName, int targetPriority);
        List<ConnectionViewModel> RearrangePrioritiesAfterDelete(int companyId, ControllerName controllerName, int targetPriority);
        void FillResponseModel(ResponseWithPriorityModel<ConnectionViewModel> response, int periodId, int companyId, ControllerName controllerName);
        #endregion

        #region FilterBy
        ConnectionPageModel FilterBy(ConnectionFilterModel model);
        #endregion

        #region Update
        ConnectionViewModel Update(ConnectionViewModel model);
        #endregion

        #region Run Connection
        ControllerName GetConnectionController(int id);
        List<ConnectionApiModel> GetConnectionsByName(string name);
        ConnectionResponseModel Run(ConnectionRunModel model);
        /// <summary>
        /// Differs from Run only in that it also takes a ProcessingUpdateModel.
        /// </summary>
        ConnectionResponseModel RunProcess(ConnectionRunModel model, ProcessingUpdateModel updateModel);
        ErrorMessage CheckRunningConnection(int connectionId, string userId);
        string GetConnectionTitle(int connectionId);
        void SaveFileParameters(ConnectionRunModel model);
        ErrorMessage TableUsedInConnection(int companyId, int tableCode);
        // procedure
        List<SelectItem> GetSelectListFromProcedure(string procedureName, int periodId);
        List<ConnectionParameterSelectList> GetConnectionCustomSelectLists(int connectionId, int periodId);
        void PrepareToCompleteRun(CompleteRunModel model);
        #endregion
    }
}
