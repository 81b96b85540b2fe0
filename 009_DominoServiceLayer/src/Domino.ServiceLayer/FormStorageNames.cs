using Domino.CommonResource.Constants;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// نام پرونده های نگهداری فرم های اطلاعات شرکت ها و مقادیر آن ها
    /// </summary>
    public static class FileNames
    {
        /// <summary>
        /// پوشه فرم ها و مقادیر آن ها (مقادیر هر فرم در پرونده ای به نام شناسه فرم)
        /// </summary>
        public const string FormEntities = "FormEntities";

        /// <summary>
        /// پرونده تعریف فرم ها
        /// </summary>
        public const string Forms = "Forms";
    }

    /// <summary>
    /// مسیرهای پرونده های فرم ها
    /// </summary>
    public static class PathHelpers
    {
        /// <summary>
        /// پوشه پرونده های موقت
        /// </summary>
        public const string TemporaryFiles = DownloadPaths.GeneralTempFilePath;

        /// <summary>
        /// شناسه پرونده پیوست یک فیلد از مقدار فرم یک شرکت
        /// </summary>
        public static string ComposeFormValueFilePath(int companyId, int fieldOrder, int valueId)
        {
            // Segments run company, value, field, unlike the parameter order: companyId 5,
            // fieldOrder 2, valueId 17 give "5/17/2".
            return $"{companyId}/{valueId}/{fieldOrder}";
        }
    }
}
