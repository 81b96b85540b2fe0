/*
 * Criteria for looking up table information by controller, optional period, company and company
 * type.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;

namespace Domino.ViewModels
{
    public class TableInfoFilterModel : IControllerNameHolder
    {
        public TableInfoFilterModel()
        {
            // Starts empty so callers can add company ids without a null check.
            SearchableCompanies = new List<int>();
        }
        public ControllerName ControllerName { get; set; }
        public int? PeriodId { get; set; }
        public int CompanyId { get; set; }
        public CompanyType CompanyType { get; set; }
        public List<int> SearchableCompanies { get; set; }
    }
}
