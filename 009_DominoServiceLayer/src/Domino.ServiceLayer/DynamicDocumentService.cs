using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using AutoMapper;
using Domino.ActionLogger;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Enums = Domino.CommonResource.Enums;
using Domino.DataLayer.Contracts;
using Domino.DomainClasses;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.FileIO;
using MongoDB.Bson;
using MongoDB.Driver;
using Domino.ViewModels;
using Domino.CommonResource;
using Domino.Utility;
using System.IO;
using MongoDB.Driver.Linq;
using System.IO.Compression;
using Newtonsoft.Json;
using Domino.FileStorage;
using ExcelDataReader;

namespace Domino.ServiceLayer
{
    public partial class DynamicDocumentService : BaseMongoStoredService, IDynamicDocumentService
    {
        #region Constructor

        private readonly INoSqlContext noSqlContext;
        private readonly IDbSet<Period> periodSet;
        protected readonly IUnitOfWork UnitOfWork;
        private readonly IFluentValidationService validationService;
        private readonly IDynamicTableService tableService;
        private readonly ITreeService treeService;
        private readonly IConditionTranslator conditionTranslator;
        private readonly IMappingService mappingService;
        private readonly IFolderService folderService;

        public DynamicDocumentService(IMapper mapper,
            IFluentValidationService validationService,
            IUnitOfWork uow,
            IDynamicTableService tableService,
            ITreeService treeService,
            IConditionTranslator conditionTranslator,
            IMappingService mappingService,
            INoSqlContext context,
            IFolderService folderService) : base(mapper)
        {
            this.validationService = validationService;
            this.tableService = tableService;
            this.treeService = treeService;
            this.conditionTranslator = conditionTranslator;
            this.mappingService = mappingService;
            this.noSqlContext = context;
            this.folderService = folderService;
            this.UnitOfWork = uow;
            // UnitOfWork has to be assigned before this line, because the Period set is taken from
            // it once and reused for the life of the service.
            this.periodSet = UnitOfWork.Set<Period>();

        }


        #endregion
        /// <summary>
        /// Returns null for a valid aggregation and an error carrying the aggregation error code
        /// otherwise.
        /// </summary>
        private ErrorMessage IsConditionAggregtationValid(string condition)
        {
            var aggregtation = conditionTranslator.GetAggregationPhrase(condition);
            if (conditionTranslator.IsValidAggregation(aggregtation))
            {
                return null;
            }

            return new ErrorMessage { Code = ErrorCodes.DocumentConditionAggregationNotCorrect };
        }
        /// <summary>
        /// Returns the first error found, with the source condition checked before the expense
        /// condition. Returns null when both pass.
        /// </summary>
        private ErrorMessage IsValid(ApportionmentDocumentProperties model, int categoryId, int periodId)
        {
            // The source scheme is loaded even when the source condition is empty, because the
            // expense check below also needs its fields.
            var sourceTableScheme = tableService.FindScheme(model.SourceTableId, categoryId, periodId);

            if (!string.IsNullOrEmpty(model.SourceTableCondition))
            {
                // The aggregation check runs only when the expression itself is valid, because ??
                // stops at the first error.
                var errorMessage = this.conditionTranslator.IsValidExpression(model.SourceTableCondition, sourceTableScheme.Fields) ??
                   this.IsConditionAggregtationValid(model.SourceTableCondition);
                if (errorMessage != null)
                {
                    // Adds the module name and the specific failing property, so the caller can
                    // tell which condition was rejected.
                    errorMessage.KeyValues.Add(new KeyValuePair { Key = ResourceManager.GetElementString(MessageResource.ModuleNames, Enums.Modules.DynamicTable.ToString()), Value = ResourceManager.GetElementString(MessageResource.Errors, ErrorCodes.DocumentPropertyDesign_SourceTableConditionNotCorrect) });
                    return errorMessage;
                }
            }

            // The expense condition is checked only when both the table id and the condition are
            // set.
            if (!string.IsNullOrEmpty(model.ExpenseCenterTableId) && !string.IsNullOrEmpty(model.ExpenseCenterTableCondition))
            {
                var expenseTableScheme = tableService.FindScheme(model.ExpenseCenterTableId, categoryId, periodId);
                // The expense condition is validated against both schemes, so it may refer to
                // source-table fields as well as its own.
                var errorMessage =
                    this.conditionTranslator.IsValidExpression(model.ExpenseCenterTableCondition, expenseTableScheme.Fields, sourceTableScheme.Fields) ??
                    this.IsConditionAggregtationValid(model.ExpenseCenterTableCondition);
                if (errorMessage != null)
                {
                    errorMessage.KeyValues.Add(new KeyValuePair { Key = ResourceManager.GetElementString(MessageResource.ModuleNames, Enums.Modules.DynamicTable.ToString()), Value = ResourceManager.GetElementString(MessageResource.Errors, ErrorCodes.DocumentPropertyDesign_ExpenseCenterTableConditionNotCorrect) });
                    return errorMessage;
                }
            }

            return null;
        }

