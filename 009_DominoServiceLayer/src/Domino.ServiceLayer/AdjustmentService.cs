/*
 * Creates, reads, updates and deletes `Adjustment` entities and keeps their priority order within
 * a period. All entity sets come from one shared unit of work, so `Commit` or `BulkCommit` saves
 * every pending change made through them. Updates and deletes come in pairs: a validation method
 * returns an `ErrorMessage` or null, and only after a null result should `Update` or `Delete` run.
 * The priority operations scope their query to one period through `GetPeriodAdjustmentsQuery` and
 * hand it to generic helpers that return mapped view models.
 */
using Domino.DataLayer.Constants;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.FileIO.Excel;
using Domino.Utility;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using ErrorCodes = Domino.CommonResource.Constants.ErrorCodes;


namespace Domino.ServiceLayer
{
    public partial class AdjustmentService : BaseSqlStoredService, IAdjustmentService
    {
        #region Fields

        private readonly IDbSet<User> users;
        private readonly IDbSet<Adjustment> adjustmentSet;
        private readonly IDbSet<AdjustmentItem> adjustmentItemSet;
        private readonly IDbSet<BalanceSheet> balanceSheets;
        private readonly IDbSet<Period> periods;
        private readonly ICompanyService companyService;
        private readonly ITreeService treeService;
        private readonly IFluentValidationService validationService;
        private readonly IFolderService folderService;
        private readonly IExcelWriter excelWriter;
        #endregion

        #region Constructor

