/*
 * Builds grouped, paged document listings and generates per-type document codes that are not yet
 * used within a period. GetGroupedDocumentPage splits an already-loaded document list by document
 * type or by folder, pages the groups and maps each document to its view model through _mapper. In
 * the folder case, folderService supplies the folder ordering, the paging and the total.
 * GenerateEntityCodes draws codes per type from GetCodeBase, then re-queries the project's Mongo
 * collection and replaces codes already stored for the period until none clash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Constants;
using Domino.DataLayer.Context;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.ViewModels;
using Domino.Utility.Extensions;
using MongoDB.Driver;
using System.Text.RegularExpressions;
using Domino.DomainClasses.BaseModels;
using Domino.CommonResource.Enums.DynaimcTableEnums;

namespace Domino.ServiceLayer
{
    public partial class DynamicDocumentService: BaseMongoStoredService, IDynamicDocumentService
    {
        /// <summary>
        /// Total counts groups, not documents. If GroupProperty matches neither known property, the
        /// result is an empty group list with a total of 0.
        /// </summary>
        private DynamicDocumentPageModel GetGroupedDocumentPage(List<Domino.DomainClasses.DocumentBaseModels.DynamicDocument> list, DynamicDocumentFilterModel filter, List<Domino.DomainClasses.Folder> folders)
        {
            var total = 0;
            var groupList = new List<Group<DynamicDocumentViewModel>>();
            if (filter.GroupProperty.ToLower() == DynamicDocumentProperties.DynamicDocumentType.ToLower())
            {
                total = list.GroupBy(q => q.DynamicDocumentType).Count();
                // The list is grouped twice: once to count every type group, once to take only the
                // requested page. Ordering runs after paging, so it only orders groups within that
                // page.
                var p = list.GroupBy(q => q.DynamicDocumentType).ToList().Paging(filter.PageNumber, filter.PageSize).Select(f => new Group<DynamicDocumentViewModel>()
                {
                    Title = f.Key.GetResourceField()?.FaName,
                    List = f.Select(r => _mapper.Map<DynamicDocumentViewModel>(r)).ToList()
                });
                groupList = p.OrderBy(DynamicDocumentProperties.DynamicDocumentType, (int)filter.GroupDirection).ToList(); 
                groupList.ForEach(q => q.ChangeGroup());
                // Type grouping returns here, so the uncategorized merge below only ever applies
                // to folder groups.
                return new DynamicDocumentPageModel() { Total = total, GroupList = groupList };
            }
            if (filter.GroupProperty.ToLower() == DynamicDocumentProperties.FolderId.ToLower())
            {
                var folderIds = list.Select(f => f.FolderId).Distinct().ToList();
                // Item1 is the ordered page of folders and Item2 is the total folder count used as
                // the page total.
                var organizedFolders = folderService.OrganizeFolders(folders, folderIds, filter.GroupDirection, filter.PageNumber, filter.PageSize);
                total = organizedFolders.Item2;
                organizedFolders.Item1.ForEach(q =>
                {
                    // Every document's Folder is set to the current folder's title just before
                    // mapping, so the items mapped in this pass carry that title.
                    list.ForEach(l => { l.Folder = q.Title; });
                    var items = list.Where(g => g.FolderId == q.Id).Select(g => _mapper.Map<DynamicDocumentViewModel>(g)).ToList();
                    groupList.Add(new Group<DynamicDocumentViewModel>() { Title = q.Title, List = items });
                });
            }
            // Single-item and empty groups are folded together only when at least two groups hold
            // more than one document. For example, sizes 3, 2, 1, 0 become 3, 2 and an
            // uncategorized group of 1, while sizes 3, 1, 1 stay as they are.
            if (groupList.Count(q => q.List.Count > 1) > 1)
            {
                var uncategorizedList = groupList.Where(q => q.List.Count <= 1)
                    .SelectMany(q => q.List).ToList();
                groupList.RemoveAll(q => q.List.Count <= 1);
                // The uncategorized group is appended last, and total is not adjusted for the
                // merged groups.
                groupList.Add(new Group<DynamicDocumentViewModel>() { Title = Titles.UnCategorized, List = uncategorizedList });
            }
            return new DynamicDocumentPageModel() { Total = total, GroupList = groupList };
        }
        /// <summary>
        /// For each type, draws as many distinct codes as its dictionary value, then keeps
        /// replacing any code already stored as Code on a document of periodId in projectId's
        /// collection.
        /// </summary>
        private List<EntityByTypeModel<DynamicDocumentType>> GenerateEntityCodes(int periodId,int projectId,Dictionary<DynamicDocumentType,int> dynamicDocumentTypeAndCount)
        {
            var dynamicDocumentTypeAndRandom = new List<EntityByTypeModel<DynamicDocumentType>>();
            foreach (var kp in dynamicDocumentTypeAndCount)
            {
                var rs = new List<int>();
                for (int i = 0; i < kp.Value; i++)
                {
                    var random = GetCodeBase(kp.Key);
                    // Redraws until the code is not yet in this type's list, so codes are distinct
                    // within a type but may repeat across types.
                    while (rs.Any(q => q == random))
                    {
                        random = GetCodeBase(kp.Key);
                    }

                    rs.Add(random);
                }

                dynamicDocumentTypeAndRandom.Add(new EntityByTypeModel<DynamicDocumentType>()
                {
                    Type = kp.Key,
                    IdList = rs
                });
            }

            var allRands = dynamicDocumentTypeAndRandom.SelectMany(q => q.IdList).ToList();
            // One query checks the codes of all types together and projects back only the type and
            // code of each match.
            var dynamicDocs = getCollection(projectId).AsQueryable().Where(q =>
                q.PeriodId == periodId && allRands.Contains(q.Code)).Select(q => new
                {
                    q.DynamicDocumentType,
                    q.Code
                }).ToList();
            // Repeats until a query finds no stored document using any drawn code, since a
            // replacement may itself clash.
            while (dynamicDocs.Any())
            {
                foreach (var item in dynamicDocs)
                {
                    // The clashing code is replaced in the list for the stored document's type. A
                    // stored document whose type was not requested changes nothing.
                    var dynamicDocumentType = dynamicDocumentTypeAndRandom.FirstOrDefault(q => q.Type == item.DynamicDocumentType);
                    if (dynamicDocumentType != null)
                    {
                        dynamicDocumentType.IdList.Remove(item.Code);
                        var random = GetCodeBase(dynamicDocumentType.Type);
                        while (dynamicDocumentType.IdList.Any(q => q == random))
                        {
                            random = GetCodeBase(dynamicDocumentType.Type);
                        }

                        dynamicDocumentType.IdList.Add(random);
                    }
                }

                allRands = dynamicDocumentTypeAndRandom.SelectMany(q => q.IdList).ToList();
                dynamicDocs = getCollection(projectId).AsQueryable().Where(q =>
                    q.PeriodId == periodId && allRands.Contains(q.Code)).Select(q => new
                    {
                        q.DynamicDocumentType,
                        q.Code
                    }).ToList();
            }

            return dynamicDocumentTypeAndRandom;
        }
  }
}
