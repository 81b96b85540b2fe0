/*
 * Holds two fixed tables of period data parts and answers questions about a selection of entry
 * Ids. Each entry has an Id, a code, a display title, a unique name and lists of related Ids.
 * Every public method first picks a table by company type. CompanyType.Consolidation selects the
 * list built by StandardCorp, and any other type selects the list built by StandardConsolidation.
 * Each call builds its table anew, so Count values written by GetDependencies never reach another
 * call. DependencyObserved checks that each selected entry's CheckDependent Ids are also selected,
 * IsCompleteDelete compares the selection size with the table size, and CustomDeleteParts turns
 * selected Ids into unique names.
 */
using Domino.CommonResource.Constants;
using Domino.CommonResource.Enums;
using Domino.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ServiceLayer
{
    /// <summary>
    /// Holds no fields, so every method works only on a table it builds itself. Ids mean something
    /// only within the chosen table, because the same Code has different Ids in the two tables:
    /// NodeMappings is 15 in StandardConsolidation and 19 in StandardCorp.
    /// </summary>
    public static class PeriodSummery
    {
        /// <summary>
        /// Returns a newly built StandardCorp table on every call. The public methods reach
        /// StandardCorp only through here, and only when the company type is Consolidation.
        /// </summary>
        private static List<PeriodDependency> BaseCorp() => StandardCorp();

        /// <summary>
        /// Returns a newly built StandardConsolidation table on every call. The public methods use
        /// it for every company type other than Consolidation.
        /// </summary>
        private static List<PeriodDependency> BaseConsolidation() => StandardConsolidation();

        /// <summary>
        /// Builds the 17-entry table: Ids 1 to 15 without 5, plus 20 to 22. CheckDependent lists
        /// the Ids that DependencyObserved requires to be selected together with this entry.
        /// UncheckDependent mostly holds the reverse links: Id 9 lists 10 in CheckDependent, and Id
        /// 10 lists 9 in UncheckDependent.
        /// </summary>
        private static List<PeriodDependency> StandardConsolidation()
            => new List<PeriodDependency>()
            {
                new PeriodDependency()
                {
                    // Following CheckDependent from Period (Id 1, the last entry) reaches every Id
                    // of this table. Id 1 names 2 to 4, 6 to 9, 12 to 15 and 22; then 9 adds 10,
                    // 10 adds 11, and 22 adds 20 and 21. So a selection holding 1 passes
                    // DependencyObserved only if it holds all 17 entries.
                    Id = 15,
                    Code = PeriodSummaryFields.NodeMappings,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.NodeMappings),
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.NodeMappings),
                    UncheckDependent = new List<int>{ 1 }
                },
                new PeriodDependency()
                {
                    Id = 14,
                    Code = PeriodSummaryFields.AffiliatedPeriods,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.AffiliatedPeriods) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.AffiliatedPeriods),
                    CheckDependent = new List<int>(),
                    UncheckDependent = new List<int>{ 1 }
                },
                new PeriodDependency()
                {
                    Id = 13,
                    Code = PeriodSummaryFields.NodeExpansions,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.NodeExpansions) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.NodeExpansions),
                    CheckDependent = new List<int>{ 4, 6, 7, 9},
                    UncheckDependent = new List<int>{ 1 }
                },
                new PeriodDependency()
                {
                    Id = 12,
                    Code = PeriodSummaryFields.PrivateTrees,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.PrivateTrees) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.PrivateTrees),
                    CheckDependent = new List<int>{ 4, 6, 7, 9 },
                    UncheckDependent = new List<int>{ 1 }
                },

                new PeriodDependency()
                {
                    Id = 21,
                    Code = PeriodSummaryFields.DynamicDocuments,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.DynamicDocuments) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.DynamicDocuments),
                    UncheckDependent = new List<int>{ 1, 20, 22 }
                },
                new PeriodDependency()
                {
                    Id = 20,
                    Code = PeriodSummaryFields.DynamicTableData,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.DynamicTableData) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.DynamicTableData),
                    CheckDependent = new List<int>{ 21 },
                    UncheckDependent = new List<int>{ 1, 22 }
                },
                new PeriodDependency()
                {
                    Id = 22,
                    Code = PeriodSummaryFields.DynamicTableScheme,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.DynamicTableScheme) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.DynamicTableScheme),
                    CheckDependent = new List<int>{ 20, 21},
                    UncheckDependent = new List<int>{ 1 }
                },

                new PeriodDependency()
                {
                    Id = 11,
                    Code = PeriodSummaryFields.Magazine,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.Magazine) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.Magazine),
                    UncheckDependent = new List<int>{ 10 }
                },
                new PeriodDependency()
                {
                    Id = 10,
                    Code = PeriodSummaryFields.TableTemplateContent,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.TableTemplateContent) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.TableTemplateContent),
                    CheckDependent = new List<int>{ 11 },
                    UncheckDependent = new List<int>{ 9 }
                },
                new PeriodDependency()
                {
                    Id = 9,
                    Code = PeriodSummaryFields.TableTemplate,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.TableTemplate) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.TableTemplate),
                    CheckDependent = new List<int>{ 10 },
                    UncheckDependent = new List<int>{ 1, 12, 13 }
                },
                new PeriodDependency()
                {
                    Id = 8,
                    Code = PeriodSummaryFields.ConsolidatedPeriods,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.ConsolidatedPeriods) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.ConsolidatedPeriods),
                    UncheckDependent = new List<int>{ 1 }
                },
                new PeriodDependency()
                {
                    Id = 7,
                    Code = PeriodSummaryFields.CashFlowAdjustment,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.CashFlowAdjustment) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.CashFlowAdjustment),
                    UncheckDependent = new List<int>{ 1, 12, 13 }
                },
                new PeriodDependency()
                {
                    Id = 6,
                    Code = PeriodSummaryFields.Adjustment,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.Adjustment) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.Adjustment),
                    UncheckDependent = new List<int>{ 1, 12, 13 }
                },
                new PeriodDependency()
                {
                    Id = 4,
                    Code = PeriodSummaryFields.TextualTreeNodeValues,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.TextualTreeNodeValues) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.TextualTreeNodeValues),
                    UncheckDependent = new List<int>{ 1, 12, 13 }
                },
                new PeriodDependency()
                {
                    Id = 3,
                    Code = PeriodSummaryFields.ComprativeForPeriods,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.ComprativeForPeriods) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.ComprativeForPeriods),
                    UncheckDependent = new List<int>{ 1 }
                },
                new PeriodDependency()
                {
                    Id = 2,
                    Code = PeriodSummaryFields.ComprativeForMagazines,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.ComprativeForMagazines) ,
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.ComprativeForMagazines),
                    UncheckDependent = new List<int>{ 1 }
                },
                new PeriodDependency()
                {
                    Id = 1,
                    Code = PeriodSummaryFields.Period,
                    Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.Period),
                    UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.Period),
                    CheckDependent = new List<int>{ 2, 3, 4, 6, 7, 8, 9, 12, 13, 14,15, 22 }
                }
            };

        /// <summary>
        /// Builds the 19-entry table used for CompanyType.Consolidation: Ids 1 to 8, 10 to 14 and
        /// 17 to 22. Its chains differ from the other table. BalanceSheet (4) requires Mapping (6),
        /// which requires MappingResult (7), which requires Adjustment (10). So DependencyObserved
        /// accepts a selection with 4 only if it also holds 6, 7 and 10.
        /// </summary>
        private static List<PeriodDependency> StandardCorp()
        => new List<PeriodDependency>()
        {
            new PeriodDependency()
            {
                // Period (Id 1) requires 2, 3, 4, 5, 8, 10, 11, 12, 17, 18, 19 and 22. Through 4,
                // 5, 12 and 22 it also reaches 6, 7, 13, 14, 20 and 21. So here too a selection
                // holding 1 passes DependencyObserved only if it holds every entry of the table.
                Id = 19,
                Code = PeriodSummaryFields.NodeMappings,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.NodeMappings),
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.NodeMappings),
                UncheckDependent = new List<int>{ 1 }

            },
            new PeriodDependency()
            {
                Id = 18,
                Code = PeriodSummaryFields.NodeExpansions,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.NodeExpansions) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.NodeExpansions),
                CheckDependent = new List<int>{ 5, 11, 8, 12 },
                UncheckDependent = new List<int>{ 1 }
            },
            new PeriodDependency()
            {
                Id = 17,
                Code = PeriodSummaryFields.PrivateTrees,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.PrivateTrees) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.PrivateTrees),
                CheckDependent = new List<int>{ 5, 11, 8,12 },
                UncheckDependent = new List<int>{ 1 }
            },
            new PeriodDependency()
            {
                Id = 21,
                Code = PeriodSummaryFields.DynamicDocuments,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.DynamicDocuments) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.DynamicDocuments),
                UncheckDependent = new List<int>{ 1, 20, 22 }
            },
            new PeriodDependency()
            {
                Id = 20,
                Code = PeriodSummaryFields.DynamicTableData,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.DynamicTableData) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.DynamicTableData),
                CheckDependent = new List<int>{ 21 },
                UncheckDependent = new List<int>{ 1, 22 }
            },
            new PeriodDependency()
            {
                Id = 22,
                Code = PeriodSummaryFields.DynamicTableScheme,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.DynamicTableScheme) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.DynamicTableScheme),
                CheckDependent = new List<int>{ 20, 21 },
                UncheckDependent = new List<int>{ 1 }
            },
            new PeriodDependency()
            {
                Id = 14,
                Code = PeriodSummaryFields.Magazine,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.Magazine) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.Magazine),
                UncheckDependent = new List<int>{ 13 }
            },
            new PeriodDependency()
            {
                Id = 13,
                Code = PeriodSummaryFields.TableTemplateContent,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.TableTemplateContent) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.TableTemplateContent),
                CheckDependent = new List<int>{ 14 },
                UncheckDependent = new List<int>{ 12 }
            },
            new PeriodDependency()
            {
                Id = 12,
                Code = PeriodSummaryFields.TableTemplate,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.TableTemplate) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.TableTemplate),
                CheckDependent = new List<int>{ 13 },
                UncheckDependent = new List<int>{ 1, 17, 18 }
            },
            new PeriodDependency()
            {
                Id = 11,
                Code = PeriodSummaryFields.CashFlowAdjustment,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.CashFlowAdjustment) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.CashFlowAdjustment),
                UncheckDependent = new List<int>{ 1, 17, 18 }
            },
            new PeriodDependency()
            {
                Id = 10,
                Code = PeriodSummaryFields.Adjustment,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.Adjustment) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.Adjustment),
                UncheckDependent = new List<int>{ 7, 8 }
            },
            new PeriodDependency()
            {
                Id = 8,
                Code = PeriodSummaryFields.ManualTreeNodeValues,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.ManualTreeNodeValues) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.ManualTreeNodeValues),
                CheckDependent = new List<int>{ 10 },
                UncheckDependent = new List<int>{ 1, 17, 18 }
            },
            new PeriodDependency()
            {
                Id = 7,
                Code = PeriodSummaryFields.MappingResult,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.MappingResult) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.MappingResult),
                CheckDependent = new List<int>{ 10 },
                UncheckDependent = new List<int>{ 6 }
            },
            new PeriodDependency()
            {
                Id = 6,
                Code = PeriodSummaryFields.Mapping,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.Mapping) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.Mapping),
                CheckDependent = new List<int>{ 7 },
                UncheckDependent = new List<int>{ 5, 4 }
            },
            new PeriodDependency()
            {
                Id = 5,
                Code = PeriodSummaryFields.MappingTemplate,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.MappingTemplate) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.MappingTemplate),
                CheckDependent = new List<int>{ 6 },
                UncheckDependent = new List<int>{ 1, 17, 18 }
            },
            new PeriodDependency()
            {
                Id = 4,
                Code = PeriodSummaryFields.BalanceSheet,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.BalanceSheet) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.BalanceSheet),
                CheckDependent = new List<int>{ 6 },
                UncheckDependent = new List<int>{ 1}
            },
            new PeriodDependency()
            {
                Id = 3,
                Code = PeriodSummaryFields.ComprativeForPeriods,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.ComprativeForPeriods) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.ComprativeForPeriods),
                UncheckDependent = new List<int>{ 1 }
            },
            new PeriodDependency()
            {
                Id = 2,
                Code = PeriodSummaryFields.ComprativeForMagazines,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.ComprativeForMagazines) ,
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.ComprativeForMagazines),
                UncheckDependent = new List<int>{ 1 }
            },
            new PeriodDependency()
            {
                Id = 1,
                Code = PeriodSummaryFields.Period,
                Title = PeriodSummaryFields.GetDescription(PeriodSummaryFields.Period),
                UniqueName = PeriodSummaryFields.GetName(PeriodSummaryFields.Period),
                CheckDependent = new List<int>{ 2, 3, 4, 5,8, 10, 11, 12, 22,17,18,19 }
            }
        };

        /// <summary>
        /// Returns the whole chosen table, in its declared order, with Count filled from items. The
        /// first SelectItem whose Text equals the entry's Code supplies Value, later items with the
        /// same Text are ignored, and an entry with no match gets 0. For example, one item with
        /// Text PeriodSummaryFields.Magazine and Value 3 sets Count 3 on the Magazine entry and
        /// leaves every other entry at 0.
        /// </summary>
        public static List<PeriodDependency> GetDependencies(List<SelectItem> items, CompanyType companyType)
        {
            // Consolidation picks the StandardCorp table. The list is freshly built, so writing
            // Count below changes no entries seen by any other call.
            var list = companyType == CompanyType.Consolidation ? BaseCorp() : BaseConsolidation();
            // Each entry scans items from the start, so an empty items list leaves every Count at
            // 0.
            foreach (var item in list)
                item.Count = items.FirstOrDefault(a => a.Text == item.Code)?.Value ?? 0;
            return list;
        }
        /// <summary>
        /// Returns the entries whose Id appears in items, in table order rather than the order of
        /// items. Count is left unset here. Ids missing from the chosen table are dropped, and a
        /// repeated Id still yields one entry. For example, items {9, 10, 5} with a
        /// non-Consolidation type give TableTemplateContent (10) and then TableTemplate (9),
        /// because 10 is declared before 9 and 5 is not in that table.
        /// </summary>
        public static List<PeriodDependency> GetDependencies(List<int> items, CompanyType companyType)
            => (companyType == CompanyType.Consolidation ? BaseCorp() : BaseConsolidation()).Where(a => items.Contains(a.Id)).ToList();

        /// <summary>
        /// Returns true when, for every Id in inputItems, each Id in that entry's CheckDependent is
        /// also in inputItems. It returns false at the first requirement it cannot find. An empty
        /// input returns true, and only the CheckDependent direction is tested.
        /// </summary>
        public static bool DependencyObserved(List<int> inputItems, CompanyType companyType)
        {
            // Makes a sorted copy of the chosen table; the loop below searches it by Id.
            var list = companyType == CompanyType.Consolidation ? BaseCorp().OrderBy(a => a.Id).ToList() : BaseConsolidation().OrderBy(a => a.Id).ToList();
            foreach (var item in inputItems)
            {
                // First throws InvalidOperationException when an input Id is not in the chosen
                // table, such as Id 5 with a non-Consolidation type or Id 9 with Consolidation.
                // Callers must therefore pass only Ids from the table that matches the company
                // type.
                var source = list.First(a => a.Id == item);
                // Many entries don't set CheckDependent, so this guard skips them as having no
                // requirement. Id 14 in StandardConsolidation sets an empty list, which leaves
                // nothing to check.
                if (ListHelper.HasItems(source.CheckDependent))
                {
                    foreach (var check in source.CheckDependent)
                    {
                        // Worked example with a non-Consolidation type: {9} fails because 9
                        // requires 10, and {9, 10} fails because 10 requires 11. {9, 10, 11}
                        // passes, since 11 requires nothing.
                        if (!inputItems.Any(a => a == check))
                            return false;
                    }
                }
            }
            // Reached only after every requirement of every input Id was found in inputItems.
            return true;
        }

        /// <summary>
        /// Treats the selection as a full delete when it holds as many Ids as the chosen table: 19
        /// for Consolidation and 17 otherwise. Only the counts are compared; the Id values play no
        /// part.
        /// </summary>
        public static bool IsCompleteDelete(List<int> inputItems, CompanyType companyType)
          => (companyType == CompanyType.Consolidation ? BaseCorp() : BaseConsolidation()).Count == inputItems.Count;

        /// <summary>
        /// Maps each input Id to the UniqueName of its entry, keeping input order. Unknown Ids, and
        /// entries whose UniqueName is null or whitespace, add nothing. A repeated Id adds its name
        /// again: non-Consolidation input {9, 5, 9} gives the TableTemplate name twice and nothing
        /// for 5.
        /// </summary>
        public static List<string> CustomDeleteParts(List<int> inputItems, CompanyType companyType)
        {
            var response = new List<string>();
            // Builds the table once and reuses it for every input Id.
            var list = companyType == CompanyType.Consolidation ? BaseCorp() : BaseConsolidation();
            inputItems.ForEach(a =>
            {
                // FirstOrDefault with ?. turns an Id missing from the table into null, which the
                // whitespace check then skips. DependencyObserved uses First instead and throws
                // for such an Id.
                var item = list.FirstOrDefault(c => c.Id == a)?.UniqueName;
                if (!string.IsNullOrWhiteSpace(item))
                    response.Add(item);
            });
            return response;
        }
    }
}
