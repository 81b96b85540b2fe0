/*
 * Entity for a financial statement layout in a period, with its print settings and comparative
 * periods. Report templates, pages, saved versions and comparatives are kept as JSON lists, and
 * the header setting is kept as a JSON object. The read-only properties deserialize these strings
 * on every read. The Update, Add and Remove methods build a list, change it and write it back as
 * JSON.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.DomainClasses.BaseModels;
using Domino.Utility.Extensions;
using Domino.ViewModels;
using Domino.ViewModels.ViewModels;
using Newtonsoft.Json;
using SortHelper.Attributes;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Domino.DomainClasses
{
    public class FinancialStatement : CreateInfoBase, ITitleHolder, ISqlEntity
    {
        public int Id { get; set; }
        public int PeriodId { get; set; }
        public string Title { get; set; }
        [AliasSortProperty("folderName")]
        public int FolderId { get; set; }
        public PaperSize PaperSize { get; set; }
        public MagazineType MagazineType { get; set; }
        public int StartPageNumber { get; set; }
        public int PeriodsCount { get; set; }
        public bool AutoSetComparatives { get; set; }
        public string Comparatives { get; set; }
        public int FirstComparativePeriod { get; set; }
        public int SecondComparativePeriod { get; set; }
        public int ThirdComparativePeriod { get; set; }
        public string Setting { get; set; }
        public string Pages { get; set; }
        public int PageCount { get; set; }
        public string ReportTemplates { get; set; }
        public string SavedVersions { get; set; }
        //NotMapped
        [NotMapped]
        public List<int> UsedReportTemplates
        {
            get
            {
                return JsonConverter.ListFromJson<int>(ReportTemplates);
            }
        }
        [NotMapped]
        public List<SavedStatement> SavedStatements
        {
            get
            {
                return JsonConverter.ListFromJson<SavedStatement>(SavedVersions);
            }
        }
        [NotMapped]
        public HeaderSettingModel HeaderSetting
        {
            get
            {
                // A null or empty Setting yields a new default HeaderSettingModel instead of being
                // deserialized.
                if (string.IsNullOrEmpty(Setting))
                {
                    return new HeaderSettingModel();
                }
                else
                {
                    return JsonConvert.DeserializeObject<HeaderSettingModel>(Setting);
                }
            }
        }
        [NotMapped]
        public List<ComparativePeriod> ComparativePeriods
        {
            get
            {
                return JsonConverter.ListFromJson<ComparativePeriod>(Comparatives);
            }
        }

        public void UpdateReportTemplates(List<int> usedReportTemplates)
        {
            ReportTemplates = JsonConverter.ListToJson(usedReportTemplates);
        }
        public void UpdatePagesContent(List<string> pagesContent)
        {
           Pages = JsonConverter.ListToJson(pagesContent);
        }
        public void AddSavedVersion(SavedStatement saved)
        {
            // Works on a freshly parsed copy, so the changes reach storage only through the
            // ListToJson call below.
            var savedVersions = this.SavedStatements;
            // A version whose Id is already stored is ignored, which makes adding idempotent by
            // Id; the list is rewritten either way.
            if (savedVersions.All(a => a.Id != saved.Id))
            {
                savedVersions.Add(saved);
            }
            SavedVersions = JsonConverter.ListToJson(savedVersions);
        }
        public void RemoveSavedVersion(string fileId)
        {
            var savedVersions = this.SavedStatements;
            // Removes every saved version with the given fileId; when none matches, the list is
            // written back unchanged.
            if (savedVersions.Any(a => a.Id == fileId))
            {
                savedVersions.RemoveAll(a => a.Id == fileId);
            }
            SavedVersions = JsonConverter.ListToJson(savedVersions);
        }
        public void UpdateSavedVersion(SavedStatement saved)
        {
            var savedVersions = this.SavedStatements;
            // Replaces the stored entry that has the same Id by adding the new one at the end of
            // the list; a version with an unknown Id is not added.
            if (savedVersions.Any(a => a.Id == saved.Id))
            {
                savedVersions.RemoveAll(a => a.Id == saved.Id);
                savedVersions.Add(saved);
            }
            SavedVersions = JsonConverter.ListToJson(savedVersions);
        }
        public void UpdateComparatives(List<ComparativePeriod> comparativePeriods)
        {
            // Sorted by Order before saving, so ComparativePeriods returns them in order; a null
            // or empty list is stored as an empty string. For example, orders 3, 1, 2 are stored
            // as 1, 2, 3.
            Comparatives = comparativePeriods != null && comparativePeriods.Any() ? JsonConverter.ListToJson(comparativePeriods.OrderBy(a => a.Order).ToList()) : string.Empty;
        }
    }
}
