using Domino.CommonResource.Contracts;

namespace Domino.Utility.Extensions
{
    public static class UserNameHolderExtensions
    {
        public static bool IsSystemAdmin<T>(this T userNameHolder) where T : IUserNameHolder
        {
            return userNameHolder.UserName.IsSystemAdmin();
        }

        public static bool IsSystemAdmin(this string userName)
        {
            // Case is ignored, so any casing of the admin name matches; a null userName throws.
            return userName.ToLower() == "CfgUsrAd".ToLower();
        }

        /// <summary>
        /// نام کاربری مدیر سیستم
        /// </summary>
        public static string GetSystemAdminUsername()
        {
            // Must stay equal to the name compared in IsSystemAdmin.
            return "CfgUsrAd";
        }

        /// <summary>
        /// نام کاربری کاربر سامانه ورود یکپارچه (SSO) که گذرواژه آن منقضی نمی شود
        /// </summary>
        public static string GetSSOUsername()
        {
            return "CfgUsrSSO";
        }
    }
}
