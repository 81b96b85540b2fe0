/*
 * Holds a titled group of leaf usages and maps each node use type to a fixed Persian display
 * label.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels.ViewModels
{
    /// <summary>
    /// آیتمهای وابستگی
    /// </summary>
    public class ReportGroup
    {
        /// <summary>
        /// عنوان
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// آیتمهای آن
        /// </summary>
        public List<LeafUsage> ReportItems { get; set; }
        /// <summary>
        /// متن عنوان گره
        /// </summary>
        /// <param name="type">نوع استفاده گره</param>
        public string GetTitleForNodes(NodeUseType type)
        {
            // NoteProperty, NotePropertyTo and NotePropertyFrom share one label, so the returned
            // text alone cannot tell those three kinds apart.
            switch (type)
            {
                case NodeUseType.FreeFormula:
                    return "فرمول";
                case NodeUseType.ReferenceNote:
                    return "بند سند";
                case NodeUseType.ReferenceAccount:
                    return "حساب مقابل";
                case NodeUseType.ReferenceAmount:
                    return "مقدار";
                case NodeUseType.ReferenceNoteFormula:
                    return "فرمول بند";
                case NodeUseType.ReferenceFreeFormula:
                    return "فرمول گره";
                case NodeUseType.ReferenceTable:
                    return "قالب جدول";
                case NodeUseType.ReferenceBranch:
                    return "گره شاخه";
                case NodeUseType.Balance: return "نگاشت تراز";
                case NodeUseType.NoteProperty: return "نگاشت گره";
                case NodeUseType.NotePropertyTo: return "نگاشت گره";
                case NodeUseType.NotePropertyFrom: return "نگاشت گره";
                case NodeUseType.Standard: return "الگوی نگاشت";
                // Any unmatched type yields an empty string rather than null or an exception, so
                // callers can detect an unlabelled type by checking for emptiness.
                default:
                    return "";
            }
        }
    }
}
