namespace Domino.ViewModels.ViewModels.DynamicForm
{
    /// <summary>
    /// مدل دریافت درخواست حذف داده های فرم های اطلاعاتی
    /// </summary>
    public class FormDataDeleteModel : IdNameHolderModel<int>
    {
        /// <summary>
        /// شماره فرم اطلاعاتی
        /// </summary>
        public int FormId { get; set; }
        /// <summary>
        /// شماره شرکت
        /// </summary>
        public int CompanyId { get; set; }
    }
}
