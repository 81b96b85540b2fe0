namespace Domino.ServiceLayer
{
    /// <summary>
    /// تعداد رکوردهایی که پس از جابجایی اولویت قالب های جدول در پاسخ برگردانده می شوند
    /// (همان 23 و 24 که دیگر سرویس ها برای جابجایی اولویت پیش و پس از حذف می فرستند)
    /// </summary>
    internal enum ActionLogNameId
    {
        ChangeTableTemplatePriority = 23,
        ChangeTableTemplatePriorityAfterDelete = 24
    }
}
