/*
 * Loads mappings and mapping results for a tree, period and node, attaches balance data to mapping
 * nodes, and builds and filters the mapping tree shown to users. AddMappings matches template
 * codes against balance rows and either extends a mapping already in the database or creates one.
 * BuildMapping and BuildMappingCodes skip any balance whose Id is already linked.
 * BuildTreeSearchCriteria handles code and name filters on the tree. FilterTreeNodes handles the
 * mapping-code and mapping-name filters by searching balance data, then the mappings that
 * reference it.
 */
using Domino.CommonResource.Enums;
using Domino.DataLayer;
using Domino.DomainClasses;
using Domino.ViewModels;
using Domino.ViewModels.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using Domino.Utility.Helper;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        /// <summary>
        /// Eager-loads MappingCodes so callers can check existing balance links without further
        /// queries.
        /// </summary>
        private List<Mapping> GetMappingsWithCodes(int tree, int period, int node)
        {
            var rrt =
                mappings
                    .Where(x => x.PeriodId == period && x.TreeId == tree && x.NodeId == node)
                    .Include(x => x.MappingCodes)
                    .ToList();
            return rrt;
        }

        /// <summary>
        /// The node argument is compared with BalancSheetId, not with a NodeId column.
        /// </summary>
        private List<MappingResult> GetMappingResults(int tree, int period, int node)
        {
            IQueryable<MappingResult> rrt =
                mappingResults
                    .Where(x => x.PeriodId == period && x.TreeId == tree && x.BalancSheetId == node);

            return rrt.ToList();
        }


        /// <summary>
        /// maps holds the mappings already stored for the target nodes. newMaps holds the mappings
        /// created during this call, so that a second template for the same node extends the first
        /// one instead of making a duplicate. codes holds the extra codes for stored mappings.
        /// </summary>
        private void AddMappings(MappingDataAddModel model, List<MappingTemplateModel> templates, List<BalanceData> bals,
                List<Mapping> maps)
        {
            var newMaps = new List<Mapping>();
            var codes = new List<MappingCode>();
            foreach (var m in templates)
            {
                var bConectShhetB = m.Codes;
                // An inner join on balance Code, yielding the balance rows whose code appears in
                // the template. A code repeated in the template yields its row once per repeat.
                var joinRes = bals.Join(bConectShhetB, x => x.Code, y => y, (x, y) => x).ToList();
                if (joinRes.Any())
                {
                    // A stored mapping for this node takes only its missing codes, and each
                    // carries that mapping's Id.
                    var r = maps.FirstOrDefault(x => x.NodeId == m.NodeId);
                    if (r != null)
                    {
                        codes.AddRange(BuildMappingCodes(r, joinRes));
                    }
                    else
                    {
                        var sameMapping =
                            newMaps.FirstOrDefault(x => x.NodeId == m.NodeId);
                        if (sameMapping != null)
                        {
                            foreach (var bal in joinRes)
                            {
                                // Skips a balance already linked to the pending mapping, so two
                                // templates sharing a code add it once.
                                if (!sameMapping.MappingCodes.All(x => x.BalanceDataId != bal.Id))
                                    continue;
                                sameMapping.MappingCodes.Add(new MappingCode
                                {
                                    BalanceDataId = bal.Id,
                                    BalanceDataCode = bal.Code
                                });
                            }
                        }
                        else
                        {
                            // Passing null as the node makes BuildMapping create a fresh Mapping
                            // with all joined codes.
                            var map = BuildMapping(model, null, model.BalanceSheetId, m.NodeId, joinRes);
                            newMaps.Add(map);
                        }
                    }

                    if (newMaps.Any())
                    {
                        newMaps.SetCreatedDate();
                        _uow.AddThisRange(newMaps);
                    }

                    if (codes.Any())
                    {
                        _uow.AddThisRange(codes);
                    }
                }
            }
        }

        /// <summary>
        /// With an existing node, this adds only the balances not yet linked, sets MappingId, and
        /// returns the same instance. With null, it builds a new Mapping stamped with the model's
        /// tree, period and creator, and links every balance in bals without checking for
        /// duplicates.
        /// </summary>
        private Mapping BuildMapping(MappingDataAddModel model, Mapping node, int sheetId, int nodeId, List<BalanceData> bals)
        {

            if (node != null)
            {
                foreach (var bal in bals)
                {
                    if (!node.MappingCodes.All(x => x.BalanceDataId != bal.Id))
                        continue;
                    node.MappingCodes.Add(new MappingCode
                    {
                        BalanceDataId = bal.Id,
                        BalanceDataCode = bal.Code,
                        MappingId = node.Id
                    });
                }

                return node;
            }
            else
            {
                var mp = new Mapping
                {
                    BalanceSheetId = sheetId,
                    PeriodId = model.PeriodId,
                    CreatedByCategoryId = model.CreatedByCategoryId,
                    CreatedByUserId = model.CreatedByUserId,
                    TimeCreated = DateTime.Now,
                    TreeId = model.TreeId,
                    NodeId = nodeId,
                    MappingCodes = bals.Select(x => new MappingCode
                    {
                        BalanceDataId = x.Id,
                        BalanceDataCode = x.Code
                    }).ToList()
                };
                return mp;
            }
        }

        /// <summary>
        /// Returns new MappingCode rows only for balances not already in a.MappingCodes. Example:
        /// if a links Ids {5} and itm has Ids {5, 7}, only Id 7 is returned. The rows are not added
        /// to a.MappingCodes; the caller persists them separately.
        /// </summary>
        private List<MappingCode> BuildMappingCodes(Mapping a, List<BalanceData> itm)
        {
            var codes = new List<MappingCode>();
            foreach (var bal in itm)
            {
                if (!a.MappingCodes.All(x => x.BalanceDataId != bal.Id))
                    continue;
                codes.Add(new MappingCode
                {
                    BalanceDataId = bal.Id,
                    BalanceDataCode = bal.Code,
                    MappingId = a.Id
                });
            }

            return codes;
        }


        /// <summary>
        /// The second tuple item is filled only for a pattern search on codes. In every other case
        /// it stays empty.
        /// </summary>
        private Tuple<SearchTreeViewModel, List<string>> BuildTreeSearchCriteria(MappingTreeFilterModel mappingFilter)
        {

            List<string> sk = new List<string>();

            var sm = new SearchTreeViewModel
            {
                Id = mappingFilter.TreeId,
                CompanyType = mappingFilter.CompanyType,
                CompanyId = mappingFilter.CompanyId,
                PeriodId = mappingFilter.PeriodId,
                BranchSelectable = true,
                UsingPeriod = mappingFilter.UsingPeriod,
                ToDisplay = true,
                ShouldCheckNodeMappings = mappingFilter.ShouldCheckNodeMappings
            };


            #region WithText Filter

            // Only the code and name filter types change the criteria here. MappingCode and
            // MappingName leave SearchKey unset, because FilterTreeNodes handles them.
            if (!string.IsNullOrEmpty(mappingFilter.SearchKey))
            {
                if (mappingFilter.FilterType == MappingTreeFilterType.Code || mappingFilter.FilterType == MappingTreeFilterType.Name || mappingFilter.FilterType == MappingTreeFilterType.CodeExactly || mappingFilter.FilterType == MappingTreeFilterType.NameExactly)
                {
                    sm.SearchOnlyCode = mappingFilter.FilterType == MappingTreeFilterType.Code || mappingFilter.FilterType == MappingTreeFilterType.CodeExactly;
                    sm.SearchOnlyName = mappingFilter.FilterType == MappingTreeFilterType.Name || mappingFilter.FilterType == MappingTreeFilterType.NameExactly;
                    sm.WithAncestors = true;
                    sm.WithDescendents = true;
                    // A pattern search needs a code filter and a key that SearchHelper accepts
                    // both as a pattern and as a LIKE pattern. Otherwise the key is reduced to a
                    // simple search key.
                    if ((mappingFilter.FilterType == MappingTreeFilterType.Code || mappingFilter.FilterType == MappingTreeFilterType.CodeExactly)
                        && SearchHelper.IsPatternSearching(mappingFilter.SearchKey) && SearchHelper.IsLikePattern(SearchHelper.GetPatternSearchKey(mappingFilter.SearchKey)))
                    {
                        var lsp = SearchHelper.GetLikeSearchParts(SearchHelper.GetPatternSearchKey(mappingFilter.SearchKey));
                        sm.PatternSearch = true;
                        sm.SearchKey = lsp.Item1;
                        sk = lsp.Item2;

                    }

                    else
                    {
                        sm.SearchKey = SearchHelper.GetSimpleSearchKey(mappingFilter.SearchKey);
                        sm.PatternSearch = false;
                    }
                }
            }

            #endregion

            return new Tuple<SearchTreeViewModel, List<string>>(sm, sk);
        }

        private void ApplyNodeDefaults(List<MappingTreeViewModel> diffMaps)
        {
            // Prefixes each name with its code. For example, Code "101" and Name "Cash" become
            // "101- Cash". Running it twice on the same list adds the prefix again.
            diffMaps.ForEach(node =>
            {
                node.Name = $"{node.Code}- {node.Name }";
            });
        }

        private List<MappingTreeViewModel> FilterTreeNodes(List<MappingTreeViewModel> bals, MappingTreeFilterModel model)
        {
            // Text mode applies only to a non-empty key with the MappingCode or MappingName
            // filter. Every other case goes through ApplyMappingFilter.
            var withText = !string.IsNullOrEmpty(model.SearchKey) && (model.FilterType == MappingTreeFilterType.MappingCode ||
                                                                      model.FilterType == MappingTreeFilterType.MappingName);
            var mapping = withText ? SearchTreeNodes(model) : ApplyMappingFilter(bals, model);
            if (!mapping.Any())
            {
                // Without text, an empty result leaves the tree unfiltered. With text, no matches
                // means an empty tree.
                if (!withText)
                {
                    return bals;
                }
                return mapping;
            }

            // Matched nodes are located through their parents in bals, and the parents receive the
            // match groups.
            var parentIds = mapping.Select(x => x.ParentId).ToList();


            var parents = bals.Where(x => parentIds.Contains(x.Id)).ToList();
            ApplyMatchGroupsToNodes(parents, mapping);

            // Outside text mode, the full list is returned, including the parents updated above.
            if (!withText)
            {
                return bals;
            }
            // In text mode, the result is the matched nodes' parents followed by their ancestors
            // from bals; the matched nodes themselves are not included.
            var l = new List<MappingTreeViewModel>();
            l.AddRange(parents);
            l.AddRange(CollectAncestors(bals, parents));
            return l;

        }

        /// <summary>
        /// A two-step search: balance data matching the filter, then mappings in this tree, sheet
        /// and period that reference those balances. Either step coming back empty ends the search
        /// with an empty list.
        /// </summary>
        private List<MappingTreeViewModel> SearchTreeNodes(MappingTreeFilterModel model)
        {
            var ba1 = FilterBalanceData(model);
            if (!ba1.Any())
            {
                return new List<MappingTreeViewModel>();
            }
            var mp1 = FilterMappingsByApp(model.TreeId, model.SheetId, model.PeriodId,
                ba1.Select(x => x.Id).ToList());
            if (!mp1.Any())
            {
                return new List<MappingTreeViewModel>();
            }
            // The mappings are built into tree nodes together with the matched balance data.
            var l = BuildMappingTree(mp1, model.SheetId, ba1);
            return l;


        }

    }




}
