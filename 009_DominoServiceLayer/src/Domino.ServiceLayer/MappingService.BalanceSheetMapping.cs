/*
 * Handles the balance-sheet side of mapping. It pages balance data for the grid and picks which
 * rows a selection covers. It adds codes to a node's mapping on one sheet and keeps a per-node
 * code template for the period. It copies template codes onto the other sheets mapped in the same
 * tree and period, and decides whether codes may be unmapped. New entities are added to the entity
 * sets and existing ones are marked as changed through the shared unit of work, so their
 * persistence follows that unit of work.
 */
using Domino.DataLayer.Constants;
using Domino.CommonResource.Constants;
using Domino.DataLayer;
using Domino.DataLayer.ProcedureInputs;
using Domino.DataLayer.SqlUserDefinedDataTypes;
using Domino.DomainClasses;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using Domino.Utility.Extensions;
using Domino.Utility.Helper;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        /// <summary>
        /// Counts distinct balance sheets with mapping results for the tree and period. For
        /// example, results on sheets 4, 4 and 7 give 2.
        /// </summary>
        public int CountEffectedFilesForTree(int treeId, int periodId)
        {
            return mappingResults.Where(x => x.TreeId == treeId && x.PeriodId == periodId)
                .Select(x => x.BalancSheetId).Distinct().Count();
        }

        public PageModel<BalanceDataTemp> MapDataFilterBy(MappingDataFilterModel model)
        {
            // CalculatePagingData returns an array, and its first element is the row offset sent
            // to the procedure as Skip.
            var skip = model.PageNumber.CalculatePagingData(model.PageSize)[0];
            // A null simple key becomes an empty string so the search key is never null in simple
            // mode.
            var searchKey = model.SimpleSearchKey ?? string.Empty;
            var patternSearch = model.IsPatternSearch;
            var forbiddenList = new List<DbTextListModel>();
            // Pattern mode sends the raw LikePattern as the key and wraps each forbidden match as
            // a text row for the procedure's list parameter. Simple mode normalises the key and
            // leaves the forbidden list empty.
            if (patternSearch)
            {
                searchKey = model.LikePattern;
                forbiddenList = CollectionHelpers.HasItems(model.ForbiddenMatches) ? model.ForbiddenMatches.Select(f=> new DbTextListModel{Text = f}).ToList() : new List<DbTextListModel>();
            }
            else
            {
                searchKey = SearchHelper.GetSimpleSearchKey(searchKey);
            }
            // The procedure yields two result sets: the page rows, and an int set whose first
            // value is read as the total.
            var mappedData = _uow.CallProcedure<BalanceDataTemp, int>(
                        SqlStoreProcedures.SpGetMappingBalanceData,
                        new SpGetMappingBalanceDataInput(
                        )
                        {
                            TreeId = model.TreeId,
                            SheetId = model.SheetId,
                            PeriodId = model.PeriodId,
                            ShowMapped = model.ShowMapped,
                            SearchKey = searchKey,
                            ForbiddenKeys = forbiddenList,
                            PatternSearch = patternSearch,
                            Skip = skip,
                            Take = model.PageSize,
                            SortBy = model.SortProperty,
                            SortDirection = model.SortDirection,
                            FilterType = model.BalanceDataFilterType
                        }, false);

            // If the count set is empty, FirstOrDefault makes Total 0.
            return new PageModel<BalanceDataTemp>() { Total = mappedData.Item2.FirstOrDefault(), List = mappedData.Item1 };
        }

        /// <summary>
        /// Chooses the rows to map: everything when SelectAll is set, a contiguous page range, an
        /// explicit page list, or everything when no page choice is given.
        /// </summary>
        public List<BalanceDataTemp> MapCollectionData(MappingDataCollectionModel model)
        {
            var balanceDatas = FindMappedBalanceData(model);

            if (model.SelectAll)
                return MapBalanceDataToMappingModel(balanceDatas, model.GetAccountType());

            List<BalanceData> mappedBalances;
            // The range is used only when both bounds are nonzero. For example, PageFrom 2, PageTo
            // 3 and PageSize 50 skip 50 rows and take 100, so rows 51 to 150.
            if (model.PageFrom != 0 && model.PageTo != 0)
            {
                mappedBalances = balanceDatas
                                    .Skip((model.PageFrom - 1) * model.PageSize)
                                    .Take((model.PageTo - model.PageFrom + 1) * model.PageSize)
                                    .ToList();

                return MapBalanceDataToMappingModel(mappedBalances, model.GetAccountType());
            }

            // Used when at least one listed page is nonzero. Each entry is paged separately, so a
            // repeated page number adds its rows twice.
            if (model.PageList.Any(p => p != 0))
            {
                mappedBalances = new List<BalanceData>();
                foreach (var item in model.PageList)
                {
                    var pageResult = balanceDatas.Paging(item, model.PageSize).ToList();
                    mappedBalances.AddRange(pageResult);
                }

                return MapBalanceDataToMappingModel(mappedBalances, model.GetAccountType());
            }

            // With no range and no nonzero page, every found row is mapped.
            return MapBalanceDataToMappingModel(balanceDatas, model.GetAccountType());
        }

        public MappingResponseModel SetBalanceSheetMapping(MappingDataAddModel model)
        {
            var response = new MappingResponseModel();
            var mappedSheetBalances = GetMappedBalanceCodes(model.PeriodId, model.TreeId, model.BalanceSheetId);
            var mapping = GetMapping(model.TreeId, model.PeriodId, model.NodeId, model.BalanceSheetId);
            var availableBalanceData = LoadBalanceDataBySheet(model.BalanceSheetId);
            // Removes codes already mapped on the sheet, then joins the rest to the sheet's
            // balance data by code. Codes that are mapped or not on the sheet drop out. For
            // example, with A, B and C requested, B mapped and C absent, only A's row is left.
            var balanceDatas = model.Codes.Except(mappedSheetBalances).ToList().Join(availableBalanceData, c => c, ab => ab.Code, (c, ab) => ab).ToList();
            // If nothing is left to map, an error is returned before any entity is touched.
            if (!CollectionHelpers.HasItems(balanceDatas))
            {
                response.Errors.Add(new ErrorMessage
                {
                    Code = ErrorCodes.BalanceDataCodesHaveBeenMapped 
                });
                return response;
            }

            // Gathers the sheet's previously mapped rows plus the new ones; this list feeds the
            // returned tree.
            var mappedAvailable = mappedSheetBalances.Join(availableBalanceData, c => c, ab => ab.Code, (c, ab) => ab).ToList();
            mappedAvailable.AddRange(balanceDatas);
            // An account type mismatch only adds a warning; the mapping still goes ahead.
            var isMappingExists = CheckAccountTypeMismatch(model.NodeId, model.PeriodId, balanceDatas);
            if (isMappingExists != null)
                response.Warnings.Add(isMappingExists);
            Mapping currentMapping = null;
            currentMapping = BuildMapping(model, mapping, model.BalanceSheetId, model.NodeId, balanceDatas);

            // A new mapping is added to the set; an existing one is marked as changed so the unit
            // of work updates it.
            if (mapping == null)
                mappings.Add(currentMapping);
            else
                _uow.MarkAsChanged(currentMapping);

            // Rows whose ids are in the current mapping's codes are dropped before the tree nodes
            // are attached for the response.
            mappedAvailable = mappedAvailable.Where(m => !currentMapping.MappingCodes.Any(c => c.BalanceDataId == m.Id)).ToList();
            response.Model = AttachTreeNodes(mappedAvailable, model.NodeId);
            return response;
        }

        /// <summary>
        /// A new template is created from the model with every requested code. An existing template
        /// only gains codes it lacks; Except also collapses repeated input codes.
        /// </summary>
        public void SetMappingTemplate(MappingDataAddModel model)
        {
            var template = GetTemplate(model.NodeId, model.PeriodId);
            if (template == null)
            {
                var codeTemplate = _mapper.Map<MappingTemplate>(model);
                codeTemplate.MappingTemplateCodes = model.Codes.Select(c => new MappingTemplateCode {Code = c}).ToList();
                mappingTemplates.Add(codeTemplate);
                return;
            }

            var messageCodes = template.MappingTemplateCodes.Select(c => c.Code).ToList();
            var newTemplateCodes = model.Codes.Except(messageCodes).ToList();
            foreach (var modelCode in newTemplateCodes)
            {
                template.MappingTemplateCodes.Add(new MappingTemplateCode {Code = modelCode});
            }

            _uow.MarkAsChanged(template);
        }

        public bool AutoCompleteBalanceSheetMappings(MappingDataAddModel model)
        {
            var periodMapping = GetBalanceSheetIds(model.TreeId, model.PeriodId);
            // The current sheet is removed so that only the other sheets in the tree and period
            // are completed.
            periodMapping.Remove(model.BalanceSheetId);
            if (!CollectionHelpers.HasItems(periodMapping))
                return false;

            var template = GetTemplate(model.NodeId, model.PeriodId);
            if (template == null)
                return false;

            // Only requested codes that are also in the node's template are propagated.
            var mappedTempCodes = model.Codes.Intersect(template.MappingTemplateCodes.Select(t => t.Code)).ToList();
            if (!CollectionHelpers.HasItems(mappedTempCodes))
                return false;

            // Every empty intermediate result ends the method with false, before any mapping is
            // added.
            var availableBalanceData = ApplyMatchGroupsToNodes(periodMapping, mappedTempCodes);
            if (!CollectionHelpers.HasItems(availableBalanceData))
                return false;

            // The distinct sheet ids of the matched rows decide which existing mappings are loaded
            // and then extended by AddMappings.
            var balanceSheetIds = availableBalanceData.Select(b => b.BalanceSheetId).Distinct().ToList();
            if (!CollectionHelpers.HasItems(balanceSheetIds))
                return false;

            var originalMappings = GetAllMappings(model.TreeId, model.PeriodId, model.NodeId, balanceSheetIds);
            AddMappings(model, balanceSheetIds, originalMappings, availableBalanceData);

            return true;
        }

        /// <summary>
        /// A single given code takes precedence. Otherwise every code of the node's mapping on that
        /// sheet and period is returned, or an empty list if there is no mapping or it has no
        /// codes.
        /// </summary>
        public List<string> GetMappedDataToCancel(MappingDataDeleteModel model)
        {
            var result = new List<string>();
            if (!string.IsNullOrEmpty(model.Code))
                result.Add(model.Code);
            else
            {
                var mapping = mappings.FirstOrDefault(
                    m => m.NodeId == model.NodeId &&
                         m.BalanceSheetId == model.BalanceSheetId &&
                         m.PeriodId == model.PeriodId)?.MappingCodes;
                if (mapping == null || !mapping.Any())
                    return result;

                result.AddRange(mapping.Select(m => m.BalanceDataCode));
            }

            return result;
        }

        /// <summary>
        /// Returns null when cancelling is allowed. Otherwise it builds an error from the first
        /// requested code found on a sheet that already has mapping results for the tree and
        /// period.
        /// </summary>
        public ErrorMessage IsCancellationAllowed(MappingDataDeleteModel model)
        {
            var effectedNumbers = GetEffectedFilesForTree(model.TreeId, model.PeriodId);
            if (!CollectionHelpers.HasItems(effectedNumbers))
                return null;

            var dbResult = balanceDataSet.Where(x => model.Codes.Contains(x.Code) && effectedNumbers.Contains(x.BalanceSheetId))
                .Select(x => new { x.Code, x.Title, x.BalanceSheetId })
                .FirstOrDefault();

            if (dbResult == null)
                return null;

            // If the sheet is not found, the name is null and the message begins with an empty
            // sheet part.
            var balanceSheetCode = balanceSheets.FirstOrDefault(b => b.Id == dbResult.BalanceSheetId)?.Name;
            return new ErrorMessage
            {
                Code = ErrorCodes.EffectedCodeFound ,
                KeyValues = new List< KeyValuePair >()
                {
                    new KeyValuePair
                    {
                        Key = "BalanceDataError" ,
                        Value = $"{balanceSheetCode} : {dbResult.Code} {dbResult.Title}"
                    }
                }
            };
        }
    }
}
