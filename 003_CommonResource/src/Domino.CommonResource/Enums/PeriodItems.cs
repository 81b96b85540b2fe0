using Domino.CommonResource.Attributes;
using System.Web;

namespace Domino.CommonResource.Enums
{
    [ResourceEnum(ArrayName = "periodItems")]
    public enum PeriodItems
    {
        [ResourceEnumField(FaName = "نگاشت کدهای تراز")]
        MappingTemplate = 1,
        [ResourceEnumField(FaName = "اسناد تعدیل")]
        Adjustment = 2,
        [ResourceEnumField(FaName = "مقادیر گره های فرعی(حذف مقادیر موجود)")]
        NodeValues = 3,
        [ResourceEnumField(FaName = "مجله ها و قالب های جدول ")]
        Magazine = 4,
        [ResourceEnumField(FaName = "فرمول های درختواره(حذف فرمول های موجود)")]
        NodeFormulas = 5,
        [ResourceEnumField(FaName = "فایل های تراز")]
        BalanceSheet = 6,
        [ResourceEnumField(FaName = "روال های محاسباتی ")]
        ComputationDynamicDocuments = 7,
        [ResourceEnumField(FaName = "روال های تسهیم")]
        ApportionmentDynamicDocuments = 8,
        [ResourceEnumField(FaName = "مجله ها")]
        FinancialStatement = 9, //مجله ها 
        [ResourceEnumField(FaName = "قالب های جدول")]
        ReportTemplate = 10, //قالب های جدول
        [ResourceEnumField(FaName = "درصدهای مالکیت(حذف درصدهای موجود)")]
        OwnershipPercentage = 11,
        [ResourceEnumField(FaName = "درختواره های اختصاصی")]
        PrivateTrees = 12,
        [ResourceEnumField(FaName = "درختواره های غیراختصاصی")]
        InheritableTrees = 13,
        [ResourceEnumField(FaName = "نگاشت گره ها")]
        NodeMapping = 14,
        [ResourceEnumField(FaName = "شرکت های تابعه")]
        Companies = 15,
        [ResourceEnumField(FaName = "جدول های محاسباتی")]
        DynamicTables = 16,
        [ResourceEnumField(FaName = "الگوی نگاشت تراز")]
        MappingRules = 17,
    }
}
