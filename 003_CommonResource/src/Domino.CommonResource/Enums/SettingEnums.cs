/*
 * Groups two setting enums as nested types of a static class, so outside code names them
 * SettingEnums.ScopeAction and SettingEnums.SettingMenu.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    // SettingEnums is used as a type (using static Domino.CommonResource.Enums.SettingEnums)
    public static class SettingEnums
    {
    public enum ScopeAction
    {
        All = 0,
        Root,
        Group
    }

    [ResourceEnum(ArrayName = "settingMenus")]
    public enum SettingMenu
    {
        [ResourceEnumField(FaName = "نامشخص")]
        NoName = 0,
        [ResourceEnumField(FaName = "اطلاعات پایه")]
        BasicInfo = 1,
        [ResourceEnumField(FaName = "یادداشت های همراه")]
        Notes = 2,
        /// <summary>
        /// Operation takes 3, one above Notes (2), then Reports is 4, Trees 5 and Users 6;
        /// inserting a member above shifts each later value.
        /// </summary>
        [ResourceEnumField(FaName = "عملیات")]
        Operation,
        [ResourceEnumField(FaName = "گزارشات")]
        Reports,
        [ResourceEnumField(FaName = "درختواره ها")]
        Trees,
        [ResourceEnumField(FaName = "کاربران")]
        Users
    }
}
}
