using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Provides methods for Access data access layer.
    /// </summary>
    public interface IAccessService
    {
        /// <summary>
        /// Checks uniqueness of an access name.
        /// </summary>
        /// <param name="id">Access id.</param>
        /// <param name="value">Access name.</param>
        /// <returns>True if the access is unique; otherwise false.</returns>
        bool IsAccessNameUnique(int id, string value);

        /// <summary>
        /// Filters access for a company.
        /// </summary>
        /// <param name="model">Model that has filter parameters.</param>
        /// <returns>Returns the filtered list.</returns>
        PageModel<AccessViewModel> FilterBy(AccessFilterModel model);

        /// <summary>
        /// Creates a new access with its permissions.
        /// </summary>
        /// <param name="model">Model to create a new access.</param>
        /// <returns>Returns model of the created access.</returns>
        ResponseModel<AccessViewModel> Create(AccessAddModel model);

        /// <summary>
        /// Updates the access by calling DataLayer method.
        /// </summary>
        /// <param name="model">Model to update the access.</param>
        /// <returns>Return model holds data to show after user triggers update command.</returns>
        ResponseModel<AccessViewModel> Update(AccessViewModel model);

        /// <summary>
        /// Deletes the access if it is possible.
        /// </summary>
        /// <param name="id">Id of the access that is wanted to be deleted.</param>
        /// <returns>Return model holds data to show after user triggers delete command.</returns>
        ResponseModel<AccessViewModel> Delete(int id);

        /// <summary>
        /// Prepares access permissions tree and hands it over to consumer.
        /// </summary>
        /// <param name="accessId">Id of the access of which permissions are wanted to be prepared.</param>
        /// <returns>Returns permission types with their permissions in a list.</returns>
        List<PermissionTypeItem> GetPermissionTree(int accessId);

        /// <summary>
        /// Generates a select list of existing accesses.
        /// </summary>
        /// <returns>Returns the select list items as a list.</returns>
        List<AccessItem> AccessSelectList();

        /// <summary>
        /// Finds users who are linked to accesses that have interested permission.
        /// </summary>
        /// <param name="permissionType">Interested permission.</param>
        /// <returns>List of userIds.</returns>
        List<string> GetUsersHavingPermission(PermissionType permissionType);
    }
}
