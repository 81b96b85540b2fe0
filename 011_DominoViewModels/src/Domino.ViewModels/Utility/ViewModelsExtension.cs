using Domino.CommonResource.Contracts;
using Domino.Utility.Extensions;
using Domino.ViewModels.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels.Utility
{
    public static class ViewModelsExtension
    {
        /// <summary>
        /// Stamps every item; an empty sequence does nothing.
        /// </summary>
        public static void SetCreatedDate(this IEnumerable<ITimeCreated> list)
        {
            foreach (ITimeCreated item in list)
            {
                item.SetCreatedDate();
            }
        }

        /// <summary>
        /// Uses local time from DateTime.Now, not UTC.
        /// </summary>
        public static void SetCreatedDate(this ITimeCreated item)
        {
            item.TimeCreated = DateTime.Now;
        }

        /// <summary>
        ///     Create List of ReportRow based on column information and type of data entity.(T must have a property same as all name
        ///     in <see cref="columns" />)
        /// To show some list items data as number and change cells order, should be fill Order list for specific items.
        /// You can also use this method to set report rows cell
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dataList"></param>
        /// <param name="columns">
        ///     list of columns data is important
        ///     <para> -ColumnName(Name) must have its same in entity data </para>
        ///     <para> -HorizontalWithFirstCellId (MemberCode,NationalCode,TotalDebtor,....,Name) </para>
        ///     <para> -HorizontalWithFirstCellText(if first cell text is not in member of current model and ) </para>
        ///     <para>
        ///         -First Column that include <code>Order</code> as a number ad in reverseOrderedColumnNames list is number
        ///     </para>
        /// </param>
        /// <returns></returns>
        public static List<ReportRow> CreateReportRows<T>(this IEnumerable<T> dataList, List<ReportColumn> columns)
            where T : class, IExcelDataModel
        {
            var reportRows = new List<ReportRow>();
            var type = typeof(T);

            // Plain columns are emitted first in Order sequence, then dynamic columns. Excluded
            // and horizontal columns are skipped here.
            var columnList = columns.Where(a => !a.Excluded && !a.IsHorizontal && !a.IsDynamicColumn).OrderBy(a => a.Order).ToList();
            var dynamicColumns = columns.Where(a => !a.Excluded && !a.IsHorizontal && a.IsDynamicColumn).OrderBy(a => a.Order).ToList();

            // Only the first non-excluded horizontal column is used; any others are ignored.
            var horizontalColumn = columns.FirstOrDefault(a => !a.Excluded && a.IsHorizontal);
            foreach (var data in dataList)
            {
                // The row Id comes from a property named Id and stays null when T has no such
                // property.
                var firstCellValue = type.GetProperty("id".FirstCharToUpper())?.GetValue(data);
                var reportRow = new ReportRow { Id = firstCellValue };

                foreach (var column in columnList)
                {
                    // Column names match properties after upper-casing the first letter, e.g.
                    // "memberCode" finds MemberCode.
                    var property = type.GetProperty(column.Name.FirstCharToUpper());
                    // Adding an empty cell keeps one cell per column, so later cells are not
                    // shifted.
                    if (property == null)
                    {
                        //برای ستون هایی که در خروجی نمایش داده نمی شوند خالی فرستاده می شود
                        reportRow.Cells.Add(new ReportCell { Order = column.Order, Value = string.Empty });
                    }
                    else
                    {
                        var value = property.GetValue(data);
                        // Unwrap Nullable<T> so nullable enums and dates get the same formatting
                        // as plain ones.
                        var columnType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

                        // Enums are exported as the FaName of their resource field, not as the raw
                        // enum value.
                        if (columnType.IsEnum && value != null)
                        {
                            value = Enum.Parse(columnType, value.ToString(), true);
                            value = value == null ? string.Empty : (value as Enum).GetResourceField().FaName;
                        }

                        //للطفاَ همه زمان ها و تاریخ هارا به صورت شمسی تحویل بدهید
                        if (columnType == typeof(DateTime) && value != null)
                        {
                            // Parsing the ToString output relies on the current culture reading
                            // back its own format. TimeInculded picks full date-time or date only.
                            var dateTimeValue = DateTime.Parse(value.ToString());
                            value = column.DataProperties != null && column.DataProperties.TimeInculded
                                ? dateTimeValue.ToFullPersianDateTimeString()
                                : dateTimeValue.ToPersianDate();
                        }
                        // Numeric strings are reformatted with DecimalToShowFormat only when the
                        // column sets DecimalWithSeparator; otherwise the string passes through
                        // unchanged.
                        if (columnType == typeof(string) && value != null && value.ToString().IsNumber())
                        {
                            value = column.DataProperties != null && column.DataProperties.DecimalWithSeparator
                                ? (value != null ? Convert.ToDecimal(value).DecimalToShowFormat() : "0").ToString()
                                : value;
                        }

                        reportRow.Cells.Add(new ReportCell { Order = column.Order, Value = value });
                    }
                }

                //در ادامه سلول های داینامیک دیتیل پر می شوند
                //شرط هایی که باید وجود داشته باشند
                // 1د. نام پراپرتی آبجکت با مقدار لیست باید همان ایدی باشد که در آبجکت دیتیل مشخص شده است
                // 2د. لیست های داینامیک اگر هم اووررایت شوند نام آنها قالباَ بی تغیر است
                // 3د. در آبجکت دیتیل مقدار بولی ایز داینامیک ترو هست
                // 4د. در آبجکت دیتیل مقدار نیم پراپرتی باید مقدار همان دیتا در لیست داینامیک برای بایند کردن شناخته شده باشد
                if (dynamicColumns.Any())
                {
                    // The first List<> property of T is taken as the dynamic data source. T should
                    // declare exactly one such property, since GetProperties order is not
                    // guaranteed.
                    var dynamicContentObj = type.GetProperties().FirstOrDefault(property =>
                        property.PropertyType.IsGenericType &&
                        property.PropertyType.GetGenericTypeDefinition() == typeof(List<>));

                    if (dynamicContentObj != null)
                    {
                        var objValue = dynamicContentObj.GetValue(data);
                        // Every element must implement IExcelDynamicDataModel or the cast throws
                        // InvalidCastException, and the list itself must not be null.
                        foreach (IExcelDynamicDataModel dynamicValue in (System.Collections.IList)objValue)
                        {
                            // Entries with no matching dynamic column are dropped. Cells are added
                            // in list order, not in column Order.
                            var column = dynamicColumns.FirstOrDefault(a => a.Name == dynamicValue.Name);
                            if (column != null)
                            {
                                object value = dynamicValue.Value;
                                if (value == null)
                                {
                                    reportRow.Cells.Add(new ReportCell { Order = column.Order, Value = string.Empty });
                                }
                                else
                                {
                                    // Only a DateTime value is converted to a date string; other
                                    // types pass as they are.
                                    if (dynamicValue.Value.GetType() == typeof(DateTime))
                                    {
                                        value = DateTime.Parse(dynamicValue.Value.ToString()).ToPersianDate();
                                    }

                                    reportRow.Cells.Add(new ReportCell { Order = column.Order, Value = value });
                                }
                            }
                        }
                    }
                }

                //در اینجا ستون هاده که بصورت افقی قرار داده شده اند
                if (horizontalColumn != null)
                {
                    // A missing property yields a null cell value rather than an empty string.
                    var columnTitleValue = type.GetProperty(horizontalColumn.Name.FirstCharToUpper())?
                        .GetValue(data);
                    reportRow.HorizontalCells.Add(new ReportCell
                        { Order = horizontalColumn.Order, Value = columnTitleValue });
                }

                reportRows.Add(reportRow);
            }

            return reportRows;
        }

        /// <summary>
        /// Builds one totals row. Each column with HasTotalSum reads the property "Total" + Name,
        /// e.g. column "debtor" reads TotalDebtor.
        /// </summary>
        public static ReportRow CreateTotalSumRow<T>(this T model, List<ReportColumn> columns)
            where T : class, IExcelTotalDataModel
        {
            var reportRow = new ReportRow();
            var type = typeof(T);

            var columnList = columns.Where(a => !a.Excluded && !a.IsHorizontal && a.HasTotalSum)
                .OrderBy(a => a.Order).ToList();

            foreach (var column in columnList)
            {
                var columnTitle = "Total" + column.Name.FirstCharToUpper();
                var property = type.GetProperty(columnTitle);
                // Columns without a matching Total property still get an empty cell to keep
                // positions aligned.
                if (property == null)
                {
                    reportRow.Cells.Add(new ReportCell { Order = column.Order, Value = string.Empty });
                }
                else
                {
                    // Unlike CreateReportRows, only enums are formatted here; dates and numeric
                    // strings pass through raw.
                    var value = property.GetValue(model);
                    var columnType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;

                    if (columnType.IsEnum && value != null)
                    {
                        value = Enum.Parse(columnType, value.ToString(), true);
                        value = value == null ? string.Empty : (value as Enum)?.GetResourceField().FaName;
                    }
                    
                    reportRow.Cells.Add(new ReportCell { Order = column.Order, Value = value });
                }
            }
            return reportRow;
        }

        /// <summary>
        /// Only AmountType.Million changes anything; other types leave amounts as they are.
        /// </summary>
        public static void ApplyAmountType<T>(this T model, AmountType amountType) where T : class, IAmountHolder
        {
            if (amountType != AmountType.Million)
            {
                return;
            }
            // Targets decimal properties whose names contain Creditor or Debtor; decimal?
            // properties are not matched.
            var amountProperties = typeof(T).GetProperties().Where(a => a.PropertyType == typeof(decimal) &&
                                                (a.Name.Contains("Creditor".FirstCharToUpper()) ||
                                                 a.Name.Contains("Debtor".FirstCharToUpper()))).ToList();
            foreach (var p in amountProperties)
            {
                // Calling this twice divides twice, so apply it once per model.
                var val = Convert.ToDecimal(p.GetValue(model) ?? 0);
                // Divides by one million and rounds to a whole number, e.g. 2,600,000 becomes 3
                // and 400,000 becomes 0. Math.Round rounds half to even by default, so 2,500,000
                // becomes 2.
                var valToSet = val != decimal.Zero ? Math.Round(val / (decimal)1000000, 0) : decimal.Zero;
                p.SetValue(model, valToSet);
            }
        }

        /// <summary>
        /// Same conversion for a sequence; the property lookup runs once for all models.
        /// </summary>
        public static void ApplyAmountType<T>(this IEnumerable<T> models, AmountType amountType) where T : class, IAmountHolder
        {
            if (amountType != AmountType.Million)
            {
                return;
            }
            var amountProperties = typeof(T).GetProperties().Where(a => a.PropertyType == typeof(decimal) &&
                                                (a.Name.Contains("Creditor".FirstCharToUpper()) ||
                                                 a.Name.Contains("Debtor".FirstCharToUpper()))).ToList();
            foreach (var model in models)
            {
                foreach (var p in amountProperties)
                {
                    var val = Convert.ToDecimal(p.GetValue(model) ?? 0);
                    var valToSet = val != decimal.Zero ? Math.Round(val / (decimal)1000000, 0) : decimal.Zero;
                    p.SetValue(model, valToSet);
                }
            }
        }

        /// <summary>
        /// Every model's Tag must hold a JSON integer array. Ids are concatenated and duplicates
        /// are kept.
        /// </summary>
        public static List<int> ExtractTagIdList<T>(this IEnumerable<T> models) where T : class, ITagHolder
        {
            return models.SelectMany(a => a.Tag.ListFromJson<int>()).ToList();
        }

        /// <summary>
        /// Returns a materialized list. Models with a blank Tag keep their existing Tags, and an
        /// empty tags list returns the models unchanged.
        /// </summary>
        public static IEnumerable<T> FillTagList<T>(this IEnumerable<T> models, List<SelectItem> tags) where T : class, ITagHolder
        {
            var modelList = models.ToList();
            if (!tags.Any())
            {
                return modelList;
            }

            foreach (var data in modelList)
            {
                if (string.IsNullOrWhiteSpace(data.Tag))
                {
                    continue;
                }

                var tagIdList = data.Tag.ListFromJson<int>();
                // Tags follow the order of the tags list, not the order of ids in Tag; unknown ids
                // are skipped.
                data.Tags = tags.Where(a => tagIdList.Contains(a.Value)).Select(a => a.Text).ToList();
            }

            return modelList;
        }

        public static List<ComparativePeriod> ToComparativePeriod<T>(this List<T> comparativePeriods)
            where T : class, IComparativePeriod
        {
            // Copies only Id and Order.
            return comparativePeriods.Select(a => new ComparativePeriod { Id = a.Id, Order = a.Order }).ToList();
        }
    }
}
