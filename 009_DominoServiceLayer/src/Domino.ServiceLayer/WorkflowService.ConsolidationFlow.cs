using System.Collections.Generic;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;

namespace Domino.ServiceLayer
{
    public partial class WorkflowService
    {
        /// <summary>
        /// گام های تلفیق یک دوره گروه: وضعیت مشترک گام ها (سرویس مالک، مدل تلفیق، پیشرفت فرایند)
        /// </summary>
        private sealed partial class ConsolidationFlow
        {
            /// <summary>
            /// UsedInFormulaIds starts empty, so the recalculation step can run even when no
            /// pre-consolidation snapshot was taken.
            /// </summary>
            public ConsolidationFlow(WorkflowService owner, ConsolidationProcessModel model, ProcessingUpdateModel processingUpdate)
            {
                Owner = owner;
                Model = model;
                ProcessingUpdate = processingUpdate;
                UsedInFormulaIds = new List<KeyValuePair>();
            }

            /// <summary>سرویس گردش کاری که گام ها را اجرا می کند</summary>
            private WorkflowService Owner { get; }

            /// <summary>مدل تلفیق دوره گروه</summary>
            private ConsolidationProcessModel Model { get; }

            /// <summary>پیشرفت فرایند در مدیر فرایندها</summary>
            private ProcessingUpdateModel ProcessingUpdate { get; }

            /// <summary>آیا فرایند (بی خطا و لغو نشده) ادامه می یابد</summary>
            private bool HasData { get; set; }

            /// <summary>مقادیر به کار رفته در فرمول ها پیش از تلفیق (برای یافتن فرمول های تغییر یافته)</summary>
            private List<KeyValuePair> UsedInFormulaIds { get; set; }
        }
    }
}