        private void FillViewModels(List<DynamicDocumentViewModel> viewModels, int periodType, int periodId, List<Folder> folders)
        {
            // A null or empty list returns before any folder lookup is made.
            if (viewModels?.Any() != true)
                return;
            // Folders are fetched here only when the caller passed none.
            folders = folders ?? this.folderService.GetSectionFolders(ControllerName.DynamicDocumentSection, periodType, 0);

            viewModels.ForEach(item =>
                 item.FolderName = folders.FirstOrDefault(f => f.Id == item.FolderId)?.Title ?? "-");


            // Enum.GetValues lists every named member, so two names sharing one underlying value
            // would both appear. Distinct compares the boxed values, so each type is filled only
            // once and no group has its properties built twice.
            foreach (var item in Enum.GetValues(typeof(Enums.DynaimcTableEnums.DynamicDocumentType)).Cast<object>().Distinct())
            {
                FillViewModel(viewModels, (Enums.DynaimcTableEnums.DynamicDocumentType)item, periodId);
            }
        }
        private void FillViewModel(List<DynamicDocumentViewModel> viewModels, Enums.DynaimcTableEnums.DynamicDocumentType type, int periodId)
        {
            var resutList = viewModels.Where(x => x.DynamicDocumentType == type).ToList();
            if (resutList?.Any() != true)
                return;

            switch (type)
            {
                case Enums.DynaimcTableEnums.DynamicDocumentType.Computational:
                    FillComputationalProperties(resutList);
                    break;
                case Enums.DynaimcTableEnums.DynamicDocumentType.Apportionment:
                // Both apportionment kinds share one property shape and are filled the same way.
                case Enums.DynaimcTableEnums.DynamicDocumentType.CapableApportionment:
                    FillApportionmentProperties(resutList, periodId);
                    break;
                case Enums.DynaimcTableEnums.DynamicDocumentType.Aggregation:
                    FillAggregationProperties(resutList);
                    break;
                case Enums.DynaimcTableEnums.DynamicDocumentType.Column:
                    FillColumnProperties(resutList);
                    break;
                case Enums.DynaimcTableEnums.DynamicDocumentType.DeleteCost:
                    FillDeleteCostProperties(resutList);
                    break;
                default:
                    break;
            }



        }

        private void FillDeleteCostProperties(List<DynamicDocumentViewModel> viewModels)
        {
            foreach (var item in viewModels)
            {
                var deleteCostDocumentPropertiesViewModel = _mapper.Map<DeleteCostDocumentPropertiesViewModel>(item.DeleteCostProperties());
                // An empty condition gets an empty aggregation phrase, and the translator is not
                // called.
                deleteCostDocumentPropertiesViewModel.SourceTableConditionAggregation = string.IsNullOrEmpty(deleteCostDocumentPropertiesViewModel.SourceTableCondition) ? string.Empty : conditionTranslator.GetAggregationPhrase(deleteCostDocumentPropertiesViewModel.SourceTableCondition);
                item.DocumentProperties = deleteCostDocumentPropertiesViewModel;
            }
        }