        /// <summary>
        /// Each set is taken from the same `_uow` passed to the base class, so entities loaded here
        /// are tracked by the context that later commits them.
        /// </summary>
        public AdjustmentService(IMapper mapper, IUnitOfWork uow, ITreeService treeService,
            IFluentValidationService validationService, IFolderService folderService, IExcelWriter excelWriter, ICompanyService companyService)
            : base(uow, mapper)
        {
            this.treeService = treeService;
            this.validationService = validationService;
            this.folderService = folderService;
            this.excelWriter = excelWriter;
            this.companyService = companyService;
            users = _uow.Set<User>();
            adjustmentSet = _uow.Set<Adjustment>();
            adjustmentItemSet = _uow.Set<AdjustmentItem>();
            balanceSheets = _uow.Set<BalanceSheet>();
            periods = _uow.Set<Period>();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Priority helpers receive this query, so every reorder applies only to adjustments of the
        /// given period.
        /// </summary>
        private IQueryable<Adjustment> GetPeriodAdjustmentsQuery(int periodId)
        {
            return adjustmentSet.Where(a => a.PeriodId == periodId);
        }
        #endregion

        #region Public Methods

        #region Read

        #region Common
        /// <summary>
        /// When `adjustmentId` is given it is used directly. Otherwise `adjustmentItemId` must name
        /// an existing item, whose `AdjustmentId` is then used. If no adjustment has that id, the
        /// default tree type 0 is returned.
        /// </summary>
        public TreeType GetAdjustmentType(int? adjustmentItemId, int? adjustmentId)
        {
            var adjustmentIdValue = adjustmentId ?? adjustmentItemSet.Find(adjustmentItemId).AdjustmentId;
            return adjustmentSet.FirstOrDefault(x => x.Id == adjustmentIdValue)?.TreeType ?? 0;
        }
        public Adjustment GetAdjustment(int id)
        {
            // `Find` returns an entity already tracked by the context without a query and returns
            // null when the id does not exist.
            return adjustmentSet.Find(id);
        }
        public List<Adjustment> GetAdjustments(List<int> idList)
        {
            // Ids are sent to the stored procedure in the `RelatedCompanyId` field of each
            // `DbIdListModel`, with `PeriodId` set to 0.
            return _uow.CallProcedure<Adjustment>(SqlStoreProcedures.SpGetListOfEntities, new SpGetListOfEntitiesInput
            {
                PeriodId = 0,
                EntityType = EntityType.Adjustment,
                IdList = idList.Select(x => new DbIdListModel { RelatedCompanyId = x }).ToList()
            }).ToList();
        }

        public List<Adjustment> GetAdjustments(List<int> idList, int periodId)
        {
            // This is an in-memory `Enumerable.Join`, so results follow the order of `idList`. A
            // repeated id yields the entity twice, and ids that are missing or belong to another
            // period are dropped.
            return idList.Join(adjustmentSet, x => x, x => x.Id, (i, x) => new
            {
                IdHolder = i,
                Entity = x
            }).Where(o => o.Entity.PeriodId == periodId).Select(o => o.Entity).ToList();
        }
        public List<SelectItem> GetActiveAdjustments(int periodId)
        {
            // An adjustment is active when it is effective, enabled and not permanently confirmed.
            // The enums are compared as ints in the query.
            return adjustmentSet.Where(a => a.PeriodId == periodId && !a.Ineffective &&
                                           (int)a.StateType == (int)StateType.Enabled && (int)a.ConfirmationState != (int)ConfirmationState.ConfirmedPermanent).Select(a => new SelectItem
                                           {
                                               Text = a.Title, Value = a.Id
                                           }).ToList();
        }

        #endregion
        #endregion

        #region Create

        public List<ErrorMessage> ValidateModelBeforeCreate(AdjustmentAddModel model)
        {
            return validationService.Validate(model);
        }
        public AdjustmentViewModel Create(AdjustmentAddModel model)
        {
            // A code of zero or less is replaced with one generated to be unique in the model's
            // period, while a positive code is kept as given.
            model.Code = model.Code > 0 ? model.Code : GenerateUniqueCode(model.PeriodId);
            var adjustment = _mapper.Map<Adjustment>(model);
            adjustment.CompleteNewModel();
            adjustment.UpdateTags(folderService.ManageTags(model.Tags, ControllerName.Adjustment,
                model.CreatedByCategoryId, model.CompanyType, model.CreatedByUserId));

            // The adjustment is added and committed before mapping, so the returned view model
            // carries the values the entity holds after the save.
            adjustmentSet.Add(adjustment);
            _uow.Commit();
            var viewModel = _mapper.Map<AdjustmentViewModel>(adjustment);
            viewModel.Added = true;
            return viewModel;
        }

        #endregion

        #region Update

        public ErrorMessage ValidateBeforeUpdate(AdjustmentViewModel model, Adjustment adjustment)
        {
            // The checks run in order and the first failure is returned. A permanently confirmed
            // adjustment therefore reports that error even if it is also disabled or ineffective.
            if (adjustment == null)
            {
                return new ErrorMessage { Code = ErrorCodes.RecordNotFound };
            }

            if (adjustment.ConfirmationState == ConfirmationState.ConfirmedPermanent)
            {
                return new ErrorMessage { Code = ErrorCodes.ConfirmedAdjustmentUpdateFailed };
            }

            if (adjustment.StateType == StateType.Disabled)
            {
                return new ErrorMessage { Code = ErrorCodes.DisablesAdjustmentUpdateFailed };
            }

            if (adjustment.Ineffective)
            {
                return new ErrorMessage { Code = ErrorCodes.IneffectiveAdjustmentUpdateFailed };
            }

            if (adjustment.TreeId != model.TreeId)
            {
                return new ErrorMessage { Code = ErrorCodes.ForbiddenTreeChange };
            }

            // Group companies may not change the default company. Central companies may not change
            // the balance sheet unless the tree type is Currency. Other company types skip both
            // checks.
            switch (model.CompanyType)
            {
                case CompanyType.Group:
                    if (adjustment.DefaultCompanyId != model.DefaultCompanyId)
                    {
                        return new ErrorMessage { Code = ErrorCodes.ForbiddenCompanyChange };
                    }
                    break;
                case CompanyType.Central:
                    if (model.TreeType != TreeType.Currency && model.BalanceSheetId != adjustment.BalanceSheetId)
                    {
                        return new ErrorMessage { Code = ErrorCodes.ForbiddenBalanceSheetChange };
                    }
                    break;
            }

            return null;
        }
        public AdjustmentViewModel Update(AdjustmentViewModel model, Adjustment adjustment)
        {
            // This expects `ValidateBeforeUpdate` to have returned null for the same pair. Tags
            // are managed with the stored adjustment's `CreatedByCategoryId`, not the model's.
            adjustment.UpdateModel(model);
            adjustment.UpdateTags(folderService.ManageTags(model.Tags, ControllerName.Adjustment,
                adjustment.CreatedByCategoryId, model.CompanyType, model.CreatedByUserId));

            #region Change Priorities

            // Only this adjustment's priority is set here. Other adjustments in the period are not
            // shifted by this method.
            adjustment.Priority = model.Priority;
            #endregion

            #region Apply

            // The entity is marked changed before commit, so the update is saved even when
            // `adjustment` was not loaded by this context.
            _uow.MarkAsChanged(adjustment);
            _uow.Commit();

            return _mapper.Map<AdjustmentViewModel>(adjustment);
            #endregion
        }
        #endregion

        #region Delete

        public ErrorMessage ValidateBeforeDelete(Adjustment adjustment)
        {
            if (adjustment == null)
            {
                return new ErrorMessage { Code = ErrorCodes.RecordNotFound };
            }

            // Only permanent confirmation blocks deletion, so disabled or ineffective adjustments
            // can be deleted, although they cannot be updated.
            return adjustment.ConfirmationState == ConfirmationState.ConfirmedPermanent ? new ErrorMessage { Code = ErrorCodes.ConfirmedAdjustmentDeleteFailed } : null;
        }

        public void Delete(Adjustment adjustment, List<AdjustmentItem> items)
        {
            // Items are removed before their adjustment, and one `BulkCommit` saves both removals
            // together.
            if (CollectionHelpers.HasItems(items))
            {
                _uow.DeleteThisRange(items);
            }

            adjustmentSet.Remove(adjustment);
            _uow.BulkCommit();
        }
        #endregion

        #region Change Priority

        #region Reusable methods

        public int GetLastPriority(int periodId)
        {
            return GetLastPriority(GetPeriodAdjustmentsQuery(periodId));
        }
        /// <summary>
        /// The model's input is converted, the entity name is filled in, and the priority of
        /// `inputData.Id` is moved within the period. The response models are then filled, and the
        /// converted input is written back onto `model`.
        /// </summary>
        public ResponseWithPriorityModel<AdjustmentViewModel> IncreaseOrDecreasePriority(ChangePriorityModel model)
        {
            var inputData = model.GetChangePriorityInPeriodModel<int>();
            FillEntityName<Adjustment>(inputData, inputData.Id, model.ControllerName);
            var entities = GetPeriodAdjustmentsQuery(model.PeriodId);
            var response = IncreaseOrDecreasePriority<Adjustment, AdjustmentViewModel>(entities, inputData.Id, inputData.Direction);
            FillResponseModel(response, model.CompanyType, model.PeriodId, model.ReferencePeriodId);
            model.InputData = inputData;
            return response;
        }
        #endregion

        #region Apply After Create , Update and delete ... 
        public List<AdjustmentViewModel> RearrangePrioritiesBeforeCreate(int periodId, int priority)
        {
            var queryableOfEntities = GetPeriodAdjustmentsQuery(periodId);
            // The generic helper resolves a repeated `priority` among the period's adjustments and
            // returns mapped view models.
            return DecreasePriorityIfFoundRepetitivePriority<Adjustment, AdjustmentViewModel>(queryableOfEntities, priority, 23).ToList();
        }
        public List<AdjustmentViewModel> RearrangePrioritiesBeforeUpdate(int periodId, int oldPriority, int newPriority)
        {
            var queryableOfEntities = adjustmentSet.Where(x => x.PeriodId == periodId);
            // The priority change runs over the period's adjustments, and at most 23 of the
            // affected entities are mapped and returned.
            return _mapper.Map<List<AdjustmentViewModel>>(ChangePriority(queryableOfEntities, oldPriority, newPriority).Take(23).ToList());
        }
        public bool IsLowerPriorityExist(int periodId, int targetPriority)
        {
            var queryableOfEntities = GetPeriodAdjustmentsQuery(periodId);
            return queryableOfEntities.IsLowerPriorityExist((int)targetPriority);
        }
        public async Task<List<AdjustmentViewModel>> RearrangePrioritiesAfterDeleteAsync(int periodId, int targetPriority)
        {
            var queryableOfEntities = GetPeriodAdjustmentsQuery(periodId);
            // After a delete, the helper moves up the priorities below `targetPriority`, and each
            // returned item is mapped to `AdjustmentViewModel` again.
            var listOfModels = await IncreasePriorityAfterDeleteAsync<Adjustment, AdjustmentViewModel>(queryableOfEntities, targetPriority);

            return listOfModels.Select(x => _mapper.Map<AdjustmentViewModel>(x)).ToList();
        }
        #endregion
        #endregion

        #region Fill Response Model

        public void FillResponseModel(ResponseWithPriorityModel<AdjustmentViewModel> response, CompanyType companyType,
            int periodId, int referencePeriod)
        {
            // Details are filled using the reference period, then amount differences are computed
            // on the filled models, and last comes the current last priority of the period.
            FillAdjustmentDetails(response.Models, companyType, referencePeriod, null);
            CalculateAmountDifference(response.Models);
            response.LastPriority = GetLastPriority(periodId);
        }

        #endregion

        #endregion
    }
}
