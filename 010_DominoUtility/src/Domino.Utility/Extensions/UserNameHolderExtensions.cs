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
            return userName.ToLower() == "CfgUsrAd".ToLower();
        }
    }
}