        private void FillColumnProperties(List<DynamicDocumentViewModel> viewModels)
        {
            var nodeIds = viewModels.SelectMany(x => x.NodeIds()).Distinct().ToList();

            // The period is taken from the first document, and nodes for all documents are fetched
            // in one call. FillViewModel only calls this with a non-empty list, so the 0 fallback
            // is not reached from there.
            var result = viewModels.FirstOrDefault()?.PeriodId ?? 0;
            var nodes = treeService.GetNodesByIdList(nodeIds, result, false, false);

            foreach (var item in viewModels)
            {
                var columnDocumentPropertiesViewModel = _mapper.Map<ColumnDocumentPropertiesViewModel>(item.ColumnProperties());
                columnDocumentPropertiesViewModel.SourceTableConditionAggregation = string.IsNullOrEmpty(columnDocumentPropertiesViewModel.SourceTableCondition) ? string.Empty : conditionTranslator.GetAggregationPhrase(columnDocumentPropertiesViewModel.SourceTableCondition);
                foreach (var destination in columnDocumentPropertiesViewModel.DestinationValues)
                {
                    var selectedNode = nodes.FirstOrDefault(x => x.Id == destination.NodeId);
                    // A destination whose node is not returned keeps its mapped name and code.
                    if (selectedNode != null)
                    {
                        destination.NodeName = selectedNode.DisplayName;
                        destination.NodeCode = selectedNode.DisplayCode;
                    }
                }

                item.DocumentProperties = columnDocumentPropertiesViewModel;
            }
        }

        private void FillComputationalProperties(List<DynamicDocumentViewModel> viewModels)
        {
            foreach (var item in viewModels)
            {
                var computationalDocumentPropertiesViewModel = _mapper.Map<ComputationalDocumentPropertiesViewModel>(item.ComputationalProperties());
                computationalDocumentPropertiesViewModel.SourceTableConditionAggregation = string.IsNullOrEmpty(computationalDocumentPropertiesViewModel.SourceTableCondition) ? string.Empty : conditionTranslator.GetAggregationPhrase(computationalDocumentPropertiesViewModel.SourceTableCondition);
                // Only Formula-type fields that actually have a formula get it copied into Value.
                // Other fields keep their mapped Value.
                foreach (var field in computationalDocumentPropertiesViewModel.SourceFieldFormulas.Where(x => x.ComputeType == Enums.DynaimcTableEnums.ComputeType.Formula && x.Formula != null))
                {
                    field.Value = field.Formula;
                }

                item.DocumentProperties = computationalDocumentPropertiesViewModel;
            }
        }
        private void FillApportionmentProperties(List<DynamicDocumentViewModel> viewModels, int categoryId)
        {
            if (viewModels?.Any() != true)
                return;
            // Nodes and records are loaded once for the whole batch using the first document's
            // period, which assumes every item in the list shares that period.
            var result = viewModels.FirstOrDefault()?.PeriodId ?? 0;
            // Documents without destination codes are filtered out first, so SelectMany never sees
            // a null list. The codes are de-duplicated so all names load in one records call.
            var accountCodes = viewModels.Where(vm => vm.ApportionmentProperties()?.DestinationAccountCodes != null).SelectMany(vm => vm.ApportionmentProperties().DestinationAccountCodes).Select(x => x.AccountCode).Distinct().ToList();
            var nodeIds = viewModels.SelectMany(x => x.NodeIds()).Distinct().ToList();
            var nodes = treeService.GetNodesByIdList(nodeIds, result, false, false).Select(node => new NodeTinyModel
            {
                Value = node.Id,
                Code = node.DisplayCode,
                Text = $"{node.DisplayName}({node.DisplayCode})",
            }).ToList();
            var records = tableService.GetAccountCustomRecords(accountCodes, result, categoryId);
            foreach (var item in viewModels)
            {
                var apportionmentDocumentPropertiesViewModel = _mapper.Map<ApportionmentDocumentPropertiesViewModel>(item.ApportionmentProperties());
                if (apportionmentDocumentPropertiesViewModel.DestinationAccountCodes != null)
                {
                    foreach (var destination in apportionmentDocumentPropertiesViewModel.DestinationAccountCodes)
                    {

                        foreach (var record in records)
                        {
                            // Column "1" is matched as the account code and column "2" supplies
                            // the name. Only the first matching record is used. A destination with
                            // no matching record keeps the AccountName it was mapped with.
                            if (record["1"].ToString() == destination.AccountCode)
                            {
                                var codeName = record["1"];
                                var accName = record["2"];
                                // BsonNull is checked explicitly because its ToString is not empty
                                // and would otherwise show up as a name. For example, code 101
                                // with name Cash gives " Cash (101) ", and with no name it gives
                                // "(101) ".
                                destination.AccountName = (accName != BsonNull.Value && !string.IsNullOrEmpty(accName.ToString())) ? string.Format(" {0} ({1}) ", accName, codeName) : string.Format("({0}) ", codeName);
                                break;
                            }
                        }
                    }
                }
                // Nodes are narrowed from the batch-wide list to this document's NodeIdList, which
                // must not be null.
                apportionmentDocumentPropertiesViewModel.Nodes = nodes.Where(x => apportionmentDocumentPropertiesViewModel.NodeIdList.Contains(x.Value)).ToList();
                apportionmentDocumentPropertiesViewModel.SourceTableConditionAggregation = string.IsNullOrEmpty(apportionmentDocumentPropertiesViewModel.SourceTableCondition) ? string.Empty : conditionTranslator.GetAggregationPhrase(apportionmentDocumentPropertiesViewModel.SourceTableCondition);
                apportionmentDocumentPropertiesViewModel.ExpenseTableConditionAggregation = string.IsNullOrEmpty(apportionmentDocumentPropertiesViewModel.ExpenseCenterTableCondition) ? string.Empty : conditionTranslator.GetAggregationPhrase(apportionmentDocumentPropertiesViewModel.ExpenseCenterTableCondition);
                item.DocumentProperties = apportionmentDocumentPropertiesViewModel;
            }
        }
        private void FillAggregationProperties(List<DynamicDocumentViewModel> viewModels)
        {
            if (viewModels?.Any() != true)
                return;
            foreach (var item in viewModels)
            {
                var aggregationDocumentPropertiesViewModel = _mapper.Map<AggregationDocumentProprtiesViewModel>(item.AggregationProperties());
                aggregationDocumentPropertiesViewModel.SourceTableConditionAggregation = string.IsNullOrEmpty(aggregationDocumentPropertiesViewModel.SourceTableCondition) ? string.Empty : conditionTranslator.GetAggregationPhrase(aggregationDocumentPropertiesViewModel.SourceTableCondition);
                aggregationDocumentPropertiesViewModel.CalculationConditionAggregation = string.IsNullOrEmpty(aggregationDocumentPropertiesViewModel.CalculationTableCondition) ? string.Empty : conditionTranslator.GetAggregationPhrase(aggregationDocumentPropertiesViewModel.CalculationTableCondition);
                item.DocumentProperties = aggregationDocumentPropertiesViewModel;
            }
        }


