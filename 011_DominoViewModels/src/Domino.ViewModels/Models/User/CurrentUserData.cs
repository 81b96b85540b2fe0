using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
namespace Domino.ViewModels
{
    /// <summary>
    /// This class contains 4 necessary user infos(User, Company, Period, PermissionTypes)
    /// that is loaded on logged in action
    /// </summary>
    public class CurrentUserData : ITokenData
    {
        #region Constructor

        /// <summary>
        /// PermissionTypes starts empty. Because it is JsonIgnore, it is never serialised, so a
        /// copy rebuilt from JSON holds only this empty list.
        /// </summary>
        public CurrentUserData()
        {   
            PermissionTypes = new List<PermissionType>();
        }

        #endregion

        #region getters and setters

        public IUserInfo User { get; set; }
        public ICompanyInfo Company { get; set; }
        public IPeriodInfo Period { get; set; }

        [JsonIgnore]
        public List<PermissionType> PermissionTypes { get; set; }

        #endregion
    }
}
