/*
 * Serves adjustment items: it reads them, filters them through a stored procedure, validates and
 * prepares them for create and update, works out their amounts and changes their state and
 * priority. Listing runs FilterBy or FillResponseModel into GetAdjustmentItems, which prepares the
 * filter model, calls the filtering procedure, then adds node paths and converts amounts. The
 * write path takes an add or view model through a Validate method and then a Prepare method, which
 * fills priority, code and amounts. CreateItemAsync or UpdateItem then copies the model onto the
 * entity. All reads and writes go through one shared unit of work, and changes take effect when it
 * commits.
 */
using Domino.DataLayer.Constants;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.ProcedureInputs.CommonInputs;
using Domino.DomainClasses;
using Domino.DomainClasses.DomainClasses;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// _uow, _mapper and the priority helpers (GetLastPriority over a query, ChangePriorityAsync,
    /// ResetPrioritiesAsync and the others) are inherited from BaseSqlStoredService, since the
    /// constructor passes uow and mapper to it.
    /// </summary>
    public class AdjustmentItemService : BaseSqlStoredService, IAdjustmentItemService
    {
        #region Properties

        /// <summary>
        /// These entity sets come from the same unit of work, so additions, removals and
        /// MarkAsChanged calls made through them are saved by one Commit.
        /// </summary>
        private readonly IDbSet<Adjustment> _adjustments;
        private readonly IDbSet<AdjustmentItem> _adjustmentItems;
        private readonly IDbSet<User> _users;
        private readonly ITreeService _treeService;
        private readonly IFolderService _folderService;
        private readonly ICompanyService _companyService;
        private readonly IFluentValidationService _validationService;
        private readonly IBalanceReportService _balanceReportService;
        #endregion

        #region Constructor

        public AdjustmentItemService(IUnitOfWork uow, AutoMapper.IMapper mapper, ITreeService treeService,
            IFolderService folderService, IFluentValidationService validationService, IBalanceReportService balanceReportService
            , ICompanyService companyService) : base(uow, mapper)
        {
            _treeService = treeService;
            _folderService = folderService;
            _validationService = validationService;
            _balanceReportService = balanceReportService;
            _companyService = companyService;

            // The sets are taken once per service instance and are reused by every query below.
            _adjustments = _uow.Set<Adjustment>();
            _adjustmentItems = _uow.Set<AdjustmentItem>();
            _users = _uow.Set<User>();
        }

        #endregion

        #region Single

        /// <summary>
        /// Fixes the type argument to AdjustmentItem, although the override below ignores T in any
        /// case.
        /// </summary>
        public string GetEntityName(int id)
        {
            return GetEntityName<AdjustmentItem>(id);
        }

        /// <summary>
        /// Looks up an adjustment item whatever T is, and returns an empty string when the id is
        /// unknown. Otherwise it formats the parent adjustment's name with the item's Priority, not
        /// its Code. For example, priority 3 under adjustment "X" gives "X", the fixed text, and
        /// then 3.
        /// </summary>
        protected override string GetEntityName<T>(int id)
        {
            var adjustmentItem = _adjustmentItems.FirstOrDefault(a => a.Id == id);
            if (adjustmentItem == null)
                return string.Empty;

            string adjustmentTitle = _uow.GetEntityName<Adjustment>(adjustmentItem.AdjustmentId);
            return string.Format("{0} - با کد {1}", adjustmentTitle, adjustmentItem.Priority);
        }

        /// <summary>
        /// IDbSet.Find checks entities already tracked by the context before it queries the
        /// database, and returns null when no row has the key.
        /// </summary>
        public AdjustmentItem GetAdjustmentItem(int id)
        {
            var adjustmentItem = _adjustmentItems.Find(id);

            return adjustmentItem;
        }

        /// <summary>
        /// Builds the model for both editing and adding. If no item matches both ItemId and
        /// PeriodId, an empty model is filled only with the adjustment defaults taken from
        /// model.AdjustmentId.
        /// </summary>
        public AdjustmentItemModel GetAdjustmentItem(AdjustmentItemGetInfoModel model)
        {
            AdjustmentItem adjustmentItem = _adjustmentItems.Include(a => a.AdjustmentAutoItem)
                .FirstOrDefault(a => a.Id == model.ItemId && a.PeriodId == model.PeriodId);

            var viewModel = adjustmentItem != null ? _mapper.Map<AdjustmentItemModel>(adjustmentItem) : new AdjustmentItemModel();
            // The adjustment comes from the stored item when one exists, so a mismatched
            // AdjustmentId in the request is ignored for existing items.
            var adjustment = GetAdjustment(adjustmentItem?.AdjustmentId ?? model.AdjustmentId);
            if (adjustmentItem != null)
            {
                // Formula fields are copied only for auto items that have their auto record
                // loaded. The codes inside the formulas are then resolved to nodes of the period
                // so they can be shown in display form.
                if ((viewModel.AdjustmentItemType == AdjustmentItemType.AutoItem) && adjustmentItem.AdjustmentAutoItem != null)
                {

                    viewModel.IsConditional = adjustmentItem.AdjustmentAutoItem.IsConditional;
                    viewModel.BaseFormula = adjustmentItem.AdjustmentAutoItem.BaseFormula;
                    viewModel.IfTrueFormula = adjustmentItem.AdjustmentAutoItem.IfTrueFormula;
                    viewModel.IfFalseFormula = adjustmentItem.AdjustmentAutoItem.IfFalseFormula;
                    viewModel.LeftSidePhrase = adjustmentItem.AdjustmentAutoItem.LeftSidePhrase;
                    viewModel.RightSidePhrase = adjustmentItem.AdjustmentAutoItem.RightSidePhrase;
                    viewModel.ConditionalOperator = adjustmentItem.AdjustmentAutoItem.ConditionalOperator;

                    viewModel = viewModel.PrepareNodeFormulaToDisplay(
                        _treeService.GetNodesByCodeList(viewModel.ExtractFormulaCodes(model.CompanyType), model.PeriodId), model.CompanyType);
                }

                // The display name and code are preferred over the raw ones, and the name becomes
                // "name - code". For example, Cash with code 101 becomes "Cash - 101".
                var node = _treeService.GetNode(adjustmentItem.NodeId, model.PeriodId);
                viewModel.NodeName = node.DisplayName ?? node.Name;
                viewModel.NodeCode = node.DisplayCode ?? node.Code;
                viewModel.NodeName = $"{viewModel.NodeName} - {viewModel.NodeCode}";
                viewModel.NodeAccountType = node.AccountType;

            }

            // A new item takes the adjustment's default company, and an existing item keeps its
            // own company.
            viewModel.CompanyId = adjustmentItem == null ? adjustment.DefaultCompanyId : adjustmentItem.CompanyId;
            viewModel.AdjustmentId = adjustment.Id;
            viewModel.TreeId = adjustment.TreeId;
            viewModel.TreeType = adjustment.TreeType;
            viewModel.BalanceSheetId = adjustment.BalanceSheetId;
            viewModel.DefaultCompanyId = adjustment.DefaultCompanyId;
            // GetLastPriority is computed over this adjustment's items in the period;
            // PrepareModelBeforeCreateItem adds 1 to the same value to give a new item its
            // priority.
            viewModel.LastPriority = GetLastPriority(model.PeriodId, adjustment.Id);
            var tree = _treeService.GetTree<TreeViewModel>(adjustment.TreeId, model.PeriodId);
            // Falls back to Rial when the tree is not found for the period.
            viewModel.CurrencyType = tree?.CurrencyType ?? CurrencyType.Rial;
            return viewModel;
        }

        /// <summary>
        /// ValidateByItemType allows at most one variance item per adjustment, so the first match
        /// is the one.
        /// </summary>
        public AdjustmentItem GetVarianceAdjustmentItem(int adjustmentId, int periodId)
        {
            return _adjustmentItems.FirstOrDefault(x =>
                x.PeriodId == periodId && x.AdjustmentId == adjustmentId &&
                (int)x.AdjustmentItemType == (int)AdjustmentItemType.VarianceItem);
        }


        #endregion

        /// <summary>
        /// Covers balance adjustment items of every adjustment and every state in the period;
        /// CheckDuplicateAdjustmentItem compares against this whole set.
        /// </summary>
        private List<AdjustmentItem> GetBalanceAdjustmentItems(int periodId)
        {
            return _adjustmentItems.Where(item => item.PeriodId == periodId && (int)item.AdjustmentItemType == (int)AdjustmentItemType.BalanceAdjustment).ToList();
        }

        #region Get

        /// <summary>
        /// The auto record is included so formula data arrives with each item and is not loaded
        /// later.
        /// </summary>
        public List<AdjustmentItem> GetAdjustmentItems(int adjustmentId)
        {
            var adjustmentItems = _adjustmentItems.Include(x => x.AdjustmentAutoItem).Where(p => p.AdjustmentId == adjustmentId).ToList();

            return adjustmentItems;
        }

        /// <summary>
        /// With toUpdate true, items are read through the entity set by EF. Otherwise the
        /// list-of-entities procedure returns two result sets, items and their auto records, which
        /// are joined in memory below.
        /// </summary>
        public List<AdjustmentItem> GetAdjustmentItems(List<int> idList, bool toUpdate = false)
        {
            if (toUpdate)
            {
                var updatableItems = _adjustmentItems.Include(x => x.AdjustmentAutoItem).Where(p => idList.Contains(p.Id)).ToList();

                return updatableItems;
            }

            var (items, autoItems) = _uow.CallProcedure<AdjustmentItem, AdjustmentAutoItem>(SqlStoreProcedures.SpGetListOfEntities
                , new SpGetListOfEntitiesInput
                {
                    PeriodId = 0,
                    EntityType = EntityType.AdjustmentItem,
                    IdList = idList.Select(a => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel() { Id = a }).ToList()
                }, true);

            // Each item gets the auto record whose AdjustmentItemId matches its Id; items without
            // one keep AdjustmentAutoItem as the procedure left it.
            if (autoItems != null && autoItems.Any())
            {
                foreach (var item in items)
                {
                    var autoItem = autoItems.FirstOrDefault(x => x.AdjustmentItemId == item.Id);
                    if (autoItem != null)
                    {
                        item.AdjustmentAutoItem = autoItem;
                     }
                }
            }

            return items;
        }

        /// <summary>
        /// Unlike the overload above, this one filters on the parent AdjustmentId list, not on item
        /// ids.
        /// </summary>
        public List<AdjustmentItem> GetAdjustmentsItems(List<int> adjustmentIdList)
        {
            var items = _adjustmentItems.Include(x => x.AdjustmentAutoItem).Where(p => adjustmentIdList.Contains(p.AdjustmentId)).ToList();

            return items;
        }

        /// <summary>
        /// Returns an unexecuted query that scopes the priority methods to one adjustment within
        /// one period.
        /// </summary>
        private IQueryable<AdjustmentItem> GetAdjustmentItemsQuery(int periodId, int adjustmentId)
        {
            return _adjustmentItems.Where(p => p.PeriodId == periodId && p.AdjustmentId == adjustmentId);
        }


        /// <summary>
        /// Returns 0 when the item does not exist in that period; IncreaseOrDecreasePriority then
        /// queries adjustment 0.
        /// </summary>
        public int GetAdjustmentIdOfItem(int periodId, int adjustmentItemId)
        {
            var item = _adjustmentItems.FirstOrDefault(p => p.PeriodId == periodId && p.Id == adjustmentItemId);
            int adjustmentId = item?.AdjustmentId ?? 0;
            return adjustmentId;
        }

        /// <summary>
        /// Returns the number of items, not the highest code. Callers add 1 and step upward until
        /// the code is unique. With codes 1, 2 and 5 the count is 3, so 4 is tried and is free.
        /// With codes 1, 2 and 4, 4 is taken and 5 is used.
        /// </summary>
        private int GetLastAdjustmentItemCode(int periodId, int adjustmentId)
        {
            int countOfAdjustmentItems = _adjustmentItems.Count(p => p.PeriodId == periodId && p.AdjustmentId == adjustmentId);

            return countOfAdjustmentItems;
        }

        /// <summary>
        /// Returns null for an unknown id; callers dereference the result without a check.
        /// </summary>
        private Adjustment GetAdjustment(int adjustmentId)
        {
            Adjustment adjustment = _adjustments.Find(adjustmentId);

            return adjustment;
        }

        /// <summary>
        /// Total is taken from the whole filtered list before sorting and paging, so it counts
        /// every match and not just one page.
        /// </summary>
        public AdjustmentItemPageModel FilterBy(AdjustmentItemFilterModel model)
        {
            var result = GetAdjustmentItems(model);

            #region ShowBalance

            // A NodeId of 0 means no node is selected, so node marking and recomputing the totals
            // are skipped.
            if (model.NodeId != 0)
            {
                SetBaseOfChildTotalCreditorAndDebtor(result, model);
            }

            #endregion

            result.Total = result.List.Count;
            result.List = result.List.OrderBy(model.SortProperty, (int)model.SortDirection)
                .Paging(model.PageNumber, model.PageSize).ToList();

            return result;
        }

        /// <summary>
        /// Reloads every item of the adjustment with ShowAll set and keeps only those whose Id is
        /// in updatedItems. Ids that the procedure does not return are dropped without notice.
        /// Count and totals come from the full page model, not from the kept items.
        /// </summary>
        public void FillResponseModel(AdjustmentItemResponseModel model, List<int> updatedItems, int adjustmentId, CompanyType companyType, int periodId, AmountType amountType, int referencePeriod)
        {
            var pageModel = GetAdjustmentItems(new AdjustmentItemFilterModel
            {
                AdjustmentId = adjustmentId,
                PeriodId = periodId,
                CompanyType = companyType,
                AmountType = amountType,
                ShowAll = true
            });

            var items = pageModel.List.Where(x => updatedItems.Contains(x.Id)).ToList();
            // Descriptions, permission flags and company names are filled only here, not in the
            // FilterBy path.
            if (items.HasItems())
            {
                FillDescription(items, adjustmentId);
                FillCompanyName(items, referencePeriod);
            }

            model.Models.AddRange(items);
            model.LastPriority = GetLastPriority(periodId, adjustmentId);
            model.ItemsCount = pageModel.ItemsCount;
            model.BaseTotalDebtor = pageModel.BaseTotalDebtor;
            model.BaseTotalCreditor = pageModel.BaseTotalCreditor;
        }

        /// <summary>
        /// Mutates the filter model in place before querying, so the caller's model carries the
        /// expanded node and tag ids afterwards.
        /// </summary>
        private AdjustmentItemPageModel GetAdjustmentItems(AdjustmentItemFilterModel model)
        {
            PrepareFilterModel(model);

            var result = GetFilteredAdjustmentItems(model);
            if (result.List.HasItems())
            {
                FillPrefix(result.List, model.PeriodId);
                // The amount type is applied to the rows and separately to the page-level totals;
                // a null amount type means Rial in both places.
                result.List.ApplyAmountType(model.AmountType ?? AmountType.Rial);
            }

            result.ApplyAmountType(model.AmountType ?? AmountType.Rial);
            return result;
        }

        private void PrepareFilterModel(AdjustmentItemFilterModel model)
        {
            #region ConvertCodeFieldsToInt

            model.ExtractCodeSearchConditions();

            #endregion

            #region ConsolidateCompany

            // Runs only when a consolidation company is set and nodes were chosen. The chosen node
            // ids are then replaced by the ids that GetConsolidateNodesDescendnets returns for
            // that company and period.
            if (model.ConsolidationCompany != null && model.ConsolidationCompany != 0 && model.NodeIdList.HasItems())
            {
                var resultNodes = _treeService.GetConsolidateNodesDescendnets(model.NodeIdList,
                    model.PeriodId, model.ConsolidationCompany.Value);
                model.NodeIdList = resultNodes.Select(x => x.Id).ToList();
            }

            #endregion

            #region Tag

            // Tag names are turned into ids in the scope of the current company and company type,
            // because the procedure filters by TagIdList.
            if (model.Tags.HasItems())
            {
                var tagList = _folderService.GetTags(model.Tags, ControllerName.AdjustmentItemController,
                    model.CurrentCompanyId, model.CompanyType);
                model.TagIdList = tagList.Select(x => x.Id).ToList();
            }

            #endregion
        }

        /// <summary>
        /// Only Companies is replaced when null. NodeIdList, ForbiddenCodes, Folders and TagIdList
        /// are projected with Select directly, so they must be non-null when this runs.
        /// </summary>
        private AdjustmentItemPageModel GetFilteredAdjustmentItems(AdjustmentItemFilterModel model)
        {
            if (model.Companies == null)
            {
                model.Companies = new List<int>();
            }

            // Null filters are sent as sentinel values: ids become 0 and StateType and
            // AdjustmentStateType become -1. The procedure returns three sets: item rows, a page
            // summary and the adjustments for selection.
            var (balanceItems, pageModels, adjustments) = _uow.CallProcedure<AdjustmentItemShowModel,
                AdjustmentItemPageModel, AdjustmentSelectItem>(SqlStoreProcedures.SpAdjustmentItemFiltering,
                new SpAdjustmentItemFilteringInput
                {
                    AdjustmentId = model.AdjustmentId,
                    TreeId = model.TreeId ?? 0,
                    UserId = model.UserId,
                    Amount = model.Amount,
                    DisplayType = model.DisplayType.GetValueOrDefault(),
                    JustIneffective = model.JustIneffective,
                    ShowAll = model.ShowAll,
                    CompanyId = model.CompanyId ?? 0,
                    CompanyType = model.CompanyType,
                    NodeId = model.NodeId,
                    SearchKey = model.SimpleSearchKey,
                    PeriodId = model.PeriodId,
                    AccountType = model.AccountType ?? 0,
                    RepeatedValue = model.Repeated,
                    Nodes = model.NodeIdList.Select(a => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel() { Id = a }).ToList(),
                    Companies = model.Companies.Select(a => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel() { Id = a }).ToList(),
                    Code = model.Code,
                    CodeRangeEnd = model.CodeRangeEnd,
                    CodePattern = model.CodePattern,
                    ForbiddenCodes = model.ForbiddenCodes.Select(a => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel() { Id = a }).ToList(),
                    StateType = (int?)model.StateType ?? -1,
                    AdjustmentStateType = (int?)model.AdjustmentStateType ?? -1,
                    AmountType = model.AmountType ?? AmountType.Rial,
                    Folders = model.Folders.Select(a => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel() { Id = a }).ToList(),
                    TagIdList = model.TagIdList.Select(a => new Domino.DataLayer.SqlUserDefinedDataTypes.DbIdListModel() { Id = a }).ToList()
                }, false);

            // The first summary row carries counts and totals; the rows and the adjustment list
            // are attached to it.
            var result = pageModels.FirstOrDefault();
            result.AdjustmentList = adjustments;
            result.List = balanceItems;

            return result;
        }

        /// <summary>
        /// reportVersion receives a period id from the caller. Paths for all nodes are fetched in
        /// one call and then matched to each row by NodeId.
        /// </summary>
        private void FillPrefix(List<AdjustmentItemShowModel> balanceItems, int reportVersion)
        {
            if (!balanceItems.HasItems())
                return;

            var nodeIds = balanceItems.Select(x => x.NodeId).ToList();

            var nodesPath = _treeService.GetPathOfNodes(nodeIds, false, reportVersion);

            balanceItems.ForEach(x =>
            {
                var path = nodesPath.FirstOrDefault(y => y.Id == x.NodeId);
                x.Path = path.Path;
                x.NodeName = path.Name;
                x.NodeCode = path.Code;
            });
        }

        /// <summary>
        /// Creator and last-editor ids are merged and de-duplicated so that users are loaded in one
        /// query.
        /// </summary>
        private void FillDescription(List<AdjustmentItemShowModel> balanceItems, int adjustmentId)
        {
            var adjustment = _adjustments.FirstOrDefault(x => x.Id == adjustmentId);

            var usersId = balanceItems.Select(x => x.CreatedByUserId).Distinct().ToList();
            usersId.AddRange(balanceItems.Select(x => x.LastEditor));
            usersId = usersId.Distinct().ToList();
            var users = _users.Where(x => usersId.Contains(x.Id)).ToList();
            balanceItems.ForEach(x =>
            {
                x.AdjustmentName = adjustment?.Title;
                x.CreatedByUser = users.FirstOrDefault(y => y.Id == x.CreatedByUserId)?.FullName;
                // An item is editable only if the adjustment is enabled, unconfirmed (None), and
                // effective, and the item itself is enabled and effective. StateTypeEditable drops
                // the item's own state check so a disabled item can be switched back on. Removable
                // depends only on the confirmation state.
                x.Editable = adjustment.StateType == StateType.Enable
                && adjustment.ConfirmationState == ConfirmationState.None
                && !adjustment.Ineffective && x.StateType == StateType.Enable && !x.Ineffective;
                x.Removable = adjustment.ConfirmationState == ConfirmationState.None;
                x.StateTypeEditable = adjustment.StateType == StateType.Enable
                && adjustment.ConfirmationState == ConfirmationState.None
                && !adjustment.Ineffective && !x.Ineffective;

                // A blank LastEditor gives an empty name and skips the user lookup.
                x.LastEditorName = string.IsNullOrWhiteSpace(x.LastEditor) ? string.Empty : users.FirstOrDefault(y => y.Id == x.LastEditor)?.FullName;
            });
        }

        /// <summary>
        /// parentId receives the reference period. Items without a company, or with a company the
        /// service does not return, keep their CompanyName unchanged.
        /// </summary>
        private void FillCompanyName(List<AdjustmentItemShowModel> balanceItems, int parentId)
        {
            var companyList = balanceItems.Where(a => a.CompanyId.HasValue).Select(x => x.CompanyId.Value).Distinct().ToList();
            var companies = _companyService.GetByIdList<SelectItem>(companyList, parentId);

            foreach (var item in balanceItems)
            {
                var company = companies.FirstOrDefault(a => a.Value == item.CompanyId);
                if (company != null)
                {
                    item.CompanyName = company.Text;
                }
            }
        }

        /// <summary>
        /// The node's descendant ids plus the node itself decide IsForNode for every row. Only when
        /// ShowAll is false is the list narrowed to those rows and the totals recomputed by parsing
        /// the string amounts; for example, creditors "100" and "50" give 150. With ShowAll true,
        /// the procedure's totals stay.
        /// </summary>
        private void SetBaseOfChildTotalCreditorAndDebtor(AdjustmentItemPageModel balanceData, AdjustmentItemFilterModel model)
        {
            var childsList = _treeService.GetNodeDescendentIdList(model.NodeId, model.PeriodId, true);
            childsList.Add(model.NodeId);

            foreach (var item in balanceData.List)
            {
                item.IsForNode = childsList.Contains(item.NodeId);
            }
            // حتما لازم است که اینجا لیست فیلتر شده شود و اگر این کار را انجام ندهیم موجودی حساب ها در حالتی که تفغیک فعال است مقداری اشتباه می شود.
            if (model.ShowAll == false)
            {
                balanceData.List = balanceData.List.Where(a => a.IsForNode).ToList();
                balanceData.BaseTotalCreditor = balanceData.List?.Sum(a => decimal.Parse(a.Creditor)) ?? 0;
                balanceData.BaseTotalDebtor = balanceData.List?.Sum(a => decimal.Parse(a.Debtor)) ?? 0;
            }
        }

        /// <summary>
        /// Code 0 always counts as unique. Id 0 marks a new item, so no row is excluded. For an
        /// existing item its own row is excluded, so item 7 keeping code 3 passes. The scope is one
        /// adjustment in one period.
        /// </summary>
        public bool IsAdjustmentItemCodeUnique(int periodId, int id, int adjustmentId, int value)
        {
            if (value == 0)
                return true;

            if (id == 0)
                return !_adjustmentItems.Any(x =>
                        x.PeriodId == periodId &&
                        x.AdjustmentId == adjustmentId &&
                        x.Code == value);

            return !_adjustmentItems.Any(x =>
                    x.PeriodId == periodId &&
                    x.AdjustmentId == adjustmentId &&
                    x.Code == value &&
                    x.Id != id);
        }
        #endregion

        #region Validation

        #region Create

        /// <summary>
        /// Returns at the first failure with a single error, in this order: editable adjustment,
        /// unique code, type-specific rules. Only when all of these pass is the fluent validator's
        /// list returned. ValidateByItemType may also clear model.CompanyId.
        /// </summary>
        public List<ErrorMessage> ValidateModelBeforeCreate(AdjustmentItemAddModel model, Adjustment adjustment)
        {
            var errors = new List<ErrorMessage>();

            var adjustmentError = IsAdjustmentEditable(model.AdjustmentId, adjustment);
            if (adjustmentError != null)
            {
                errors.Add(adjustmentError);
                return errors;
            }

            if (model.Code.HasValue && !IsAdjustmentItemCodeUnique(model.PeriodId, 0, model.AdjustmentId, model.Code.Value))
            {
                errors.Add(new ErrorMessage(ErrorCodes.RepetitiveAdjustmentItemCode));
                return errors;
            }

            var itemTypeError = ValidateByItemType(model);
            if (itemTypeError != null)
            {
                errors.Add(itemTypeError);
                return errors;
            }

            errors = _validationService.Validate(model);
            return errors;
        }

        /// <summary>
        /// Blocks changes when the adjustment is confirmed (Open), disabled or ineffective. When no
        /// adjustment is passed it is loaded by id and must exist.
        /// </summary>
        private ErrorMessage IsAdjustmentEditable(int adjustmentId, Adjustment adjustment = null)
        {
            adjustment = adjustment ?? _adjustments.Find(adjustmentId);

            if (adjustment.ConfirmationState == ConfirmationState.Open || adjustment.StateType == StateType.Disable || adjustment.Ineffective)
                return new ErrorMessage(ErrorCodes.AdjustmentItemsCantChange);

            return null;
        }

        /// <summary>
        /// Manual and percentage items have no type-specific checks. Besides validating, this
        /// method changes the model: a balance item outside Intraday loses its CompanyId before the
        /// uniqueness check.
        /// </summary>
        private ErrorMessage ValidateByItemType(AdjustmentItemAddModel model)
        {
            switch (model.AdjustmentItemType)
            {
                case AdjustmentItemType.AutoItem:
                    var formulaError = ValidateAutoItemFormula(model);
                    if (formulaError != null)
                        return formulaError;
                    break;
                case AdjustmentItemType.BalanceAdjustment:
                    // Without a company the uniqueness check ignores CompanyId, so outside
                    // Intraday one balance item per node is allowed across all companies.
                    model.CompanyId = model.CompanyType != CompanyType.Intraday ? null : model.CompanyId;
                    var balanceError = IsBalanceAdjustmentItemUniqueOnNode(model.Id, model.PeriodId, model.NodeId, model.CompanyId);
                    if (balanceError != null)
                        return balanceError;
                    break;
                case AdjustmentItemType.VarianceItem:
                    var varianceError = IsVarianceItemUniqueInAdjustment(model.Id, model.AdjustmentId);
                    if (varianceError != null)
                        return varianceError;
                    break;
            }

            return null;
        }

        /// <summary>
        /// Codes in the formula are looked up as nodes of the period. Only the first invalid code
        /// is reported, under the property name "Formula".
        /// </summary>
        private ErrorMessage ValidateAutoItemFormula(AdjustmentItemAddModel model)
        {
            var nodes = _treeService.GetNodesByCodeList(model.ExtractFormulaCodes(model.CompanyType), model.PeriodId);
            model = model.PrepareNodeFormulaToSave(nodes, model.CompanyType);
            if (!model.InvalidCodes.HasItems())
                return null;

            string invalidCode = model.InvalidCodes.FirstOrDefault();
            return new ErrorMessage
            {
                Code = ErrorCodes.NodeWithRequestedCodeIsNotExisted,
                PropertyName = "Formula",
                KeyValues = new List<KeyValuePair>() { new KeyValuePair { Key = Fields.TitleFieldName, Value = invalidCode } }
            };
        }

        /// <summary>
        /// The scope is period and node across all adjustments, not one. With a company, only items
        /// of that same company conflict; without one, any balance item on the node does. A nonzero
        /// id excludes the item being edited.
        /// </summary>
        private ErrorMessage IsBalanceAdjustmentItemUniqueOnNode(int id, int periodId, int nodeId, int? companyId)
        {
            bool exists;
            if (companyId.HasValue)
            {
                if (id != 0)
                    exists = _adjustmentItems.Any(x =>
                        x.PeriodId == periodId &&
                        x.NodeId == nodeId &&
                        x.CompanyId == companyId &&
                        (int)x.AdjustmentItemType == (int)AdjustmentItemType.BalanceAdjustment &&
                        x.Id != id);
                else
                    exists = _adjustmentItems.Any(x =>
                        x.PeriodId == periodId &&
                        x.NodeId == nodeId &&
                        x.CompanyId == companyId &&
                        (int)x.AdjustmentItemType == (int)AdjustmentItemType.BalanceAdjustment);
            }
            else
            {
                if (id != 0)
                    exists = _adjustmentItems.Any(x =>
                        x.PeriodId == periodId &&
                        x.NodeId == nodeId &&
                        (int)x.AdjustmentItemType == (int)AdjustmentItemType.BalanceAdjustment &&
                        x.Id != id);
                else
                    exists = _adjustmentItems.Any(x =>
                        x.PeriodId == periodId &&
                        x.NodeId == nodeId &&
                        (int)x.AdjustmentItemType == (int)AdjustmentItemType.BalanceAdjustment);
            }

            if (!exists)
                return null;

            return new ErrorMessage(ErrorCodes.ThereIsAlreadyOneBalanceAdjustmentItemOnNode);
        }

        /// <summary>
        /// The check has no period filter, so a variance item in any period of the adjustment
        /// counts.
        /// </summary>
        private ErrorMessage IsVarianceItemUniqueInAdjustment(int id, int adjustmentId)
        {
            bool exists;
            if (id != 0)
                exists = _adjustmentItems.Any(x =>
                    x.AdjustmentId == adjustmentId &&
                    (int)x.AdjustmentItemType == (int)AdjustmentItemType.VarianceItem &&
                    x.Id != id);
            else
                exists = _adjustmentItems.Any(x =>
                    x.AdjustmentId == adjustmentId &&
                    (int)x.AdjustmentItemType == (int)AdjustmentItemType.VarianceItem);

            if (!exists)
                return null;

            return new ErrorMessage(ErrorCodes.ThereIsAlreadyOneVarianceAdjustmentItemInAdjustment);
        }

        /// <summary>
        /// The item takes BalanceSheetId and TimeCreated from the adjustment and CurrencyType from
        /// the node. Priority 0 becomes last plus one, for example 4 becomes 5. A null Code is
        /// generated from the item count and raised until unique. Amounts are set last.
        /// </summary>
        public void PrepareModelBeforeCreateItem(AdjustmentItemAddModel model, Adjustment adjustment = null)
        {
            adjustment = adjustment ?? _adjustments.Find(model.AdjustmentId);
            var node = _treeService.GetNode(model.NodeId, model.PeriodId);
            model.BalanceSheetId = adjustment.BalanceSheetId;
            model.TimeCreated = adjustment.TimeCreated;
            model.CurrencyType = node.CurrencyType;

            if (model.Priority == 0)
                model.Priority = GetLastPriority(model.PeriodId, model.AdjustmentId) + 1;

            if (model.Code == null)
            {
                model.Code = GetLastAdjustmentItemCode(model.PeriodId, model.AdjustmentId) + 1;
                while (!IsAdjustmentItemCodeUnique(model.PeriodId, model.Id, model.AdjustmentId, model.Code.Value))
                {
                    model.Code = model.Code + 1;
                }
            }
            SetItemAmount(model, adjustment);
        }

        /// <summary>
        /// Manual and percentage items compute from their own inputs. Auto items evaluate their
        /// formula, and variance and balance items also overwrite AccountType. Any other type is
        /// left unchanged.
        /// </summary>
        private void SetItemAmount(AdjustmentItemAddModel model, Adjustment adjustment)
        {
            var node = _treeService.GetNode(model.NodeId, model.PeriodId);
            switch (model.AdjustmentItemType)
            {
                case AdjustmentItemType.ManualItem:
                case AdjustmentItemType.PercentageItem:
                    model.SetAmount();
                    return;
                case AdjustmentItemType.AutoItem:
                    var accountType = node.AccountType;
                    // The mapped entity is used only to build the requirements for the formula; it
                    // is not added to the set.
                    var adjustmentItem = _mapper.Map<AdjustmentItem>(model);
                    decimal autoValue = _treeService.CalculateAutoAdjustmentItemValue(
                        _treeService.GetRequirements(0, model.CompanyType, model.ReferencePeriod, adjustmentItem), model.PeriodId, accountType);
                    model.SetAmount(autoValue);
                    return;
                case AdjustmentItemType.VarianceItem:
                    var variance = GetVarianceAmount(model.AdjustmentId);
                    model.AccountType = variance.Item2;
                    model.SetAmount(variance.Item1);
                    return;
                case AdjustmentItemType.BalanceAdjustment:
                    var balance = GetBalanceAdjustmentAmount(model, adjustment.TreeType);
                    model.AccountType = balance.Item2;
                    model.SetAmount(balance.Item1);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Sums creditor amounts of creditor-type items and debtor amounts of debtor-type items,
        /// skipping variance items, in all periods of the adjustment. Creditor 500 and debtor 300
        /// give 200 on the Debtor side. Creditor 100 and debtor 250 give 150 on the Creditor side.
        /// Zero gives 0 Debtor.
        /// </summary>
        private Tuple<decimal, AccountType> GetVarianceAmount(int adjustmentId)
        {
            var amounts = _adjustmentItems
                .Where(x => x.AdjustmentId == adjustmentId && (int)x.AdjustmentItemType != (int)AdjustmentItemType.VarianceItem)
                .Select(x => new { x.AccountType, x.Creditor, x.Debtor })
                .ToList();

            decimal creditorSum = amounts.Where(x => x.AccountType == AccountType.Creditor).Sum(x => x.Creditor);
            decimal debtorSum = amounts.Where(x => x.AccountType == AccountType.Debtor).Sum(x => x.Debtor);
            decimal difference = creditorSum - debtorSum;

            if (difference == decimal.Zero)
                return new Tuple<decimal, AccountType>(decimal.Zero, AccountType.Debtor);

            if (!(difference > decimal.Zero))
                return new Tuple<decimal, AccountType>(Math.Abs(difference), AccountType.Creditor);

            return new Tuple<decimal, AccountType>(difference, AccountType.Debtor);
        }

        /// <summary>
        /// For an existing item its current net amount is removed from the leaf balance so the item
        /// does not count itself. Example: a creditor leaf with balance 1000 and a stored item of
        /// Creditor 200, Debtor 0 gives 800. That is positive, so it is booked on the opposite
        /// side, Debtor. A negative balance keeps the leaf's side and its sign.
        /// </summary>
        private Tuple<decimal, AccountType> GetBalanceAdjustmentAmount(AdjustmentItemAddModel model, TreeType treeType)
        {
            var leafData = GetNodeAmountForAdjustmentItem(new LeafMappingFilterModel
            {
                PeriodId = model.PeriodId,
                TreeId = model.TreeId,
                NodeId = model.NodeId,
                CompanyId = model.CompanyId.GetValueOrDefault(),
                CompanyType = model.CompanyType,
                TreeType = treeType,
                GroupId = model.GroupId
            });

            decimal balance = decimal.Parse(leafData.Balance);
            if (model.Id > 0)
            {
                decimal currentAmount = leafData.AccountType == AccountType.Creditor
                    ? decimal.Parse(model.Creditor) - decimal.Parse(model.Debtor)
                    : decimal.Parse(model.Debtor) - decimal.Parse(model.Creditor);
                balance -= currentAmount;
            }

            if (balance == decimal.Zero)
                return new Tuple<decimal, AccountType>(balance, AccountType.Debtor);

            AccountType accountType = balance > decimal.Zero
                ? (leafData.AccountType == AccountType.Creditor ? AccountType.Debtor : AccountType.Creditor)
                : leafData.AccountType;
            return new Tuple<decimal, AccountType>(balance, accountType);
        }

        /// <summary>
        /// Balance-sheet trees read the leaf balance from the balance report; every other tree type
        /// reads the cash-flow node value.
        /// </summary>
        public LeafMappingDataModel GetNodeAmountForAdjustmentItem(LeafMappingFilterModel model)
        {
            if (model.TreeType != TreeType.BalanceSheet)
                return _treeService.GetCashFlowNodeValue(model.TreeId, model.NodeId, model.PeriodId);

            return _balanceReportService.BalanceResultForLeaf(model);
        }

        /// <summary>
        /// State is always set to Enable, and the auto record is attached only for auto items. The
        /// returned Id is the one the entity holds after the asynchronous commit.
        /// </summary>
        public async Task<int> CreateItemAsync(AdjustmentItemAddModel model)
        {
            AdjustmentItem adjustmentItem = _mapper.Map<AdjustmentItem>(model);
            adjustmentItem.StateType = StateType.Enable;
            adjustmentItem.AdjustmentAutoItem = model.AdjustmentItemType == AdjustmentItemType.AutoItem ? _mapper.Map<AdjustmentAutoItem>(model.AdjustmentAutoItem) : null;
            _adjustmentItems.Add(adjustmentItem);
            await _uow.CommitAsync();

            return adjustmentItem.Id;
        }

        #endregion

        #region Update

        /// <summary>
        /// Follows the create checks in order but also requires the item itself to be editable, and
        /// excludes the item's own id from the code check. A missing code gives only a warning and
        /// validation continues.
        /// </summary>
        public CommonResponse ValidateModelBeforeUpdate(AdjustmentItemViewModel model, Adjustment adjustment, AdjustmentItem adjustmentItem)
        {
            var response = new CommonResponse();

            var adjustmentError = IsAdjustmentEditable(model.AdjustmentId, adjustment);
            if (adjustmentError != null)
            {
                response.Errors.Add(adjustmentError);
                return response;
            }

            var itemError = IsItemEditable(model.Id, adjustmentItem);
            if (itemError != null)
            {
                response.Errors.Add(itemError);
                return response;
            }

            if (model.Code.HasValue && !IsAdjustmentItemCodeUnique(model.PeriodId, model.Id, model.AdjustmentId, model.Code.Value))
            {
                response.Errors.Add(new ErrorMessage(ErrorCodes.RepetitiveAdjustmentItemCode));
                return response;
            }

            // A missing code is only a warning because PrepareModelBeforeUpdate restores the
            // stored code or generates one.
            if (!model.Code.HasValue)
                response.Warnings.Add(new ErrorMessage(ErrorCodes.UnableToDeleteAdjustmentItemCode));

            var itemTypeError = ValidateByItemType(model);
            if (itemTypeError != null)
            {
                response.Errors.Add(itemTypeError);
                return response;
            }

            // Errors is replaced by the validator's list, while any warning added above stays in
            // Warnings.
            response.Errors = _validationService.Validate(model);
            return response;
        }

        /// <summary>
        /// Only the item's own state and effectiveness are checked; the confirmation state is
        /// checked through IsAdjustmentEditable.
        /// </summary>
        private ErrorMessage IsItemEditable(int id, AdjustmentItem adjustmentItem = null)
        {
            adjustmentItem = adjustmentItem ?? _adjustmentItems.Find(id);
            if (adjustmentItem.StateType == StateType.Disable || adjustmentItem.Ineffective)
                return new ErrorMessage(ErrorCodes.AdjustmentItemsCantChange);

            return null;
        }

        /// <summary>
        /// Unlike create, priority and currency are not touched here.
        /// </summary>
        public void PrepareModelBeforeUpdate(AdjustmentItemViewModel model, AdjustmentItem originalItem, Adjustment adjustment)
        {
            model.BalanceSheetId = adjustment.BalanceSheetId;
            model.TimeCreated = adjustment.TimeCreated;

            // User-entered amounts of a balance item are replaced by the stored ones, so
            // GetBalanceAdjustmentAmount subtracts exactly what is saved for the item.
            if (model.AdjustmentItemType == AdjustmentItemType.BalanceAdjustment)
            {
                model.Creditor = originalItem.Creditor.ToString();
                model.Debtor = originalItem.Debtor.ToString();
            }

            if (model.CompanyType == CompanyType.Subsidiary)
                model.CompanyId = null;

            // A cleared code falls back to the stored one. A new code is generated only when
            // neither the model nor the stored item has one.
            if (originalItem.Code != null && model.Code == null)
                model.Code = originalItem.Code.Value;
            if (originalItem.Code == null && model.Code == null)
            {
                model.Code = GetLastAdjustmentItemCode(model.PeriodId, model.AdjustmentId) + 1;
                while (!IsAdjustmentItemCodeUnique(model.PeriodId, model.Id, model.AdjustmentId, model.Code.Value))
                {
                    model.Code = model.Code + 1;
                }
            }
            SetItemAmount(model, adjustment);
        }

        /// <summary>
        /// Creditor and Debtor must be strings that decimal.Parse accepts under the current
        /// culture, or parsing throws. CompanyId is kept only for Intraday. The changes are marked
        /// and committed synchronously.
        /// </summary>
        public void UpdateItem(AdjustmentItemViewModel model, AdjustmentItem adjustmentItem = null)
        {
            adjustmentItem = adjustmentItem ?? _adjustmentItems.Find(model.Id);
            adjustmentItem.NodeId = model.NodeId;
            adjustmentItem.Description = model.Description;
            adjustmentItem.Code = model.Code;
            adjustmentItem.AccountType = model.AccountType;
            adjustmentItem.Priority = model.Priority;
            adjustmentItem.Creditor = decimal.Parse(model.Creditor);
            adjustmentItem.Debtor = decimal.Parse(model.Debtor);
            adjustmentItem.CompanyId = model.CompanyType != CompanyType.Intraday ? null : model.CompanyId;
            adjustmentItem.LastEditor = model.LastEditor;
            adjustmentItem.LastEditTime = model.LastEditTime;
            adjustmentItem.Priority = model.Priority;
            adjustmentItem.UpdateFormulas(model.AdjustmentAutoItem);

            _uow.MarkAsChanged(adjustmentItem);
            _uow.Commit();
        }

        #endregion

        #region Delete

        /// <summary>
        /// Only the Open confirmation state blocks deletion; disabled or ineffective adjustments
        /// still allow it.
        /// </summary>
        public ErrorMessage IsAdjustmentOpenToDeleteItems(Adjustment adjustment)
        {
            if (adjustment.ConfirmationState == ConfirmationState.Open)
                return new ErrorMessage(ErrorCodes.AdjustmentItemsCantBeDeleted);

            return null;
        }

        /// <summary>
        /// The auto record is loaded with the item so both are in the context when it is removed.
        /// Priorities of the remaining items are handled by RearrangePrioritiesAfterDeleteAsync,
        /// not here.
        /// </summary>
        public void DeleteItem(int id)
        {
            var adjustmentItem = _adjustmentItems.Include(x => x.AdjustmentAutoItem).FirstOrDefault(a => a.Id == id);
            _adjustmentItems.Remove(adjustmentItem);

            _uow.Commit();
        }

        #endregion

        #region Change state

        /// <summary>
        /// Checks run in order: a disabled adjustment, an ineffective adjustment, a confirmed
        /// adjustment, an ineffective item, and then, only when enabling, duplicate balance items.
        /// Each error names the first offender. An empty item list passes once the adjustment
        /// checks pass.
        /// </summary>
        public ErrorMessage IsChangeAdjustmentItemStateTypePossible(
            List<AdjustmentItem> adjustmentItems, List<Adjustment> adjustments, StateType newStateType, int periodId, CompanyType companyType)
        {
            if (adjustments.Any(a => a.StateType == StateType.Disable))
            {
                return new ErrorMessage(ErrorCodes.UnableToEditStateDueToDisabledAdjustment)
                {
                    KeyValues = new List<KeyValuePair>()
                        { new KeyValuePair { Key = Fields.TitlesFieldName, Value = adjustments.FirstOrDefault(a => a.StateType == StateType.Disable)?.Title } }
                };
            }
            if (adjustments.Any(a => a.Ineffective == true))
            {
                return new ErrorMessage(ErrorCodes.UnableToEditStateDueToIneffectiveAdjustment)
                {
                    KeyValues = new List<KeyValuePair>() { new KeyValuePair { Key = Fields.TitlesFieldName, Value = adjustments.FirstOrDefault(a => a.Ineffective)?.Title } }
                };
            }
            if (adjustments.Any(a => a.ConfirmationState == ConfirmationState.Open))
            {
                return new ErrorMessage(ErrorCodes.UnableToEditStateDueToConfirmedAdjustment)
                {
                    KeyValues = new List<KeyValuePair>() { new KeyValuePair { Key = Fields.TitlesFieldName, Value = adjustments.FirstOrDefault(a => a.ConfirmationState == ConfirmationState.Open)?.Title } }
                };
            }
            if (!adjustmentItems.HasItems())
                return null;
            if (adjustmentItems.Any(x => x.Ineffective))
            {
                var ineffectiveItem = adjustmentItems.FirstOrDefault(x => x.Ineffective);
                return new ErrorMessage(ErrorCodes.UnableTocChangeStateTypeDueToIneffectiveItem)
                {
                    KeyValues = new List<KeyValuePair>() { new KeyValuePair { Key = Fields.TitleFieldName, Value = $"آیتم تعدیلاتی با کد {ineffectiveItem.Priority}" } }
                };
            }
            // Only enabling can create two active balance items on one node, so disabling skips
            // the duplicate check.
            if (newStateType == StateType.Enable)
            {
                if (adjustmentItems.Any(x => x.AdjustmentItemType == AdjustmentItemType.BalanceAdjustment))
                {
                    var result = CheckDuplicateAdjustmentItem(adjustmentItems, adjustments, periodId, companyType);
                    if (result != null)
                        return result;
                }
            }
            return null;
        }

        /// <summary>
        /// All balance items of the period are compared, whatever their state and including those
        /// in the same batch. Intraday conflicts need the same node and company; Subsidiary
        /// conflicts need only the same node. Other company types are not checked. The loop stops
        /// at the first duplicate.
        /// </summary>
        private ErrorMessage CheckDuplicateAdjustmentItem(List<AdjustmentItem> balanceItems,
              List<Adjustment> adjustments, int periodId, CompanyType companyType)
        {
            AdjustmentItem duplicateItem = null;
            AdjustmentItem conflictedItem = null;
            List<AdjustmentItem> allBalanceItems = GetBalanceAdjustmentItems(periodId);

            //فقط برای آیتم های موجودیت
            foreach (var item in balanceItems
                .Where(a => a.AdjustmentItemType == AdjustmentItemType.BalanceAdjustment).ToList())
            {
                switch (companyType)
                {
                    case CompanyType.Intraday:
                        if (allBalanceItems.Any(a => a.NodeId == item.NodeId && a.CompanyId == item.CompanyId && a.Id != item.Id))
                        {
                            duplicateItem = item;
                            conflictedItem = allBalanceItems.FirstOrDefault(a => a.NodeId == item.NodeId && a.CompanyId == item.CompanyId && a.Id != item.Id);
                        }
                        break;
                    case CompanyType.Subsidiary:
                        if (allBalanceItems.Any(a => a.NodeId == item.NodeId && a.Id != item.Id))
                        {
                            duplicateItem = item;
                            conflictedItem = allBalanceItems.FirstOrDefault(a => a.NodeId == item.NodeId && a.Id != item.Id);
                        }
                        break;
                }
                if (duplicateItem != null)
                    break;
            }

            if (duplicateItem == null)
                return null;

            // The duplicate's adjustment must be in the list passed in. The conflicting item may
            // belong to any adjustment, so its adjustment is loaded by id.
            string duplicateAdjustmentTitle = adjustments.FirstOrDefault(a => a.Id == duplicateItem.AdjustmentId).Title;

            string conflictedItemAdjustmentTitle = GetAdjustment(conflictedItem.AdjustmentId).Title;

            return new ErrorMessage(ErrorCodes.UnableToChangeStateTypeOfBalanceItem)
            {
                KeyValues = new List<KeyValuePair>()
                {
                    new KeyValuePair { Key = Fields.TitleFieldName, Value = $"آیتم تعدیلاتی با کد {duplicateItem.Priority}" },
                    new KeyValuePair { Key = Fields.TitleFieldName2, Value = duplicateAdjustmentTitle },
                    new KeyValuePair { Key = Fields.TitlesFieldName, Value = conflictedItemAdjustmentTitle }
                }
            };
        }

        /// <summary>
        /// Returns the ids of every item passed in, whether or not its state actually differed. All
        /// changes are saved in one commit.
        /// </summary>
        public List<int> ChangeAdjustmentItemsStateType(List<AdjustmentItem> adjustmentItems, StateType newState)
        {
            if (!adjustmentItems.HasItems())
                return new List<int>();

            List<int> changedItemsId = adjustmentItems.Select(x => x.Id).ToList();
            foreach (var item in adjustmentItems)
            {
                item.StateType = newState;
                _uow.MarkAsChanged(item);
            }

            _uow.Commit();
            return changedItemsId;
        }

        #endregion

        #endregion

        #region Priorities

        public int GetLastPriority(int periodId, int adjustmentId)
        {
            var adjustmentItems = GetAdjustmentItemsQuery(periodId, adjustmentId);
            return GetLastPriority(adjustmentItems);
        }
        /// <summary>
        /// Runs the base helper over this adjustment's items in the period and returns only the Ids
        /// of the entries the helper returns.
        /// </summary>
        public List<int> RearrangePrioritiesBeforeCreate(int periodId, int adjustmentId, int priority)
        {
            var adjustmentItems = _adjustmentItems.Where(p => p.PeriodId == periodId && p.AdjustmentId == adjustmentId);
            return DecreasePriorityIfFoundRepetitivePriority<AdjustmentItem, AdjustmentItemViewModel>(adjustmentItems, priority, 23).Select(a => a.Id).ToList();
        }

        /// <summary>
        /// The same scope as above, passing both old and new priority so the helper can shift the
        /// items in between.
        /// </summary>
        public async Task<List<int>> RearrangePrioritiesBeforeUpdateAsync(
            int periodId, int adjustmentId, int oldPriority, int newPriority)
        {
            var adjustmentItems = GetAdjustmentItemsQuery(periodId, adjustmentId);
            return (await ChangePriorityAsync<AdjustmentItem, AdjustmentItemViewModel>(adjustmentItems, oldPriority, newPriority, 23)).Select(a => a.Id).ToList();
        }

        public bool IsRepeatedPriorityExist(int periodId, int adjustmentId)
        {
            var adjustmentItems = GetAdjustmentItemsQuery(periodId, adjustmentId);
            return adjustmentItems.IsRepeatedPriorityExist();
        }

        /// <summary>
        /// ResetPrioritiesAsync already returns ids here, so no projection is needed.
        /// </summary>
        public async Task<List<int>> ResetPrioritiesAsync(int periodId, int adjustmentId)
        {
            var adjustmentItems = GetAdjustmentItemsQuery(periodId, adjustmentId);
            return (await ResetPrioritiesAsync<AdjustmentItem>(adjustmentItems, null)).ToList();
        }

        public async Task<List<int>> RearrangePrioritiesAfterDeleteAsync(int periodId, int adjustmentId, int targetPriority)
        {
            var balanceItems = GetAdjustmentItemsQuery(periodId, adjustmentId);
            return (await IncreasePriorityAfterDeleteAsync<AdjustmentItem, AdjustmentItemViewModel>(balanceItems, targetPriority, 24)).Select(a => a.Id).ToList();
        }

        /// <summary>
        /// Converts the request, finds the item's adjustment in the period and moves the item one
        /// step in the given direction. FillResponseModel then reloads the affected items with
        /// amount type and reference period. InputData is set afterwards so the caller gets the
        /// converted input.
        /// </summary>
        public AdjustmentItemResponseModel IncreaseOrDecreasePriority(ChangePriorityModel model)
        {
            var result = new AdjustmentItemResponseModel();
            var fiscalChangePriorityModel = model.GetChangePriorityFiscalModel();
            var adjustmentId = GetAdjustmentIdOfItem(model.PeriodId, fiscalChangePriorityModel.Id);
            GetEntityName(fiscalChangePriorityModel.Id);

            var balanaceItems = _adjustmentItems.Where(x => x.PeriodId == model.PeriodId && x.AdjustmentId == adjustmentId);

            var changedPriorityBalanceItems = IncreaseOrDecreasePriority<AdjustmentItem, AdjustmentItemViewModel>(balanaceItems, fiscalChangePriorityModel.Id, fiscalChangePriorityModel.Direction)
                .Models.Select(x => x.Id).ToList();
            FillResponseModel(result, changedPriorityBalanceItems, adjustmentId, model.CompanyType,
                model.PeriodId, fiscalChangePriorityModel.AmountType, model.ReferencePeriodId);
            model.InputData = fiscalChangePriorityModel;
            return result;
        }

        /// <summary>
        /// Scoped like the other priority queries to one adjustment within one period.
        /// </summary>
        public bool IsLowerPriorityExist(int periodId, int adjustmentId, int targetPriority)
        {
            var balanceItems = GetAdjustmentItemsQuery(periodId, adjustmentId);
            return balanceItems.IsLowerPriorityExist(targetPriority);
        }

        #endregion
    }
}
