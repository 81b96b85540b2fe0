/*
 * Carries a user id and a list of company tree nodes with their access items, plus creator info
 * and a name. AccessList starts empty so it can be filled directly.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class UserAccessUpdateModel : ICreatedByInfo, INameHolder
    {
        public UserAccessUpdateModel()
        {
            AccessList = new List<UserAccessInCompanyModel>();
        }
        public string UserId { get; set; }
        public List<UserAccessInCompanyModel> AccessList { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        public string Name { get; set; }
    }
}
