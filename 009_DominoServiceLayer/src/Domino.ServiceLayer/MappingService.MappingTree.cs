/*
 * Filters the balance-data rows of a sheet and turns mappings and balance data into tree view
 * models. FilterBalanceData chooses between a SQL LIKE pattern search and a case-insensitive
 * substring search. BuildMappingTree loads every row of the sheet through LoadBalanceDataBySheet,
 * matches the rows to each mapping's codes and emits flat data nodes. CollectAncestors walks
 * ParentId links outward from child nodes. AttachTreeNodes and NestChildren then rebuild a nested
 * hierarchy ordered by Priority.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Data.Entity;
using Domino.CommonResource;
using Domino.CommonResource.Enums;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using Domino.Utility.Helper;
using Domino.Security;
using System.Collections.Concurrent;
using Domino.Cache;
using Domino.DomainClasses;    
using Domino.ViewModels;
using FluentValidation;
using Domino.ChartHandler;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        private List<BalanceData> FilterBalanceData(MappingTreeFilterModel model)
        {
            var query = balanceDataSet.AsNoTracking().Where(q => q.BalanceSheetId == model.SheetId);
            // The pattern branch runs only for a code filter whose key is a pattern search in LIKE
            // form; anything else falls through to the simple substring search below.
            if (model.FilterType == MappingTreeFilterType.ByMappingCode && SearchHelper.IsPatternSearching(model.SearchKey) && SearchHelper.IsLikePattern(SearchHelper.GetPatternSearchKey(model.SearchKey)))
            {
                var parts = SearchHelper.GetLikeSearchParts(SearchHelper.GetPatternSearchKey(model.SearchKey));
                var firstPart = parts.Item1;
                var otherParts = parts.Item2;

                if (!string.IsNullOrEmpty(firstPart))
                {
                    // DbFunctions.Like is translated by Entity Framework into a SQL LIKE on Code.
                    query = query.Where(q => DbFunctions.Like(q.Code, firstPart));
                }
                if (CollectionHelpers.HasItems(otherParts))
                {
                    // The remaining parts remove rows whose Code equals one of them exactly.
                    query = query.Where(q => otherParts.Contains(q.Code) == false);
                }
                return query.ToList();
            }
            // This writes the simplified key back into the caller's model, so the caller sees the
            // changed SearchKey afterwards.
            model.SearchKey = SearchHelper.GetSimpleSearchKey(model.SearchKey);
            if (model.FilterType != MappingTreeFilterType.ByMappingCode)
            {
                // Every filter type other than ByMappingCode searches Title, and lower-casing both
                // sides makes the match case-insensitive.
                return query.Where(q => q.Title.ToLower().Contains(model.SearchKey.ToLower())).ToList();
            }
            return query.Where(q => q.Code.ToLower().Contains(model.SearchKey.ToLower())).ToList();
        }
        /// <summary>
        /// Keeps mappings that have at least one code whose BalanceDataId is in mappingIds.
        /// </summary>
        private List<Mapping> FilterMappingsByApp(int treeId, int sheetId, int periodId, List<int> mappingIds)
        {
            return
                GetMappings(treeId, sheetId, periodId)
                .Where(q => q.MappingCodes.Any(c => mappingIds.Contains(c.BalanceDataId))).ToList();
        }
        /// <summary>
        /// Takes the ids of the root nodes (ParentId null) and fetches their mappings. If none come
        /// back, the input list is returned unchanged; otherwise the result is a fresh list of data
        /// nodes.
        /// </summary>
        private List<MappingTreeViewModel> ApplyMappingFilter(List<MappingTreeViewModel> parentMappings, MappingTreeFilterModel model)
        {
            List<int> parentIds = parentMappings
                                             .Where(q => q.ParentId == null)
                                             .Select(q => q.Id)
                                             .ToList();
            var mappings = GetMappings(model.TreeId, model.SheetId, model.PeriodId, parentIds);
            if (!CollectionHelpers.HasItems(mappings)) return parentMappings;
            return BuildMappingTree(mappings, model.SheetId, null);
        }

        /// <summary>
        /// A null balanceDatas list means no restriction; otherwise only rows found in that list
        /// are kept for each mapping.
        /// </summary>
        private List<MappingTreeViewModel> BuildMappingTree(List<Mapping> mappings, int sheetId, List<BalanceData> balanceDatas)
        {
            var viewModels = new List<MappingTreeViewModel>();
            var mappingCodes = mappings.SelectMany(q => q.MappingCodes).Select(q => q.BalanceDataId).ToList();
            var allBalanceDatas = LoadBalanceDataBySheet(sheetId);
            // The join yields one entry for each mapping code, so a balance row referenced by two
            // codes appears twice; for example, codes [5, 5, 7] give row 5 twice and row 7 once.
            var balanceDatasHaveMapping = mappingCodes.Join(allBalanceDatas, q => q, q => q.Id, (mappingCode, balanceData) => balanceData).ToList();
            foreach (var mapping in mappings)
            {
                var mappingCodesOfCurrentMapping = mapping?.MappingCodes;
                if (mappingCodesOfCurrentMapping != null && mappingCodesOfCurrentMapping.Count > 0)
                {
                    var balanceDatasOfCurrentMapping = balanceDatasHaveMapping.Join(mappingCodesOfCurrentMapping,
                                                                                  q => q.Id,
                                                                                  q => q.BalanceDataId,
                                                                                  (balanceData, mappingCode) => balanceData).ToList();
                    var filteredBalanceDatasOfCurrentMapping = balanceDatas == null ? balanceDatasOfCurrentMapping : balanceDatasOfCurrentMapping.Where(q => balanceDatas.Contains(q)).ToList();
                    // The nodes carry no ParentId, so the result is a flat list of leaves.
                    viewModels.AddRange(filteredBalanceDatasOfCurrentMapping.Select(q => new MappingTreeViewModel
                    {
                        Id = q.Id,
                        Name = q.Title,
                        Code = q.Code,
                        IsData = true
                    }).ToList());
                }
            }
            return viewModels;
        }
        /// <summary>
        /// Turns balance rows into flat data nodes; no parent link is set on them.
        /// </summary>
        private List<MappingTreeViewModel> AttachTreeNodes(List<BalanceData> mappings, int parentId)
        {
            return mappings.Select(q => new MappingTreeViewModel
            {
                Id = q.Id,
                Name = q.Title,
                Code = q.Code,
                IsData = true
            }).ToList();
        }
        /// <summary>
        /// Replaces each parent's Children with the nodes pointing to it, which is an empty list
        /// when none do.
        /// </summary>
        private void ApplyMatchGroupsToNodes(List<MappingTreeViewModel> parentMappings, List<MappingTreeViewModel> mappings)
        {
            foreach (var mapping in parentMappings)
            {
                mapping.Children = mappings.Where(q => q.ParentId == mapping.Id).ToList();
            }
        }

        /// <summary>
        /// Breadth-first walk from every non-root node up through parents found in mappings,
        /// skipping nodes already queued, already collected or listed in parentMappings. Example:
        /// with A as a root, B under A, C under B and parentMappings empty, the queue [B, C] yields
        /// the result [B, C, A].
        /// </summary>
        private List<MappingTreeViewModel> CollectAncestors(List<MappingTreeViewModel> mappings, List<MappingTreeViewModel> parentMappings)
        {
            var allMappings = new List<MappingTreeViewModel>();
            var examinedMappings = new Queue<MappingTreeViewModel>();
            List<MappingTreeViewModel> firstStepMappings = mappings.Where(q => q.ParentId != null).ToList();

            foreach (var mapping in firstStepMappings)
            {
                examinedMappings.Enqueue(mapping);
            }

            while (examinedMappings.Any())
            {
                var current = examinedMappings.Dequeue();
                if (!allMappings.Contains(current) && !parentMappings.Contains(current))
                {
                    allMappings.Add(current);
                }
                // Parents are looked up only inside mappings, so an ancestor missing from that
                // list ends the climb.
                var parent = mappings.FirstOrDefault(q => q.Id == current.ParentId);
                if (parent != null && examinedMappings.All(q => q.Id != parent.Id) 
                    && !allMappings.Contains(parent) 
                    && !parentMappings.Contains(parent))
                {
                    examinedMappings.Enqueue(parent);
                }
            }
            return allMappings;
        }

        /// <summary>
        /// Returns the direct children of parentId ordered by Priority, each carrying its full
        /// nested subtree.
        /// </summary>
        private List<MappingTreeViewModel> AttachTreeNodes(List<MappingTreeViewModel> mappings, int parentId)
        {
            var subMappings = mappings.Where(q => q.ParentId == parentId)?.OrderBy(q => q.Priority).ToList();
            foreach (var subMapping in subMappings)
            {
                NestChildren(subMapping, mappings);
            }
            return subMappings;
        }
        /// <summary>
        /// Relies on ParentId links forming a tree, since the recursion keeps no record of visited
        /// nodes and a cycle would keep recursing.
        /// </summary>
        private void NestChildren(MappingTreeViewModel mapping, List<MappingTreeViewModel> mappings)
        {
            var subMappings = mappings.Where(q => q.ParentId == mapping.Id)?.OrderBy(q => q.Priority).ToList();
            if (CollectionHelpers.HasItems(subMappings))
            {
                foreach (var subMapping in subMappings)
                {
                    NestChildren(subMapping, mappings);
                }
                // Children is assigned only when sub-nodes exist, so a leaf keeps whatever
                // Children it already had.
                mapping.Children = subMappings;
            }
        }
        /// <summary>
        /// Reads the sheet in pages of 10000 rows, and ordering by Id keeps Skip/Take stable
        /// between queries.
        /// </summary>
        private List<BalanceData> LoadBalanceDataBySheet(int sheetId)
        {
            var recordCount = balanceDataSet.AsNoTracking().Where(q => q.BalanceSheetId == sheetId).Count();
            var pageSize = 10000;
            var numberOfPage = recordCount / pageSize;
            // The page count is rounded up: 25000 rows give 2 full pages plus a remainder of 5000,
            // so there are 3 pages, skipping 0, 10000 and 20000.
            if (recordCount % pageSize != 0) ++numberOfPage;

            var result = new List<BalanceData>();
            for (int i = 0; i < numberOfPage; i++)
            {
                var skip = pageSize * i;
                result.AddRange(balanceDataSet.AsNoTracking().Where(q => q.BalanceSheetId == sheetId).OrderBy(q => q.Id).Skip(skip).Take(pageSize).ToList());
            }
            return result;
        }
    }
}
