/*
 * Serves a searchable tree of XBRL concepts for one period. Concepts come from file storage keyed
 * by the period id; when none are found, they are read from Excel and stored. The optional search
 * key filters them, then they are sorted by Priority, mapped and linked into a parent/child tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Domino.FileIO.Excel;
using Domino.FileStorage.Storage;
using Domino.ViewModels;

namespace Domino.ServiceLayer
{
    public class XbrlService : IXbrlService
    {
        #region Fields

        private readonly IMapper mapper;
        private readonly ISimpleFileStorage simpleFileStorage;
        private readonly IExcelReader excelReader;

        #endregion

        #region Constructor
        public XbrlService(IMapper mapper, ISimpleFileStorage simpleFileStorage, IExcelReader excelReader)
        {
            this.mapper = mapper;
            this.simpleFileStorage = simpleFileStorage;
            this.excelReader = excelReader;
        }
        #endregion

        public PageModel<XbrlConceptViewModel> FilterBy(SearchingModel model, int periodId)
        {
            var result = new PageModel<XbrlConceptViewModel>();
            var subName = periodId.ToString();
            var concepts = simpleFileStorage.FindAll<XbrlConcept>(XbrlFileName, subName).ToList();
            if (!concepts.Any())
            {
                // On an Excel read error, the page holds only that error and nothing is stored. A
                // null list becomes empty.
                concepts = excelReader.ReadXbrlConcepts(out var error) ?? new List<XbrlConcept>();
                if (error != null)
                {
                    result.Errors.Add(error);
                    return result;
                }
                simpleFileStorage.StoreData(XbrlFileName, concepts, subName);
            }

            if (!string.IsNullOrEmpty(model.SimpleSearchKey))
            {
                // Keeps concepts whose labels or element name contain the key, ignoring case.
                // Empty fields are skipped.
                concepts = concepts.Where(c => new[] { c.StandardLabelFa, c.StandardLabelEn, c.ElementName }
                    .Any(v => !string.IsNullOrEmpty(v) && v.IndexOf(model.SimpleSearchKey, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            }

            var items = mapper.Map<List<XbrlConceptViewModel>>(concepts.OrderBy(c => c.Priority).ToList());
            var ids = new HashSet<string>(items.Select(i => i.Id));
            foreach (var item in items)
            {
                // Children come from the sorted, filtered list, so they keep Priority order and
                // drop any child that did not match.
                item.Children = items.Where(i => i.ParentId == item.Id).ToList();
            }

            // Roots are items with no parent or a filtered-out parent. If only child B matches, B
            // is listed at the top. Total counts every match.
            result.List = items.Where(i => string.IsNullOrEmpty(i.ParentId) || !ids.Contains(i.ParentId)).ToList();
            result.Total = items.Count;
            return result;
        }

        /// <summary>
        /// پرونده مفاهیم دیکشنری (هر دوره در پرونده ای به نام شناسه آن)
        /// </summary>
        private const string XbrlFileName = "Xbrl";
    }
}
