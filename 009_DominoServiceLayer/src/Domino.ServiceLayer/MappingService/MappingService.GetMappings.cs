using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Domino.DomainClasses;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class MappingService : BaseSqlStoredService, IMappingService
    {
        #region Mapping queries

        /// <summary>
        /// نگاشت های یک فایل تراز روی درخت در دوره (با کدهای نگاشت)؛ در صورت دادن گره ها فقط نگاشت همان گره ها
        /// </summary>
        private List<Mapping> GetMappings(int treeId, int balanceSheetId, int periodId, List<int> nodeIdList = null)
        {
            // Mapping codes are included so callers can read them without further loads.
            var query = mappings.Include(mapping => mapping.MappingCodes)
                .Where(mapping => mapping.TreeId == treeId &&
                                  mapping.BalanceSheetId == balanceSheetId &&
                                  mapping.PeriodId == periodId);

            // Null means no node filter. An empty list matches no mapping.
            if (nodeIdList != null)
                query = query.Where(mapping => nodeIdList.Contains(mapping.NodeId));

            return query.ToList();
        }

        /// <summary>
        /// نگاشت یک گره از یک فایل تراز
        /// </summary>
        private Mapping GetMapping(int treeId, int periodId, int nodeId, int balanceSheetId)
        {
            // Returns null when the node has no mapping for this sheet.
            return mappings.Include(mapping => mapping.MappingCodes)
                .FirstOrDefault(mapping => mapping.TreeId == treeId &&
                                           mapping.PeriodId == periodId &&
                                           mapping.NodeId == nodeId &&
                                           mapping.BalanceSheetId == balanceSheetId);
        }

        /// <summary>
        /// نگاشت های یک گره در چند فایل تراز
        /// </summary>
        private List<Mapping> GetAllMappings(int treeId, int periodId, int nodeId, List<int> balanceSheetIds)
        {
            return mappings.Include(mapping => mapping.MappingCodes)
                .Where(mapping => mapping.TreeId == treeId &&
                                  mapping.PeriodId == periodId &&
                                  mapping.NodeId == nodeId &&
                                  balanceSheetIds.Contains(mapping.BalanceSheetId))
                .ToList();
        }

        /// <summary>
        /// نگاشت های چند گره در چند فایل تراز
        /// </summary>
        private List<Mapping> GetAllMappings(int treeId, int periodId, List<int> balanceSheetIds, List<int> nodeIdList)
        {
            return mappings.Include(mapping => mapping.MappingCodes)
                .Where(mapping => mapping.TreeId == treeId &&
                                  mapping.PeriodId == periodId &&
                                  nodeIdList.Contains(mapping.NodeId) &&
                                  balanceSheetIds.Contains(mapping.BalanceSheetId))
                .ToList();
        }

        /// <summary>
        /// الگوی نگاشت (کدهای حساب) یک گره در دوره
        /// </summary>
        private MappingTemplate GetTemplate(int nodeId, int periodId)
        {
            // Returns null when the node has no template in the period. When several exist, only
            // the first is returned.
            return mappingTemplates.Include(template => template.MappingTemplateCodes)
                .FirstOrDefault(template => template.NodeId == nodeId && template.PeriodId == periodId);
        }

        /// <summary>
        /// همه الگوهای نگاشت یک گره در دوره
        /// </summary>
        private List<MappingTemplate> GetMappingTemplatesForCode(int nodeId, int periodId)
        {
            return mappingTemplates.Include(template => template.MappingTemplateCodes)
                .Where(template => template.NodeId == nodeId && template.PeriodId == periodId)
                .ToList();
        }

        /// <summary>
        /// گره های درخت (تخت) برای صفحه نگاشت؛ در نگاشت فایل تراز، گره هایی که از این فایل نگاشت دارند نگاشت شده اند
        /// </summary>
        private List<MappingTreeViewModel> GetTreeMappingInitialData(MappingTreeFilterModel model)
        {
            var nodes = treeService.GetFlatTreeNodes(model.TreeId, model.PeriodId, model.CompanyId, model.CompanyType);
            if (!CollectionHelpers.HasItems(nodes))
                return new List<MappingTreeViewModel>();

            var mappedNodeIds = new List<int>();
            // A sheet id of 0 means no sheet was chosen, so every node is reported as not mapped.
            if (model.SheetId != 0)
            {
                // A mapping with no codes does not count as mapped.
                mappedNodeIds = mappings.Where(mapping => mapping.TreeId == model.TreeId &&
                                                          mapping.BalanceSheetId == model.SheetId &&
                                                          mapping.PeriodId == model.PeriodId &&
                                                          mapping.MappingCodes.Any())
                    .Select(mapping => mapping.NodeId).Distinct().ToList();
            }

            return nodes.Select(node => ToMappingTreeModel(node, mappedNodeIds.Contains(node.Id))).ToList();
        }

        /// <summary>
        /// دوره، درخت و فایل تراز همه انتخاب شده اند
        /// </summary>
        private bool IsRequiredPropertySelected(int periodId, int treeId, int balanceSheetId)
        {
            // A value of 0 stands for "not selected".
            return periodId != 0 && treeId != 0 && balanceSheetId != 0;
        }

        #endregion
    }
}
