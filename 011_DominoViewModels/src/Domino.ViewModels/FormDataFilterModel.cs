/*
 * Filter for the data of one form and company, with a company name and type, a reference period
 * and a ForExcel flag.
 */
namespace Domino.ViewModels
{
    using System.Collections.Generic;
    using Domino.CommonResource.Contracts;
    using Domino.CommonResource.Enums;
    public class FormDataFilterModel : FilterModel, INameHolder
    {
        public int FormId { get; set; }

        public int CompanyId { get; set; }

        public string CompanyName { get; set; }

        public CompanyType CompanyType { get; set; }

        /// <summary>
        /// Companies is not created here and stays null until set.
        /// </summary>
        public List<CompanyViewModel> Companies { get; set; }

        public bool ForExcel { get; set; }

        public int ReferencePeriod { get; set; }
        public string Name { get; set; }
    }
}
