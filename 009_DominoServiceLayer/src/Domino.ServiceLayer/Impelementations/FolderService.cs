using System;
using System.Collections.Generic;
using System.Linq;
using Domino.DataLayer.Contracts;
using Domino.DataLayer;
using Domino.DomainClasses;
using AutoMapper;
using Domino.ViewModels;
using Domino.Utility;
using Domino.Utility.Extensions;
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.DocumentBaseModels;
using Table = Domino.DomainClasses.DocumentBaseModels.Table;
using DynamicDocument = Domino.DomainClasses.DocumentBaseModels.DynamicDocument;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Represents folder service
    /// </summary>
    public class FolderService : IFolderService
    {
        /// <summary>
        /// The unit of work owns the tracked folder and tag sets. Nothing in this class saves until
        /// `_uow.Commit()` is called.
        /// </summary>
        private readonly IUnitOfWork _uow;
        private readonly IMapper _mapper;
        private readonly System.Data.Entity.IDbSet<Folder> _folders;
        private readonly System.Data.Entity.IDbSet<Tag> _tags;
        private readonly INoSqlContext _noSqlContext;

        /// <summary>
        /// Constrcutor
        /// </summary>
        /// <param name="uow"></param>
        /// <param name="mapper"></param>
        /// <param name="context"></param>
        public FolderService(IUnitOfWork uow, IMapper mapper, INoSqlContext context)
        {
            _uow = uow;
            _mapper = mapper;
            _noSqlContext = context;

            _folders = _uow.Set<Folder>();
            _tags = _uow.Set<Tag>();
        }

        /// <summary>
        /// The collection is chosen by name and period id. Table and document updates therefore
        /// reach only the period passed in.
        /// </summary>
        private MongoDB.Driver.IMongoCollection<Table> GetTableCollection(int periodId)
        {
            return _noSqlContext.Set<Table>("Table", periodId);
        }

        private MongoDB.Driver.IMongoCollection<DynamicDocument> GetDocumentCollection(int periodId)
        {
            return _noSqlContext.Set<DynamicDocument>("Document", periodId);
        }

        #region Folder
        /// <summary>
        /// Get folder select list
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public List<SelectItem> GetSelectList(TableInfoFilterModel model)
        {
            return GetFolders(model)
                .Select(f => new SelectItem { Text = f.Title, Value = f.Id })
                .ToList();
        }

        /// <summary>
        /// Get foldes
        /// </summary>
        /// <param name="model">Table info filter model</param>
        /// <returns>List of folders</returns>
        private List<Folder> GetFolders(TableInfoFilterModel model)
        {
            // Folders are scoped by owning company and controller. Both enums are cast to int so
            // they compare by numeric value.
            var query = _folders.Where(f => f.CreatedByCategoryId == model.CompanyId 
                && (int)f.ControllerName == (int)model.ControllerName);
            // Without a period, folders from every period of the company are returned.
            if (model.PeriodId.HasValue)
            {
                query = query.Where(f => f.PeriodId == model.PeriodId);
            }
            // Priority sets the display order. `UpdateFolders` rewrites it as 1..n on every save.
            return query.OrderBy(f => f.Priority).ToList();
        }

        /// <summary>
        /// Are titles unique
        /// </summary>
        /// <param name="folders"></param>
        /// <returns></returns>
        public ErrorMessage AreTitlesUnique(List<FolderSelectItem> folders)
        {
            // A null or empty list counts as unique. A null result always means "no error".
            if (!CollectionHelpers.HasItems(folders))
            {
                return null;
            }
            // Titles group by exact, case-sensitive match, so "Cash" and "cash" are not
            // duplicates. Only the first repeated title is reported.
            var repeatedFolderName = folders.GroupBy(g => g.Text)
                .ToList()
                .FirstOrDefault(g => g.Count() > 1);
            if (repeatedFolderName == null)
            {
                return null;
            }

            return new ErrorMessage
            {
                Code = ErrorCodes.RepeatedFolderName,
                KeyValues =
                {
                    new KeyValuePair
                    {
                        Key = Keys.FolderName,
                        Value = repeatedFolderName?.Key
                    }
                }
            };
        }
        /// <summary>
        /// Update folders
        /// </summary>
        /// <param name="model">Foldre group model</param>
        /// <returns>Deleted folders</returns>
        public List<int> UpdateFolders(FoldersGroupModel model)
        {
            // The filter is mapped from the group model. The loaded folders therefore share its
            // company, controller and period scope, and only those can be updated or deleted.
            var filterModel = _mapper.Map<TableInfoFilterModel>(model);
            var folders = GetFolders(filterModel);
            var priority = 0;
            // Priorities follow list order, including blank-text items that are later skipped.
            // Items A, "", B get 1, 2, 3, leaving a gap at 2.
            model.Folders.ForEach(i => { i.Priority = ++priority; });
            // Adds, updates and deletes are all staged first and then saved by one commit. New
            // folders have Id 0 and are absent from `folders`, so the removal step cannot pick
            // them up.
            AddNewFolders(model);
            UpdateFolders(folders, model);
            // Deleted ids are returned rather than handled here. The caller passes them to
            // `RefreshEntityFolders` to detach entities from these folders.
            var deletedFolders = RemoveFolders(folders, model);
            _uow.Commit();
            return deletedFolders;
        }

        /// <summary>
        /// Add new folders
        /// </summary>
        /// <param name="model">Folders group model</param>
        private void AddNewFolders(FoldersGroupModel model)
        {
            // Value 0 marks a folder to create. Items with empty text are neither created nor
            // kept.
            var folders = model.Folders.Where(f => f.Value == 0 && !string.IsNullOrEmpty(f.Text)).ToList();
            if (!CollectionHelpers.HasItems(folders))
            {
                return;
            }
            var newFolders = new List<Folder>();
            foreach(var folderSelectItem in folders)
            {
                // Company, controller and period come from the group model. Only the title and
                // priority come from the item.
                var folder = _mapper.Map<Folder>(model);
                folder.Priority = folderSelectItem.Priority;
                folder.Title = folderSelectItem.Text;
                newFolders.Add(folder);
            }
            if (CollectionHelpers.HasItems(newFolders))
            {
                _uow.AddThisRange(newFolders);
            }
        }

        /// <summary>
        /// Update folders
        /// </summary>
        /// <param name="folders">List of folders</param>
        /// <param name="model">Folders group model</param>
        private void UpdateFolders(List<Folder> folders, FoldersGroupModel model)
        {
            // Value > 0 refers to an existing folder. An id outside the loaded scope finds no
            // match and is ignored.
            var updatedFolders = model.Folders.Where(f => f.Value > 0 && !string.IsNullOrEmpty(f.Text)).ToList();
            if (!CollectionHelpers.HasItems(updatedFolders))
            {
                return;
            }
            foreach(var folderSelectItem in updatedFolders)
            {   
                var folder = folders.FirstOrDefault(f => f.Id == folderSelectItem.Value);
                if(folder != null)
                {
                    folder.Title = folderSelectItem.Text;
                    folder.Priority = folderSelectItem.Priority;
                    _uow.MarkAsChanged(folder);
                }
            }
        }

        /// <summary>
        /// Remove folders
        /// </summary>
        /// <param name="folders">Folders</param>
        /// <param name="model">Folders group model</param>
        /// <returns>Deleted folders</returns>
        private List<int> RemoveFolders(List<Folder> folders, FoldersGroupModel model)
        {
            var folderIds = folders.Select(f => f.Id).ToList();
            // This uses the same test as `UpdateFolders`, so omitting an existing folder or
            // blanking its text deletes it. Example: loaded {3, 5, 8} with items 3 and 8 returns
            // [5].
            var updatedFolderIds = model.Folders.Where(f => f.Value > 0 && !string.IsNullOrEmpty(f.Text)).Select(f => f.Value).ToList();
            var deletedFolders = folderIds.Except(updatedFolderIds).ToList();
            var folderProjects = folders.Where(f => deletedFolders.Contains(f.Id)).ToList();
            if (CollectionHelpers.HasItems(folderProjects))
            {
                // The deletion is only staged. The caller's `Commit` applies it.
                _uow.DeleteThisRange(folderProjects);
            }
            return deletedFolders;
        }

        /// <summary>
        /// Refresh entity folders
        /// </summary>
        /// <param name="deletedFolders">List of pratice planning organizer folders</param>
        /// <param name="controllerName">Controller name</param>
        /// <param name="referencePeriodId">Reference period identifier</param>
        public void RefreshEntityFolders(List<int> deletedFolders, ControllerName controllerName, int referencePeriodId)
        {
            // With null or empty input there is nothing to detach.
            if (deletedFolders == null || !CollectionHelpers.HasItems(deletedFolders))
            {
                return;
            }
            // Controllers not listed here leave their entities pointing at the deleted folder ids.
            switch (controllerName)
            {
                case ControllerName.PP:
                    RefreshPracticePlanningAdjustments(deletedFolders);
                    break;
                case ControllerName.PPB:
                    RefreshPracticePlanningBudgets(deletedFolders);
                    break;
                case ControllerName.Reports:
                    RefreshDashboardReports(deletedFolders);
                    break;
                case ControllerName.ExternalDocumentUploadsCategoryDocuments:
                    RefreshDynamicDocumentFolders(deletedFolders, referencePeriodId);
                    break;
                case ControllerName.ExternalSupportingSchedulesCategoryTables:
                    RefreshTableFolders(deletedFolders, referencePeriodId);
                    break;
                case ControllerName.ComparativeStatements:
                    RefreshFinancialStatements(deletedFolders);
                    break;
            }
        }

        /// <summary>
        /// Refresh practice planning adjustments
        /// </summary>
        /// <param name="deletedFolders">List of practice planning adjustment identifiers</param>
        private void RefreshPracticePlanningAdjustments(List<int> deletedFolders)
        {
            // FolderId 0 means "no folder". `OrganizeFolders` lists it as uncategorized.
            _uow.UpdateFromQuery<Adjustment>(a => deletedFolders.Contains(a.FolderId), a => new Adjustment { FolderId = 0 });
        }

        /// <summary>
        /// Refresh practice planning budgets
        /// </summary>
        /// <param name="deletedFolders">List of practice planning budget identifiers</param>
        private void RefreshPracticePlanningBudgets(List<int> deletedFolders)
        {
            _uow.UpdateFromQuery<ReportTemplate>(r => deletedFolders.Contains(r.FolderId), r => new ReportTemplate { FolderId = 0 });
        }

        /// <summary>
        /// Refresh comparative statements
        /// </summary>
        /// <param name="deletedFolders">List of financial statement identifiers</param>
        private void RefreshFinancialStatements(List<int> deletedFolders)
        {
            _uow.UpdateFromQuery<FinancialStatement>(r => deletedFolders.Contains(r.FolderId), r => new FinancialStatement { FolderId = 0 });
        }

        /// <summary>
        /// Get by id list
        /// </summary>
        /// <param name="idList"></param>
        /// <returns></returns>
        public List<Folder> GetByIdList(List<int> idList)
        {
            return _folders.Where(f => idList.Contains(f.Id)).ToList();
        }

        #endregion

        #region Copy Records

        /// <summary>
        /// Copy folders
        /// </summary>
        /// <param name="sourcePeriodId">Source period identifier</param>
        /// <param name="destinationPeriodId">Destination period identifier</param>
        /// <param name="controllers">List of controllers</param>
        /// <param name="userId">User identifier</param>
        /// <returns>List of copy record connections</returns>
        public List<CopyRecordsConnection<int>> CopyFolders(int sourcePeriodId, int destinationPeriodId, List<ControllerName> controllers, string userId)
        {
            // Controllers are sent to the procedure as a list of their numeric enum values.
            return _uow.CallProcedure<CopyRecordsConnection<int>>("SpCopyPeriodFolders", new DataLayer.ProcedureInputs.SpCopyPeriodFoldersInput
            {
                SourcePeriodId = sourcePeriodId,
                DestinationPeriodId = destinationPeriodId,
                UserId = userId,
                Controllers = controllers.Select(c => new DataLayer.SqlUserDefinedDataTypes.DbIdListModel { Id = (int)c }).ToList()
            }, false).ToList();
        }

        #endregion

        /// <summary>
        /// Get section folders
        /// </summary>
        /// <param name="controllerName">Controller name</param>
        /// <param name="periodId">Period identifier</param>
        /// <param name="companyId">Company identifier</param>
        /// <returns>List of folders</returns>
        public List<Folder> GetSectionFolders(ControllerName controllerName, int periodId = 0, int companyId = 0)
        {
            // A non-zero period takes precedence and `companyId` is then ignored. With both at 0,
            // only folders whose company id is 0 match.
            if (periodId != 0)
            {
                return _folders.Where(f => (int)f.ControllerName == (int)controllerName && f.PeriodId == periodId).ToList();
            }
            return _folders.Where(f => (int)f.ControllerName == (int)controllerName && f.CreatedByCategoryId == companyId).ToList();
        }

        /// <summary>
        /// Refresh dynamic folders
        /// </summary>
        /// <param name="deletedFolders">List of deleted folder identifiers</param>
        /// <param name="referencePeriodId">Reference period identifier</param>
        private void RefreshDynamicDocumentFolders(List<int> deletedFolders, int referencePeriodId)
        {
            // Only the collection for `referencePeriodId` is updated. Documents in other periods
            // keep the deleted folder id.
            var filter = MongoDB.Driver.Builders<DynamicDocument>.Filter.In(x => x.FolderId, deletedFolders);
            var update = MongoDB.Driver.Builders<DynamicDocument>.Update.Set(x => x.FolderId, 0);
            GetDocumentCollection(referencePeriodId).UpdateMany(filter, update);
        }

        /// <summary>
        /// Refresh table folders
        /// </summary>
        /// <param name="deletedFolders">List of deleted folder identifiers</param>
        /// <param name="referencePeriodId">Reference period identifier</param>
        private void RefreshTableFolders(List<int> deletedFolders, int referencePeriodId)
        {
            // This is the same rule as for documents, applied to the period's table collection.
            var filter = MongoDB.Driver.Builders<Table>.Filter.In(x => x.FolderId, deletedFolders);
            var update = MongoDB.Driver.Builders<Table>.Update.Set(x => x.FolderId, 0);
            GetTableCollection(referencePeriodId).UpdateMany(filter, update);
        }

        /// <summary>
        /// Refresh dashboard reports
        /// </summary>
        /// <param name="deletedFolders">Deleted folders</param>
        private void RefreshDashboardReports(List<int> deletedFolders)
        {
            _uow.UpdateFromQuery<Tree>(r => deletedFolders.Contains(r.FolderId), r => new Tree { FolderId = 0 });
        }

        #region Tags

        /// <summary>
        /// Folders that hold entities (0: entities with no folder), ordered by priority and paged
        /// </summary>
        /// <returns>The page of folders and the count of all of them</returns>
        public Tuple<List<FolderViewModel>, int> OrganizeFolders(List<Folder> folders, List<int> usedFolders, SortDirection sortDirection,
            int pageNumber, int pageSize)
        {
            // Null folders are treated as empty, but `usedFolders` must not be null. Folders
            // holding no entities are dropped before sorting.
            var result = (folders ?? new List<Folder>())
                .Where(f => usedFolders.Contains(f.Id))
                .Select(f => new FolderViewModel { Id = f.Id, Title = f.Title, Priority = f.Priority })
                .OrderBy(nameof(FolderViewModel.Priority), (int)sortDirection)
                .ToList();

            // The uncategorized entry is appended after sorting, so it is always last in either
            // direction. Its `int.MaxValue` priority only matters if the list is re-sorted later.
            if (usedFolders.Contains(0))
            {
                result.Add(new FolderViewModel { Id = 0, Title = Titles.UnCategorized, Priority = int.MaxValue });
            }

            // The count is taken before paging and includes the uncategorized entry. Example: 12
            // rows with page size 5 give a page of at most 5 and a count of 12.
            return new Tuple<List<FolderViewModel>, int>(result.Paging(pageNumber, pageSize).ToList(), result.Count);
        }

        /// <summary>
        /// Get tags
        /// </summary>
        /// <param name="model">Table info filter model</param>
        /// <returns>List of tag names</returns>
        public List<string> GetTags(TableInfoFilterModel model)
        {
            // A tag is visible to a company if the company created it or it is a default for the
            // company's type.
            return _tags.Where(t => (int)t.ControllerName == (int)model.ControllerName && (t.CreatedByCategoryId == model.CompanyId 
                    || (t.DefaultForCompanyType.HasValue && (int?)t.DefaultForCompanyType == (int?)model.CompanyType)))
                .Select(t => t.Title)
                .ToList();
        }

        /// <summary>
        /// Get tag select list
        /// </summary>
        /// <param name="controllerName">Controller name</param>
        /// <param name="companyId">Company identifier</param>
        /// <param name="companyType">Company type</param>
        /// <returns>List of select items</returns>
        public List<SelectItem> GeTTagsSelectList(ControllerName controllerName, int companyId, CompanyType companyType)
        {
            return _tags.Where(t => (int)t.ControllerName == (int)controllerName && 
                (t.CreatedByCategoryId == companyId 
                    || (t.DefaultForCompanyType.HasValue && (int)t.DefaultForCompanyType == (int)companyType)))
                .Select(t => new SelectItem { Text = t.Title, Value = t.Id })
                .ToList();
        }

        /// <summary>
        /// Get tag
        /// </summary>
        /// <param name="title">Title</param>
        /// <param name="controllerName">Controller name</param>
        /// <param name="companyId">Company identifier</param>
        /// <param name="companyType">Company type</param>
        /// <returns>Tag</returns>
        public Tag GetTag(string title, ControllerName controllerName, int companyId, CompanyType companyType)
        {
            return _tags.FirstOrDefault(t => (int)t.ControllerName == (int)controllerName && t.Title == title &&
                (t.CreatedByCategoryId == companyId
                    || (t.DefaultForCompanyType.HasValue && (int)t.DefaultForCompanyType == (int)companyType)));
        }

        /// <summary>
        /// Get tags
        /// </summary>
        /// <param name="titles">List of title</param>
        /// <param name="controllerName">Controller name</param>
        /// <param name="companyId">Company identifier</param>
        /// <param name="companyType">Company type</param>
        /// <returns>List of tags</returns>
        public List<Tag> GetTags(List<string> titles, ControllerName controllerName, int companyId, CompanyType companyType)
        {
            return _tags.Where(t => (int)t.ControllerName == (int)controllerName && titles.Contains(t.Title) && 
                (t.CreatedByCategoryId == companyId
                    || (t.DefaultForCompanyType.HasValue && (int)t.DefaultForCompanyType == (int)companyType)))
                .ToList();
        }

        /// <summary>
        /// Manage tags
        /// </summary>
        /// <param name="tags">List of tags</param>
        /// <param name="controllerName">Controller name</param>
        /// <param name="companyId">Company identifier</param>
        /// <param name="companyType">Company type</param>
        /// <param name="userId">User identifier</param>
        /// <returns>List of tag identifiers</returns>
        public List<int> ManageTags(List<string> tags, ControllerName controllerName, int companyId, CompanyType companyType, string userId)
        {
            // Titles are matched exactly against the visible tags. A title equal to a default tag
            // reuses that tag instead of creating a copy.
            var tagSelectList = GeTTagsSelectList(controllerName, companyId, companyType);
            var tagTexts = tagSelectList.Select(t => t.Text);
            // `Except` also removes repeated titles in the input, so each new title is created
            // once.
            var newTags = tags.Except(tagTexts).ToList();
            if (CollectionHelpers.HasItems(newTags))
            {
                tagSelectList.AddRange(AddNewTags(newTags, controllerName, companyId, userId));
            }
            // The result holds only ids for requested titles. Visible tags that were not asked for
            // are left out.
            return tagSelectList.Where(t => tags.Contains(t.Text)).Select(t => t.Value).ToList();
        }

        /// <summary>
        /// Add new tags
        /// </summary>
        /// <param name="newTags">List of tag titles</param>
        /// <param name="controllerName">Controller name</param>
        /// <param name="companyId">Company identifier</param>
        /// <param name="userId">User identifier</param>
        /// <returns>List of select items</returns>
        private List<SelectItem> AddNewTags(List<string> newTags, ControllerName controllerName, int companyId, string userId)
        {
            var tags = new List<Tag>();
            newTags.ForEach(t => {
                // New tags are always owned by the company and never become defaults for a company
                // type.
                tags.Add(new Tag
                {
                    CreatedByCategoryId = companyId,
                    CreatedByUserId = userId,
                    ControllerName = controllerName,
                    Title = t
                });
            });
            _uow.AddThisRange(tags);
            // The commit must come before the ids are read, because generated keys are filled in
            // on save. It also saves any other changes pending in the unit of work.
            _uow.Commit();

            return tags.Select(t => new SelectItem
            {
                Text = t.Title,
                Value = t.Id
            }).ToList();
        }

        /// <summary>
        /// Delete tag
        /// </summary>
        /// <param name="tag">Tag</param>
        public void DeleteTag(Tag tag)
        {
            // The tag is removed and saved at once, independently of any other pending batch.
            _tags.Remove(tag);
            _uow.Commit();
        }

        #endregion
    }
}
