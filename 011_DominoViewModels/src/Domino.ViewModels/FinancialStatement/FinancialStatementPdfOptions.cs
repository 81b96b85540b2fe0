/*
 * Options for building a financial statement PDF: amount and display types, save state, title,
 * description, period, company and comparative periods, plus which pages to include.
 * GetSelectedPages turns the SelectedPages text into a list of page numbers.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class FinancialStatementPdfOptions : IdNameHolderModel<int>
    {

        public AmountType AmountType { get; set; }

        public DisplayType DisplayType { get; set; }

        public PdfSaveState PdfSaveState { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public MagazinePageSelectionType PageSelectionType { get; set; }

        public string SelectedPages { get; set; }

        public int PeriodId { get; set; }

        public int ReferencePeriod { get; set; }

        public int CompanyId { get; set; }

        public CompanyType CompanyType { get; set; }

        public string CompanyName { get; set; }

        public List<ComparativePeriod> ComparativePeriods { get; set; }

        public List<int> GetSelectedPages()
        {
            List<int> pages = new List<int>();
            // PrintAll returns the empty list without reading SelectedPages. Any other selection
            // type needs SelectedPages to be non-null, because Split on null throws.
            if (PageSelectionType == MagazinePageSelectionType.PrintAll)
                return pages;

            foreach (var item in SelectedPages.Split(',').ToList())
            {
                // An item containing '-' is an inclusive range from its first part to its second.
                // Any text after a second '-' is ignored.
                if (item.Contains("-"))
                {
                    var myBreakPage = item.Split('-');
                    int firstPage, lastPage;
                    // Items that fail to parse are skipped, such as "3-", "-" or a negative "-2"
                    // (which splits into an empty first part).
                    if (!int.TryParse(myBreakPage[0], out firstPage) || !int.TryParse(myBreakPage[1], out lastPage))
                        continue;
                    // A reversed range such as "5-3" adds no pages.
                    for (int i = firstPage; i <= lastPage; i++)
                    {
                        pages.Add(i);
                    }
                }
                else
                {
                    int pageNumber;
                    if (int.TryParse(item, out pageNumber))
                        pages.Add(pageNumber);
                }
            }
            // For example, "5,1-3,2,x" collects 5,1,2,3,2 and returns 1,2,3,5, sorted ascending
            // with duplicates dropped.
            return pages.OrderBy(a => a).Distinct().ToList();
        }
    }
}
