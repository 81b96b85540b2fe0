/*
 * Mapping error kinds valued 1 to 5, each with a Persian Description.
 */
using System.ComponentModel;

namespace Domino.CommonResource.Enums
{
    public enum NodeMappingErrorType
    {
        [Description("کد حساب متناظر در درختواره مقصد موجود نمی باشد")]
        NodeNotFound = 1,
        [Description("کد حساب متناظر در درخت مقصد مربوط به یک شاخه بوده و امکان انجام نگاشت روی آن وجود ندارد")]
        NodeIsBranch,
        [Description("گره والد مقصد یک شاخه مشمول تلفیق است")]
        Error_ConsolidateParent = 3,
        [Description("نوع حساب مبدا و مقصد مطابقت ندارد")]
        Error_MisMatch = 4,
        /// <summary>
        /// None, labelled as no error, is 5 rather than 0. Since 0 has no name, a default value is
        /// not None.
        /// </summary>
        [Description("بدون خطا")]
        None = 5
    }
}
