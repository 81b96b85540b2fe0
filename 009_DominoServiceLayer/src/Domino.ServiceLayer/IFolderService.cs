/*
 * Declares the operations on folders and tags, scoped by controller name, company and period:
 * select lists, title checks, updates to folder groups, copying between periods, paging of folder
 * views, and creating and deleting tags.
 */
using Domino.CommonResource.Enums;
using Domino.DomainClasses;
using Domino.ViewModels;
using System;
using System.Collections.Generic;

namespace Domino.ServiceLayer
{
    public interface IFolderService
    {
        #region Page
        List<SelectItem> GetSelectList(TableInfoFilterModel model);
        #endregion

        #region Title
        ErrorMessage AreTitlesUnique(List<FolderSelectItem> folders);
        #endregion

        #region Folder Group CRUD
        /// <summary>
        /// UpdateFolders returns a list of ints, and RefreshEntityFolders takes deletedFolders as a
        /// list of ints together with a controller name and a reference period.
        /// </summary>
        List<int> UpdateFolders(FoldersGroupModel model);
        void RefreshEntityFolders(List<int> deletedFolders, ControllerName controllerName, int referencePeriodId);
        #endregion

        #region Get
        List<Folder> GetByIdList(List<int> idList);
        #endregion

        #region Copy
        List<CopyRecordsConnection<int>> CopyFolders(int sourcePeriodId, int destinationPeriodId, 
            List<ControllerName> controllers, string userId);
        #endregion

        #region Get
        /// <summary>
        /// periodId and companyId fall back to the int default of zero when omitted.
        /// </summary>
        List<Folder> GetSectionFolders(ControllerName controllerName, int periodId = default(int), int companyId = default(int));
        #endregion

        #region User Interface
        /// <summary>
        /// Returns the organized folder view models paired with an int, given the used-folder ids,
        /// the sort direction, and the page number and size.
        /// </summary>
        Tuple<List<FolderViewModel>, int> OrganizeFolders(List<Folder> folders, List<int> usedFolders, SortDirection sortDirection,
            int pageNumber, int pageSize);
        #endregion

        #region Get Available Tags
        List<string> GetTags(TableInfoFilterModel model);
        List<SelectItem> GeTTagsSelectList(ControllerName controllerName, int companyId, CompanyType 
            companyType);
        #endregion

        #region Tag CRUD
        Tag GetTag(string title, ControllerName controllerName, int companyId, CompanyType companyType);
        List<Tag> GetTags(List<string> titles, ControllerName controllerName, int companyId, CompanyType
            companyType);
        /// <summary>
        /// Takes the tag titles and the user id along with the scope, and returns a list of ints.
        /// </summary>
        List<int> ManageTags(List<string> tags, ControllerName controllerName, int companyId, CompanyType
            companyType, string userId);
        void DeleteTag(Tag tag);
        #endregion
    }
}
