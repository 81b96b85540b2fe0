/*
 * Lists the error codes that command handling reports. Each is a public static string whose value
 * is the number in its field name, and each carries a Persian user-facing message through
 * DescriptionAttribute, which can be read by reflection on the field. The codes are grouped by
 * range: 100s for the parameters a command receives, 200s for running a SQL query and writing its
 * rows, 400 and 500 for output and unknown failures, 600s mostly for input and date validation,
 * 700s for trial-balance import, and 800s for trees, mappings and calculation settings. Because
 * they are static fields and not const, they can't serve as switch case labels or attribute
 * arguments.
 */
using System.ComponentModel;

namespace Domino.CommonResource.Constants
{
    public static class CmdErrorCodes
    {
        /// <summary>
        /// Codes 100 to 103 mean, in order: fewer parameters than required, more parameters than
        /// allowed, a failure reading the parameters, and an operation that is running in the
        /// background and will close when it finishes.
        /// </summary>
        [Description("لیست پارامترهای ارسال شده کمتر از تعداد مورد نیاز است")]
        public static string Err100 = "100";
        [Description("تعداد پارامترهای ارسال شده بیش از تعداد مجاز است")]
        public static string Err101 = "101";
        [Description("در خواندن پارامترهای ارسالی مشکلی به وجود آمده است")]
        public static string Err102 = "102";
        [Description("عملیات در پس زمینه در حال اجرا می باشد و پس از اتمام بسته خواهد شد ")]
        public static string Err103 = "103";
        /// <summary>
        /// Codes 200 to 204 each report an empty required parameter: the connection string, the
        /// query, the output save path, the output file name, and the number of fields returned per
        /// record.
        /// </summary>
        [Description("پارامتر کانکشن استرینگ خالی است")]
        public static string Err200 = "200";
        [Description("پارامتر کوئری خالی است")]
        public static string Err201 = "201";
        [Description("پارامتر مسیر ذخیره فایل خروجی خالی است")]
        public static string Err202 = "202";
        [Description("پارامتر نام فایل خروجی خالی است")]
        public static string Err203 = "203";
        [Description("پارامتر تعداد فیلذهای برگشتی در هر رکورد خالی است")]
        public static string Err204 = "204";
        /// <summary>
        /// Codes 205 to 209 report a failure opening the SQL Server connection, a failed query, a
        /// query with no rows, a per-row field count that differs from the requested count, and a
        /// failure reading the rows.
        /// </summary>
        [Description("باز کردن اتصال به اسکیوال سرور با خطا مواجه شد")]
        public static string Err205 = "205";
        [Description("اجرای کوئری با خطا مواجه شد")]
        public static string Err206 = "206";
        [Description("کوئری مورد نظر هیچ رکورد خروجی ندارد")]
        public static string Err207 = "207";
        [Description("تعداد فیلدهای رکوردهای خروجی کوئری با تعداد فیلدهای درخواست شده برابر نیست ")]
        public static string Err208 =
            "208";
        [Description("در خواندن رکوردهای خروجی مشکلی پیش آمده است")]
        public static string Err209 = "209";
        /// <summary>
        /// Code 400 is a failure producing the output file, and 500 is an unknown failure while the
        /// request runs.
        /// </summary>
        [Description("در تولید فایل خروجی مشکلی پیش آمده است")]
        public static string Err400 = "400";
        [Description("در مراحل اجرای درخواست مشکل ناشناخته ای رخ داده است")]
        public static string Err500 = "500";
        /// <summary>
        /// Code 4 reports an error while running a module.
        /// </summary>
        [Description("در اجرای ماژول خطایی رخ داده است")]
        public static string Err4 = "4";
        /// <summary>
        /// Codes 600 to 605 mean: bad start-date format, bad end-date format, bad input-field
        /// format, lost server connection, unknown error, and no data.
        /// </summary>
        [Description("فرمت تاریخ شروع صحیح نیست")]
        public static string Err600 = "600";
        [Description("فرمت تاریخ پایان صحیح نیست")]
        public static string Err601 = "601";
        [Description("فرمت فیلدهای ورودی صحیح نیست")]
        public static string Err602 = "602"; 
        [Description("ارتباط با سرور قطع است")]
        public static string Err603 = "603";
        [Description("خطای ناشناخته ای رخ داده است")]
        public static string Err604 = "604";
        [Description("داده ای وجود ندارد")]
        public static string Err605 = "605";
        /// <summary>
        /// Codes 606 to 608 check a trial balance: an empty code column, a duplicate code, and a
        /// balance that is not balanced.
        /// </summary>
        [Description("ستون کد تراز نمی تواند خالی باشد")]
        public static string Err606 = "606";
        [Description("تراز دارای کد تکراری است")]
        public static string Err607 = "607";
        [Description("تراز بالانس نیست")]
        public static string Err608 = "608";
        /// <summary>
        /// Code 609 is a problem in the received data, 610 a bad column format in the chosen table,
        /// and 611 an unknown path for building the file.
        /// </summary>
        [Description("مشکلی در داده های دریافتی وجود دارد")]
        public static string Err609 = "609";
        [Description("فرمت ستون های جدول انتخابی صحیح نیست")]
        public static string Err610 = "610";
        [Description("	مسیر ساخت فایل نامشخص است")]
        public static string Err611 = "611";
        /// <summary>
        /// Codes 612 to 614 reject a start date after the end date, a start date before the fiscal
        /// period begins, and an end date after the fiscal period ends.
        /// </summary>
        [Description("	تاریخ شروع نمی تواند پس از تاریخ پایان باشد")]
        public static string Err612 = "612";
        [Description("	تاریخ شروع نمی تواند قبل از شروع دوره مالی باشد")]
        public static string Err613 = "613";
        [Description("	تاریخ پایان نمی تواند بعد از پایان دوره مالی باشد")]
        public static string Err614 = "614";
        /// <summary>
        /// Codes 615 and 616 mean that the file name or the fiscal period was not given.
        /// </summary>
        [Description("	نام فایل نامشخص است")]
        public static string Err615 = "615";
        [Description("	دوره مالی نامشخص است")]
        public static string Err616 = "616"; 
        /// <summary>
        /// Codes 617 to 621 mean: connection name not given, no connection of that name, company id
        /// not given, bad document-list format, and bad document-range format.
        /// </summary>
        [Description("نام ارتباط نامشخص است")]
        public static string Err617 = "617";
        [Description("ارتباطی با این نام وجود ندارد")]
        public static string Err618 = "618";
        [Description("آی دی شرکت نامشخص است")]
        public static string Err619 = "619";
        [Description("فرمت لیست اسناد صحیح نیست")]
        public static string Err620 = "620";
        [Description("فرمت بازه اسناد صحیح نیست")]
        public static string Err621 = "621";
        /// <summary>
        /// Codes 700 to 710 cover trial-balance import: missing fiscal period data, a bad
        /// active-field format, no file chosen, a debit or credit balance that is not an integer,
        /// an empty account name, both balances filled, an unknown column count, codes lacking a
        /// mapping pattern, inputs missing from the company's connection settings, a date range
        /// spanning fiscal years, and a bad document list or range.
        /// </summary>
        [Description("اطلاعات دوره مالی نامشخص است")]
        public static string Err700 = "700";
        [Description("فرمت فیلد فعال صحیح نیست")]
        public static string Err701 = "701";
        [Description("فایل تراز انتخاب نشده است")]
        public static string Err702 = "702";
        [Description("فرمت داده ی ستون مانده بدهکار یا بستانکار عدد بدون اعشار نیست")]
        public static string Err703 = "703";
        [Description("ستون نام حساب نمی تواند خالی باشد")]
        public static string Err704 = "704";
        [Description("ستون مانده بدهکار و بستانکار نمی توانند هر دو دارای مقدار باشند")]
        public static string Err705 = "705";
        [Description("تعداد ستون داده های دریافتی نامشخص است")] 
        public static string Err706 = "706";
        [Description("تمام کدهای تراز دارای الگوی نگاشت نیستند")]
        public static string Err707 = "707";
        [Description("دیتاهای ورودی لازم در مدیریت ارتباط این شرکت وجود ندارند")]
        public static string Err708 = "708";
        [Description("بازه ی تاریخ شروع و پایان در بیش از یک سال مالی قرار دارد")]
        public static string Err709 = "709";
        [Description("فرمت لیست اسناد / بازه اسناد صحیح نیست")]
        public static string Err710 = "710";
        /// <summary>
        /// Codes 800 to 807 concern trees: no tree given, a trial balance already applied to it, no
        /// mapping on the chosen leaves or nodes, a missing source or destination fiscal period, a
        /// missing tree standard, and no tree with that id in the source period.
        /// </summary>
        [Description("درخت نامشخص است")]
        public static string Err800 = "800";
        [Description("نباید ترازی بر روی درختواره اعمال اثر شده باشد")]
        public static string Err801 = "801";
        [Description("هیچ نگاشتی روی برگ های انتخابی وجود ندارد")]
        public static string Err802 = "802";
        [Description("بر روی گره های منتخب نگاشتی اعمال اثر نشده است")]
        public static string Err803 = "803";
        [Description("دوره مالی مبدا وجود ندارد")]
        public static string Err804 = "804";
        [Description("دوره مالی مقصد وجود ندارد")]
        public static string Err805 = "805";
        [Description("استاندارد درختواره وجود ندارد")]
        public static string Err806 = "806";
        [Description("درختی با آی دی وارد شده در دوره مالی مبدا وجود ندارد")]
        public static string Err807 = "807";
        /// <summary>
        /// Codes 808 to 817 validate calculation settings. One calculation-method field must be
        /// set, maximum customers must be a number above zero, and the disclosure and
        /// non-disclosure fields need detail codes. The branch field needs tree codes, percent,
        /// count and amount must be well formed, and count may not exceed maximum customers.
        /// </summary>
        [Description("یکی از فیلدهای مشخص کننده نحوه محاسبه باید دارای مقدار باشند")]
        public static string Err808 = "808";
        [Description("فرمت فیلد حداکثر تعداد مشتریان باید عددی باشد")] 
        public static string Err809 = "809";
        [Description("در فیلد افشای الزامی مشتریان باید کد یا کدهای تفصیل وارد نمایید")] 
        public static string Err810 = "810";
        [Description("در فیلد عدم افشای مشتریان باید کد یا کد های تفصیل وارد نمایید")] 
        public static string Err811 = "811";
        [Description("در فیلد اعمال در شاخه ها باید کد یا کدهای درختواره وارد نمایید")] 
        public static string Err812 = "812";
        [Description("فرمت فیلد درصد صحیح نیست")] 
        public static string Err813 = "813";
        [Description("فرمت فیلد تعداد صحیح نیست")] 
        public static string Err814 = "814";
        [Description("فرمت فیلد مبلغ صحیح نیست")] 
        public static string Err815 = "815"; 
        [Description("مقدار فیلد حداکثر تعداد مشتریان باید بزرگتر از صفر باشد")] 
        public static string Err816 = "816";
        [Description("فیلد تعداد نمی تواند بزرگتر از فیلد حداکثر تعداد مشتریان باشد")] 
        public static string Err817 = "817";
        /// <summary>
        /// Codes 818 and 819 mean that not every table's data was deleted, and that not every
        /// document returned to the uncalculated state.
        /// </summary>
        [Description("داده های تمام جداول حذف نشدند")] 
        public static string Err818 = "818";
        [Description("وضعیت تمام اسناد به محاسبه نشده تغییر نکرد")] 
        public static string Err819 = "819";
        /// <summary>
        /// Codes 820 to 823 mean: a bad ledger code format, no currency code given, an empty entry
        /// in the currency code list, and tree codes that are not in the list of "other" branches.
        /// </summary>
        [Description("فرمت کد یا کدهای معین وارد شده صحیح نیست")] 
        public static string Err820 = "820";
        [Description("حداقل یک کد ارز باید وارد نمایید")] 
        public static string Err821 = "821";
        [Description("در لیست کدهای ارز مقدار خالی وجود دارد")] 
        public static string Err822 = "822";
        [Description("کد یا کد های درختواره وارد شده در لیست شاخه های سایر نیستند")] 
        public static string Err823 = "823";
        /// <summary>
        /// Codes 824 to 830 state which trees must, or must not, already have a trial balance
        /// applied: the taxonomy sample-group tree, the government and non-government facilities
        /// tree, the deposit tree and the turnover tree.
        /// </summary>
        [Description("ترازی بر روی درختواره تکسونومی گروه نمونه اعمال اثر نشده است")] 
        public static string Err824 = "824";
        [Description("نباید ترازی بر روی درختواره تسهیلات دولتی و غیر دولتی اعمال اثر شده باشد")] 
        public static string Err825 = "825";
        [Description("نباید ترازی بر روی درختواره سپرده اعمال اثر شده باشد")] 
        public static string Err826 = "826";
        [Description("نباید ترازی بر روی درختواره گردش اعمال اثر شده باشد")] 
        public static string Err827 = "827";
        [Description("ترازی بر روی درختواره تسهیلات دولتی و غیر دولتی اعمال اثر نشده است")] 
        public static string Err828 = "828";
        [Description("ترازی بر روی درختواره سپرده اعمال اثر نشده است")] 
        public static string Err829 = "829";
        [Description("تراز های معادل باید روی درختواره تکسونومی گروه نمونه اعمال اثر شده باشند")] 
        public static string Err830 = "830";
    }
}