        private DynamicDocument GetDeleteCostDocumentBySourceTableId(string sourceTableId, int periodId, int periodType)
        {
            // Only the type and period filters run in the Mongo query. The SourceTableId check
            // needs a cast of the polymorphic DocumentProperties, so every matching document of
            // that period is loaded into memory first. Documents whose properties are not
            // DeleteCostDocumentProperties are skipped, and the result is null when nothing
            // matches.
            return getCollection(periodType).AsQueryable().Where(x => x.DynamicDocumentType == Enums.DynaimcTableEnums.DynamicDocumentType.DeleteCost && x.PeriodId == periodId).ToList().FirstOrDefault(x => (x.DocumentProperties as DeleteCostDocumentProperties)?.SourceTableId == sourceTableId);
        }
        private DynamicDocument GetComputionalDocumentBySourceTableId(string sourceTableId, int periodId, int periodType)
        {
            // Same pattern as the delete-cost lookup. Type and period are filtered in the query,
            // then SourceTableId is matched in memory on ComputationalDocumentProperties, giving
            // the first match or null.
            return getCollection(periodType).AsQueryable().Where(x => x.DynamicDocumentType == Enums.DynaimcTableEnums.DynamicDocumentType.Computational && x.PeriodId == periodId).ToList().FirstOrDefault(x => (x.DocumentProperties as ComputationalDocumentProperties)?.SourceTableId == sourceTableId);
        }
    }
}
