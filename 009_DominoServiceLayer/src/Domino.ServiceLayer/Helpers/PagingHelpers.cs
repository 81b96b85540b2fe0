namespace Domino.ServiceLayer
{
    /// <summary>
    /// محاسبه صفحه بندی برای فراخوانی رویه های ذخیره شده
    /// </summary>
    public static class PagingHelpers
    {
        /// <summary>
        /// [0] تعداد سطرهای رد شده پیش از صفحه، [1] اندازه صفحه
        /// </summary>
        public static int[] CalculatePagingData(this int pageNumber, int pageSize)
        {
            var skip = pageNumber > 1 ? (pageNumber - 1) * pageSize : 0;
            return new[] { skip, pageSize };
        }
    }
}
