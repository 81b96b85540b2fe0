/*
 * Input for creating a magazine, validated by MagazineAddValidator, that extends
 * ComparativeListHolder for its comparative periods. PaperSize is fixed to Large and has no
 * setter. FillComparatives delegates to the inherited ReSetComparatives and then counts the
 * periods as the comparatives plus the current one.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Validators;
using FluentValidation.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    [Validator(typeof(MagazineAddValidator))]
    public class MagazineAddModel : ComparativeListHolder, ICreatedByInfo, ITitleHolder
    {
        /// <summary>
        /// ComparativePeriods starts empty, so GetAutoSetComparativeList works before any fill.
        /// </summary>
        public MagazineAddModel()
        {
            ComparativePeriods = new List<ComparativePeriod>();
        }
        public int PeriodId { get; set; }

        public string Title { get; set; }
        public int? FolderId { get; set; }
        public MagazineType MagazineType { get; set; }

        public PaperSize PaperSize
        {
            get
            {
                return PaperSize.Large;
            }
        }
        public int StartPageNumber { get; set; }
        public int PeriodsCount { get; set; }

        #region ICreatedByInfo Members

        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }

        #endregion

        /// <summary>
        /// PeriodsCount is computed after ReSetComparatives, so it reflects the reset list; for
        /// example, 3 comparatives give 4.
        /// </summary>
        public void FillComparatives(List<ComparativePeriod> comparativePeriods, List<int> availablePeriods)
        {
            ReSetComparatives(comparativePeriods, availablePeriods);
            PeriodsCount = ComparativePeriods.Count + 1;
        }

        /// <summary>
        /// Projects each comparative to its order and id and stamps every item with the same
        /// inherited AutoSetComparatives flag.
        /// </summary>
        public List<AutoSetComparativePeriod> GetAutoSetComparativeList()
        {
            return ComparativePeriods.Select(a => new AutoSetComparativePeriod
            {
                Order = a.Order,
                Id = a.Id,
                AutoSet = AutoSetComparatives
            }).ToList();
        }

    }
}
