using Domino.CommonResource.Attributes;

namespace Domino.CommonResource.Enums
{
    public enum CompanySettingKey
    {
        /// <summary>
        /// مقدار نامشخص
        /// </summary>
        Unknown = 0,
        /// <summary>
        /// استایل های تنظیم شده توسط کاربر
        /// </summary>
        CustomStyles = 0x02,
        /// <summary>
        /// پروفایل جستجوی کاربر
        /// </summary>
        SearchProfile = 0x03,
        /// <summary>
        /// فعال سازی گزارشگری مجازی
        /// </summary>
        XbrlActivation = 0x04,
        /// <summary>
        /// Numbering skips 1; these continue at 5 and 6.
        /// </summary>
        AutoSetComparativesForImperoStatementFs = 5,
        AutoSetComparativesForImperoStatementTb = 6,
        /// <summary>
        /// Alias of SearchProfile: both equal 3, so they compare equal and only one name can appear
        /// in a switch.
        /// </summary>
        SearchProfiles = SearchProfile
    }
}
