/*
 * Top-level menus valued 0 to 8 with Persian labels; NoName (0) is the default.
 */
using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "menus")]
    public enum Menu
    {
        [ResourceEnumField(FaName = "نامشخص")]
        NoName = 0,

        /// <summary>
        /// The labels from BasicInfo through Tables are the same strings ControllerName uses as
        /// Group values. No ControllerName group uses the labels of Home or NoName.
        /// </summary>
        [ResourceEnumField(FaName = "اطلاعات پایه")]
        BasicInfo = 1,

        [ResourceEnumField(FaName = "یادداشت های همراه")]
        Notes = 2,

        [ResourceEnumField(FaName = "عملیات")]
        Operation = 3,

        [ResourceEnumField(FaName = "گزارشات")]
        Reports = 4,

        [ResourceEnumField(FaName = "درختواره ها")]
        Trees = 5,

        [ResourceEnumField(FaName = "کاربران")]
        Users = 6,

        [ResourceEnumField(FaName = "محاسبات")]
        Tables = 7,
        [ResourceEnumField(FaName = "صفحه اصلی")]
        Home = 8
    }
}
