using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels.ViewModels.Tree
{
    /// <summary>
    /// پارامترهای بررسی شرایط فهرست
    /// </summary>
    public class NodeCheckModel
    {
        /// <summary>
        /// سازنده کلاس
        /// </summary>
        public NodeCheckModel()
        {
            // Both lists start empty, so the code can add to them or loop over them without a null
            // check. A later explicit null still replaces them.
            NodeIdList = new List<int>();
            CodeList = new List<SelectItem>();
        }
        /// <summary>
        /// نوع بررسی
        /// </summary>
        public TreeCheckType CheckType { get; set; }
        /// <summary>
        /// شماره گره
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// شماره دوره
        /// </summary>
        public int PeriodId { get; set; }
        /// <summary>
        /// شماره استاندارد
        /// </summary>
        public int? StandardId { get; set; }
        /// <summary>
        /// نام
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// شماره والد
        /// </summary>
        public int? ParentId { get; set; }
        /// <summary>
        /// شماره شرکت
        /// </summary>
        public int? CompanyId { get; set; }
        /// <summary>
        /// شماره گره های فرزند حذف شونده
        /// </summary>
        public List<int> NodeIdList { get; set; }
        /// <summary>
        /// شماره دوره زمانی
        /// </summary>
        public int CurrentPeriodId { get; set; }
        /// <summary>
        /// مجموعه کدها
        /// </summary>
        public List<SelectItem> CodeList { get; set; }
    }
}
