/*
 * Holds Persian header texts for report columns and action-log items, one string constant each,
 * with no behaviour of its own. Most field names repeat those in ReportsColumnNames, which gives
 * the matching row property, but the two classes are tied only by that naming, and nothing here
 * keeps them in step.
 */
namespace Domino.CommonResource.Constants
{
    // Persian titles of report columns and of the items of the action log (string keys)
    public static class ReportColumnFaNames
    {
        /// <summary>
        /// Code, Title, Value, Path and Description share their names with ReportsColumnNames
        /// fields, while AccountCode, AccountTitle, DebtorFlow, CreditorFlow, MappingRule,
        /// CompanyTitle, UserName and Token have no field of that name there.
        /// </summary>
        public const string Code = "کد";
        public const string Title = "عنوان";
        public const string Value = "مقدار";
        public const string Path = "مسیر";
        public const string Description = "توضیحات";
        public const string AccountCode = "کد حساب";
        public const string AccountTitle = "عنوان حساب";
        public const string Debtor = "بدهکار";
        public const string Creditor = "بستانکار";
        public const string DebtorFlow = "گردش بدهکار";
        public const string CreditorFlow = "گردش بستانکار";
        public const string NodeCode = "کد گره";
        public const string NodeName = "نام گره";
        public const string SourceCode = "کد مبدا";
        public const string SourceName = "نام مبدا";
        public const string DestinationCode = "کد مقصد";
        public const string DestinationName = "نام مقصد";
        public const string MappingRule = "قانون نگاشت";
        public const string MappingRuleCode = "کد قانون نگاشت";
        public const string MappingApproach = "روش نگاشت";
        public const string MappingState = "وضعیت نگاشت";
        public const string CompanyTitle = "عنوان شرکت";
        /// <summary>
        /// Same text as the Description that PeriodSummaryFields gives its Period item.
        /// </summary>
        public const string PeriodName = "دوره مالی";
        public const string UserName = "نام کاربری";
        public const string ActionTarget = "موضوع عملیات";
        public const string Token = "توکن";
        /// <summary>
        /// ReportsColumnNames uses the plural names Errors and Warnings for these two.
        /// </summary>
        public const string Error = "خطا";
        public const string Warning = "هشدار";
        public const string ActionName = "عملیات";
        public const string CompanyName = "نام شرکت";
        public const string CompanyParent = "شرکت والد";
        public const string ControllerName = "بخش";
        public const string Date = "تاریخ";
        public const string DeterrentType = "نوع بازدارنده";
        public const string ErrorRate = "میزان خطا";
        public const string FirstCell = "سلول اول";
        public const string LastUpdate = "آخرین به روزرسانی";
        public const string NationalIdentity = "شناسه ملی";
        public const string NetworkIp = "آدرس IP";
        public const string ResultState = "نتیجه";
        public const string SecondCell = "سلول دوم";
        public const string TableTemplateName = "نام قالب جدول";
    }
}
