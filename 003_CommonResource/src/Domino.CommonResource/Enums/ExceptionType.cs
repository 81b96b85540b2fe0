/*
 * Error categories stored in a byte, each with a Persian Description, valued 0 to 4.
 */
using System.ComponentModel;

namespace Domino.CommonResource.Enums
{
    public enum ExceptionType : byte
    {
        /// <summary>
        /// Unhandled is 0, which is the default, and is also named Other.
        /// </summary>
        [Description("خطای ناشناخته")]
        Unhandled = 0,

        [Description("خطای سرریز حافظه")]
        OutOfMemory = 1,

        [Description("خطا در خواندن/نوشتن فایل یا ورودی")]
        FileReadWriteException = 2,

        [Description("خطای پر شدن فضای هارد دیسک")]
        OutOfDiskSpace = 3,

        [Description("خطا در دیتابیس لایت")]
        LiteDbException = 4,
        /// <summary>
        /// DataBase, DiskIOError and DiskIsFull alias 4, 2 and 3 respectively.
        /// </summary>
        DataBase = LiteDbException,
        DiskIOError = FileReadWriteException,
        DiskIsFull = OutOfDiskSpace,
        Other = Unhandled
    }
}
