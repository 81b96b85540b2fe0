/*
 * Assigns each tree the files mapped to it in a period, checks that every requested template code
 * exists for each tree mapped to a sheet, and holds two private helpers for rule and tree view
 * models. CheckMappingTemplates returns an ErrorMessage for the first missing code it finds, or
 * null when nothing is missing.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.ActionLogger;
using Domino.ChartHandler;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.DomainClasses.BaseModels;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using MappingTreeViewModel = Domino.ViewModels.MappingTreeViewModel;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        public void FillMappedFilesForTrees(int periodId, List<TreeWithDependentsSelectItem> trees)
        {
            var treeIds = trees.Select(x => x.Value).ToList();
            // Distinct pairs are loaded before GroupBy, so grouping runs in memory; rows
            // (1,5),(1,5),(1,7),(2,5) give tree 1 files [5,7] and tree 2 files [5].
            var mappedFileDataList = mappingResults
                .Where(x => x.PeriodId == periodId
                && treeIds.Contains(x.TreeId))
                .Select(x => new {x.TreeId, x.BalancSheetId})
                .Distinct()
                .ToList()
                .GroupBy(x => x.TreeId)
                .ToList();

            foreach (var treeMappedFileData in mappedFileDataList)
            {
                var tree = trees.FirstOrDefault(x => x.Value == treeMappedFileData.Key);
                // Trees with no mapping results in the period are never matched here and keep
                // their existing Files value.
                if (tree != null)
                {
                    tree.Files = treeMappedFileData.Select(x => x.BalancSheetId).ToList();
                }
            }
        }

        public ErrorMessage CheckMappingTemplates(List<string> codes, int periodId
            , int sheetId)
        {
            var mappedTrees = GetMappedFilesInPeriod(periodId)
                .Where(x => x.SheetId == sheetId).ToList();
            // No tree mapped to this sheet means there is nothing to check, so null signals no
            // error.
            if (!CollectionHelpers.HasItems(mappedTrees))
            {
                return null;
            }

            var mappedTreeIds = mappedTrees.Select(x => x.TreeId).Distinct().ToList();

            foreach (var treeId in mappedTreeIds)
            {
                var templateCodes = FindMappingTemplates(periodId, treeId)
                    .SelectMany(x => x.MappingTemplateCodes).Select(x => x.Code)
                        .Distinct().ToList();
                // Except yields requested codes absent from this tree's templates, e.g. codes
                // [A,B] against templates [A] gives B; checking stops at the first tree with a
                // gap.
                var nonExistCode = codes.Except(templateCodes).FirstOrDefault();

                if (nonExistCode != null)
                {
                    return new ErrorMessage()
                    {
                        Code = ErrorCodes.NoMappingTemplateFound
                        , KeyValues =
                        {
                            new KeyValuePair(){Key = "$Code$", Value = nonExistCode},
                            new KeyValuePair(){Key = "$SheetName$", Value = treeService.GetTree<TreeViewModel>(treeId, periodId).Name},
                        }
                    };
                }
            }

            return null;
        }

        private void SetRuleAggregation(RuleViewModel rule)
        {
            rule.RuleAggregation = ruleTranslator.GetAggregationPhrase(rule.Rule);
        }

        private void MarkAsData(MappingTreeViewModel tree)
        {
            tree.IsData = true;
            // Only recurses into children when there are any; a leaf is just flagged as data.
            if (CollectionHelpers.HasItems(tree.Children))
            {
                MarkCheckedNodes(tree.Children);
            }
        }
    }
}
