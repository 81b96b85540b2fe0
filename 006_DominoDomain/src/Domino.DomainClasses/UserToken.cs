/*
 * Stores the current token data for a user name, with company, period, expiry and a permission
 * list kept as JSON; Permissions parses that list on each read and UpdatePermissions replaces it.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Domino.DomainClasses
{
    public class UserToken : ISqlEntity , IUserNameHolder
    {
        /// <summary>
        /// The user name is the primary key and is supplied by the application rather than
        /// generated by the database, so each user name has one token row.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None), Key]
        public string UserName { get; set; }
        public string UserId { get; set; }
        public int CompanyId{get;set;}
        public int PeriodId{get;set;}
        public string Value { get; set; }
        public string MiniValue { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ExpireDate { get; set; }
        public string PermissionList { get; set; }
        public CustomHttpStatusCodes? ErrorCode { get; set; }
        public string SessionId { get; set; }
        public string Aft { get; set; }

        [NotMapped]
        public List<PermissionType> Permissions { get { return PermissionList.ListFromJson<PermissionType>(); } }
        public void UpdatePermissions(List<PermissionType> permissions)
        {
            PermissionList = permissions.ListToJson();
        }

    }

}
