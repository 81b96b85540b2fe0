using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    /// <summary>
    /// A useful user info to make thru different controller actions
    /// </summary>
    public class UserInfo : IUserInfo, IUserNameHolder
    {
        #region getter and setters

        /// <summary>
        /// ActivePriodsList below is not initialised, so it stays null until assigned.
        /// </summary>
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public int CompanyId { get; set; }
        public bool ForceToChangePassword { get; set; }
        public StateType State { get; set; }
        /// <summary>
        /// All Active attached periods from all companis that this user is attached to
        /// </summary>
        public List<ActivePeriod> ActivePriodsList { get; set; }
        #endregion
    }

    /// <summary>
    /// A reduced view holding only id and names, with no company, state or periods.
    /// </summary>
    public class UserInfoViewModel : IUserNameHolder
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
    }
}
