/*
 * Seeds and refreshes the pattern tables of one period inside the table collection picked by a
 * reference period. CreateShippingTablePatterns reads the stored pattern tables and wipes them all
 * when there are more than five. For each of five roles it then either builds a fresh table or,
 * for three of those roles, asks FindMatchingTable whether the stored table's field layout has
 * drifted from the built definition, and swaps it if so. FindMatchingTable compares fields by
 * position, using SameDataFormats for option lists; the builders shown here get their shared
 * metadata from NewPatternTable. Deletions run as soon as they are decided, while new and
 * replacement tables are collected and inserted in one batch at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Domino.ActionLogger;
using Domino.CommonResource.Enums.DynaimcTableEnums;
using Domino.DomainClasses.DocumentBaseModels;
using Domino.CommonResource.Enums.TableEnums;
using Domino.ViewModels;
using MongoDB.Bson;
using MongoDB.Driver;
using MongoDB.Driver.Linq;

namespace Domino.ServiceLayer
{
    public partial class DynamicTableService : BaseMongoStoredService, IDynamicTableService
    {

        /// <summary>
        /// Makes sure the period has one pattern table per role. Missing roles are created, and
        /// stale ones for the product-characteristics, product-prices and salary-benefits roles are
        /// replaced. Stored converts and warehousing tables are left untouched, even when their
        /// definitions have changed.
        /// </summary>
        public void CreateShippingTablePatterns(int periodId, int referencePeriodId, int companyId, string userId)
        {
            int _periodId = periodId;
            var tables = new List<Table>();
            // The collection is chosen by referencePeriodId, but rows are filtered by the target
            // periodId, so one collection can hold pattern tables for several periods.
            var pattern_Tables = GetTableCollection(referencePeriodId).AsQueryable().Where(x => x.IsPattern && x.PeriodId == _periodId).ToList();
            // Five roles are managed here, so more than five pattern tables means extras or
            // duplicates. For example, with 6 stored tables all of them are deleted and every role
            // is rebuilt below; with 5 or fewer, nothing is deleted at this step.
            if (pattern_Tables.Count() > 5)
            {
                GetTableCollection(referencePeriodId).DeleteMany(x => x.IsPattern && x.PeriodId == _periodId);
            }

            // Reads the collection again because pattern_Tables is stale if the delete above ran;
            // the role checks below must see what actually remains.
            var tbls = GetTableCollection(referencePeriodId).AsQueryable().Where(x => x.IsPattern && x.PeriodId == _periodId).ToList();

            // All returns true on an empty list, so an empty or just-wiped collection gets every
            // role built fresh.
            if (tbls.All(x => x.TableRole != DynamicTableRole.puc_ProductCharecteristicsBank))
            {
                tables.Add(BuildRole1Table(_periodId, referencePeriodId, companyId, userId));
            }
            else
            {
                // FirstOrDefault takes only the first table of this role; if the role is stored
                // twice (possible when there are five tables or fewer in total), only that first
                // one is compared and possibly replaced.
                var existenceTable = tbls.FirstOrDefault(x => x.TableRole == DynamicTableRole.puc_ProductCharecteristicsBank);
                // A non-null result means the stored layout differs from the current definition
                // and the returned table should take its place; null means the stored table is
                // kept.
                var pattern = FindMatchingTable(existenceTable, DynamicTableRole.puc_ProductCharecteristicsBank, referencePeriodId);

                if (pattern != null)
                { 
                    // The old table is deleted right away, but its replacement is only written by
                    // the batch insert at the end of the method.
                    GetTableCollection(referencePeriodId).DeleteOne(x => x.Id == existenceTable.Id);
                    tables.Add(pattern);
                }
                
            }

            if (tbls.All(x => x.TableRole != DynamicTableRole.puc_ProductPrices))
            {
                tables.Add(BuildRole2Table(_periodId, referencePeriodId, companyId, userId));
            }
            else
            {
                var existenceTable = tbls.FirstOrDefault(x => x.TableRole == DynamicTableRole.puc_ProductPrices);
                var pattern = FindMatchingTable(existenceTable, DynamicTableRole.puc_ProductPrices, referencePeriodId);

                if (pattern != null)
                { 
                    GetTableCollection(referencePeriodId).DeleteOne(x => x.Id == existenceTable.Id);
                    tables.Add(pattern);
                }
            }

            // Converts and warehousing tables are only created when absent; there is no else
            // branch, so existing tables of these roles are never compared with their definitions.
            if (tbls.All(x => x.TableRole != DynamicTableRole.converts))
            {
                tables.Add(BuildRole3Table(_periodId, referencePeriodId, companyId, userId));
            }

            if (tbls.All(x => x.TableRole != DynamicTableRole.warehousingInformation))
            {
                tables.Add(BuildRole4Table(_periodId, referencePeriodId, companyId, userId));
            }

            if (tbls.All(x => x.TableRole != DynamicTableRole.salary_Benefits))
            {
                tables.Add(BuildRole5Table(_periodId, referencePeriodId, companyId, userId));
            }
            else
            {
                var existenceTable = tbls.FirstOrDefault(x => x.TableRole == DynamicTableRole.salary_Benefits);
                var pattern = FindMatchingTable(existenceTable, DynamicTableRole.salary_Benefits, referencePeriodId);

                if (pattern != null)
                {
                    GetTableCollection(referencePeriodId).DeleteOne(x => x.Id == existenceTable.Id);
                    tables.Add(pattern);
                }
            }

            // Skips the database call when every role already exists and matches, leaving nothing
            // to insert.
            if (tables.Any())
                GetTableCollection(referencePeriodId).InsertMany(tables);
        }

        /// <summary>
        /// Despite its name, it returns the freshly built table when the stored one does not match,
        /// and null when it matches or when the role is not one of the three it handles.
        /// </summary>
        private Table FindMatchingTable(Table existenceTable, DynamicTableRole pattern, int referencePeriodId)
        {
            Table result;
            switch (pattern)
            {
                case DynamicTableRole.puc_ProductCharecteristicsBank:
                    // The candidate reuses the stored table's period, category id and creating
                    // user, so a replacement keeps the original owner. Only referencePeriodId
                    // comes from the caller, and it is used for code generation.
                    result = BuildRole1Table(existenceTable.PeriodId, referencePeriodId, existenceTable.CreatedByCategoryId, existenceTable.CreatedByUserId);
                    break;
                case DynamicTableRole.puc_ProductPrices:
                    result = BuildRole2Table(existenceTable.PeriodId, referencePeriodId, existenceTable.CreatedByCategoryId, existenceTable.CreatedByUserId);
                    break;
                case DynamicTableRole.salary_Benefits:
                    result = BuildRole5Table(existenceTable.PeriodId, referencePeriodId, existenceTable.CreatedByCategoryId, existenceTable.CreatedByUserId);
                    break;
                // Roles without a case here (such as converts and warehousing) get null, which the
                // caller reads as "keep the stored table".
                default:
                    result = null;
                    break;
            }

            if (result == null)
                return null;

            // A different number of fields is treated as drift without looking at individual
            // fields; for example, 12 stored fields against 22 defined ones means the candidate is
            // returned.
            if (existenceTable.Fields.Count != result.Fields.Count)
                return result;

            // Both lists have the same length at this point, so indexing existenceTable.Fields by
            // the same i stays in range.
            for (var i = 0; i < result.Fields.Count; i++)
            {
                var _field = result.Fields[i];
                var field = existenceTable.Fields[i];

                // Only DataType, DataFormat and the DataFormats option list are compared, by list
                // position. Changes to Name, Order, Primary or Index alone do not cause a
                // replacement, but reordering fields with different types does.
                if (field == null
                    || field.DataFormat != _field.DataFormat
                    || field.DataType != _field.DataType
                    || !SameDataFormats(field.DataFormats, _field.DataFormats))
                    return result;
            }

            // Every field matched, so no replacement is needed. The candidate built above, along
            // with the code it generated, is simply discarded.
            return null;
        }

        /// <summary>
        /// Compares two option lists by position, so the same items in a different order count as
        /// different.
        /// </summary>
        private static bool SameDataFormats(IEnumerable<CommonSelectItem<string>> a, IEnumerable<CommonSelectItem<string>> b)
        {
            // Two null lists count as equal, while a null list against a non-null one does not; an
            // empty list is not equal to null.
            if (a == null || b == null)
                return a == null && b == null;

            // The count check is needed because Zip stops at the shorter list. Without it, a
            // 3-item list would match a 4-item list with the same first three items. Null elements
            // compare through ?., so a null item equals an item whose Text and Value are both
            // null.
            return a.Count() == b.Count()
                   && a.Zip(b, (x, y) => x?.Text == y?.Text && x?.Value == y?.Value).All(same => same);
        }

        /// <summary>
        /// Sets the metadata every pattern table shares: IsPattern, the period, the creator and a
        /// generated code. Callers fill in Name, TableRole and Fields afterwards. companyId is
        /// stored as CreatedByCategoryId, which FindMatchingTable passes back in the same slot.
        /// </summary>
        private Table NewPatternTable(int periodId, int referencePeriodId, int companyId, string userId, int priority)
        {
            // TimeCreated uses the server's local clock via DateTime.Now, not UTC.
            return new Table()
            {
                Code = GenerateUniqueTableCode(referencePeriodId, periodId),
                CreatedByCategoryId = companyId,
                CreatedByUserId = userId,
                IsPattern = true,
                Priority = priority,
                TimeCreated = DateTime.Now,
                PeriodId = periodId
            };
        }

        private Table BuildRole1Table(int periodId, int referencePeriodId, int companyId, string userId)
        {
            // Priority 0 is passed by every builder shown here.
            var result = NewPatternTable(periodId, referencePeriodId, companyId, userId, 0);
            result.Name = "مشخصات محصولات ثبت شده در کارگاه";
            result.TableRole = DynamicTableRole.puc_ProductCharecteristicsBank;
            // FindMatchingTable compares these fields by position against stored tables, so
            // inserting, removing or reordering entries makes every stored table of this role get
            // replaced on the next run.
            result.Fields = new List<Field>()
            {
                new Field
                {
                    // Order values run 1 to 12 and follow list position; the positional comparison
                    // relies on the list order, not on these numbers.
                    Order = 1,
                    DataType = DataType.GregorianDate,
                    Name = "تاریخ اولین تولید محصول",
                    Primary = true,
                    DataFormat = "yyyy/MM/dd"
                },
                new Field
                {
                    Order = 2,
                    DataType = DataType.MultiLingualText,
                    Name = "نام محصول",
                    Primary = true
                },
                new Field
                {
                    Order = 3,
                    DataType = DataType.Number,
                    Name = "تعداد عبارات محصول",
                    Primary = true,
                    DataFormat = "#,##0"
                },
                new Field
                {
                    Order = 4,
                    DataType = DataType.MultiLingualText,
                    Name = "نام عبارت",
                    Primary = true,
                    Index = true
                },
                new Field
                {
                    Order = 5,
                    DataType = DataType.MultiLingualText,
                    Name = "واحد عبارت",
                    Primary = true
                },
                new Field
                {
                    Order = 6,
                    DataType = DataType.MultiLingualText,
                    Name = "کد ISIC",
                    Primary = true
                },
                new Field
                {
                    Order = 7,
                    DataType = DataType.MultiLingualText,
                    Name = "شرح",
                    Primary = true
                },
                new Field
                {
                    Order = 8,
                    DataType = DataType.Document,
                    Name = "تصویر محصول",
                    Primary = true,
                    DataFormat = ".jpeg, .jpg"
                },
                new Field
                {
                    Order = 9,
                    DataType = DataType.MultiLingualText,
                    Name = "کد محصول",
                    Primary = true,
                    Index = true
                },
                new Field
                {
                    Order = 10,
                    DataType = DataType.Document,
                    Name = "اسناد",
                    Primary = true,
                    DataFormat = ".jpeg, .jpg, .png, .pdf, .doc, .docx"
                },
                new Field
                {
                    Order = 11,
                    DataType = DataType.MultiLingualText,
                    Name = "پیوند به کارگاه",
                    Primary = true,
                    Index = true
                },
                new Field
                {
                    Order = 12,
                    DataType = DataType.List,
                    Name = "کد پایگاه محصولات سایت مرجع",
                    Primary = true
                }
            };

            return result;
        }

        private Table BuildRole2Table(int periodId, int referencePeriodId, int companyId, string userId)
        {
            var result = NewPatternTable(periodId, referencePeriodId, companyId, userId, 0);
            result.Name = "قیمت محصولات کارگاه‌های بسته‌بندی خشک";
            result.TableRole = DynamicTableRole.puc_ProductPrices;
            // Defines 22 fields, so this role is told apart from the 12-field characteristics
            // table by count alone. Field 14 is the only one with a DataFormats option list, and
            // SameDataFormats checks its items in order by Text and Value.
            result.Fields = new List<Field>()
            {
                new Field
                {
                    // As in the other builders, Order follows list position; here it runs 1 to 22.
                    Order = 1,
                    DataType = DataType.MultiLingualText,
                    Name = "نام محصول",
                    Primary = true
                },
                new Field
                {
                    Order = 2,
                    DataType = DataType.Number,
                    Name = "تعداد عبارات محصول",
                    Primary = true,
                    DataFormat = "#,##0"
                },
                new Field
                {
                    Order = 3,
                    DataType = DataType.MultiLingualText,
                    Name = "نام عبارت",
                    Primary = true,
                    Index = true
                },
                new Field
                {
                    Order = 4,
                    DataType = DataType.MultiLingualText,
                    Name = "واحد عبارت",
                    Primary = true
                },
                new Field
                {
                    Order = 5,
                    DataType = DataType.MultiLingualText,
                    Name = "کد ISIC",
                    Primary = true
                },
                new Field
                {
                    Order = 6,
                    DataType = DataType.MultiLingualText,
                    Name = "مقدار محصول",
                    Primary = true
                },
                new Field
                {
                    Order = 7,
                    DataType = DataType.Document,
                    Name = "تصویر محصول",
                    Primary = true,
                    DataFormat = ".jpeg, .jpg"
                },
                new Field
                {
                    Order = 8,
                    DataType = DataType.MultiLingualText,
                    Name = "کد محصول",
                    Primary = true,
                    Index = true
                },
                new Field
                {
                    Order = 9,
                    DataType = DataType.Document,
                    Name = "اسناد",
                    Primary = true,
                    DataFormat = ".jpeg, .jpg, .png, .pdf, .doc, .docx"
                },
                new Field
                {
                    Order = 10,
                    DataType = DataType.MultiLingualText,
                    Name = "پیوند به کارگاه",
                    Primary = true,
                    Index = true
                },
                new Field
                {
                    Order = 11,
                    DataType = DataType.GregorianDate,
                    Name = "تاریخ اولین تولید محصول",
                    Primary = true,
                    DataFormat = "yyyy/MM/dd"
                },
                new Field
                {
                    Order = 12,
                    DataType = DataType.MultiLingualText,
                    Name = "نام گروه کاری",
                    Primary = true
                },
                new Field
                {
                    Order = 13,
                    DataType = DataType.MultiLingualText,
                    Name = "نام کارگاه",
                    Primary = true
                },
                new Field
                {
                    Order = 14,
                    DataType = DataType.MultiChoiceSelect,
                    Name = "اقتصاد دانش‌بنیان",
                    Primary = true,
                    DataFormats = new List<CommonSelectItem<string>>
                    {
                        new CommonSelectItem<string>
                        {
                            Text = ".jpeg, .jpg",
                            Value = ".jpeg, .jpg"
                        },
                        new CommonSelectItem<string>
                        {
                            Text = "دارای گواهی موقت",
                            Value = "دارای گواهی موقت"
                        },
                        new CommonSelectItem<string>
                        {
                            Text = "دارای گواهی معتبر",
                            Value = "دارای گواهی معتبر"
                        },
                        new CommonSelectItem<string>
                        {
                            Text = "دارای گواهی حمایت از محصول",
                            Value = "دارای گواهی حمایت از محصول"
                        }
                    },
                    Index = true
                },
                new Field
                {
                    Order = 15,
                    DataType = DataType.MultiLingualText,
                    Name = "استان",
                    Primary = true
                },
                new Field
                {
                    Order = 16,
                    DataType = DataType.MultiLingualText,
                    Name = "شهر",
                    Primary = true
                },
                new Field
                {
                    Order = 17,
                    DataType = DataType.MultiLingualText,
                    Name = "نشانی",
                    Primary = true
                },
                new Field
                {
                    Order = 18,
                    DataType = DataType.MultiLingualText,
                    Name = "پایگاه محصول",
                    Primary = true
                },
                new Field
                {
                    Order = 19,
                    DataType = DataType.Decimal,
                    Name = "قیمت تمام شده محصول",
                    Primary = true
                },
                new Field
                {
                    Order = 20,
                    DataType = DataType.Document,
                    Name = "تصویر کارگاه",
                    Primary = true,
                    DataFormat = ".jpeg, .jpg"
                },
                new Field
                {
                    Order = 21,
                    DataType = DataType.Document,
                    Name = "اسناد کارگاه",
                    Primary = true,
                    DataFormat = ".jpeg, .jpg, .png, .pdf, .doc, .docx"
                },
                new Field
                {
                    Order = 22,
                    DataType = DataType.List,
                    Name = "کد پایگاه محصولات سایت مرجع",
                    Primary = true
                }
            };

            return result;
        }

        private Table BuildRole3Table(int periodId, int referencePeriodId, int companyId, string userId)
        {
            // Tables of this role are only inserted when none is stored, so edits to this
            // definition reach a period only when the role is missing or after the more-than-five
            // wipe.
            var result = NewPatternTable(periodId, referencePeriodId, companyId, userId, 0);
            result.Name = "تبدیل‌های واحد عبارت‌ها";
            result.TableRole = DynamicTableRole.converts;
            // Two fields; the second is marked Index, while the first is a Gregorian date
            // formatted yyyy/MM/dd.
            result.Fields = new List<Field>()
            {
                new Field
                {
                    Order = 1,
                    DataType = DataType.GregorianDate,
                    Name = "تاریخ اولین تولید محصول",
                    Primary = true,
                    DataFormat = "yyyy/MM/dd"
                },
                new Field
                {
                    Order = 2,
                    DataType = DataType.MultiLingualText,
                    Name = "کد عبارت",
                    Primary = true,
                    Index = true
                }
            };

            return result;
        }

        private Table BuildRole4Table(int periodId, int referencePeriodId, int companyId, string userId)
        {
            // Like the converts table, this role is never passed to FindMatchingTable, so changes
            // here do not replace tables that are already stored.
            var result = NewPatternTable(periodId, referencePeriodId, companyId, userId, 0);
            result.Name = "اطلاعات مربوط به انبارداری";
            result.TableRole = DynamicTableRole.warehousingInformation;
            // Two text fields, of which only the first is marked Index.
            result.Fields = new List<Field>()
            {
                new Field
                {
                    Order = 1,
                    DataType = DataType.MultiLingualText,
                    Name = "عنوان نمونه گیری",
                    Primary = true,
                    Index = true
                },
                new Field
                {
                    Order = 2,
                    DataType = DataType.MultiLingualText,
                    Name = "توضیحات",
                    Primary = true
                }
            };

            return result;
        }
    }
}
