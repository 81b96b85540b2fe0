namespace Domino.ViewModels
{
    /// <summary>
    /// مدل تغییرات نسخه
    /// </summary>
    public class ChangeLogViewModel
    {
        /// <summary>
        /// شناسه
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// شناسه نسخه
        /// </summary>
        public int AppVersionId { get; set; }
        /// <summary>
        /// عنوان
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// کد موجودیت
        /// </summary>
        public string ItemNumber { get; set; }
    }
}
