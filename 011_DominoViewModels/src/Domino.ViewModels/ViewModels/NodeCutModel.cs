using Domino.CommonResource.Enums;

namespace Domino.ViewModels.ViewModels
{
    /// <summary>
    /// مدل انتقال گره جداشده
    /// </summary>
    public class NodeCutModel
    {
        /// <summary>
        /// شماره گره
        /// </summary>
        public int NodeId { get; set; }
        /// <summary>
        /// شماره شاخه جدید
        /// </summary>
        public int NewParentId { get; set; }
        /// <summary>
        /// شماره دوره
        /// </summary>
        public int PeriodId { get; set; }
        /// <summary>
        /// شماره شرکت
        /// </summary>
        public int CompanyId { get; set; }
        /// <summary>
        /// نوع شرکت
        /// </summary>
        public CompanyType CompanyType { get; set; }
        /// <summary>
        /// شماره کاربر
        /// </summary>
        public string UserId { get; set; }
    }
}
