/*
 * Company list filter; every criterion except ActiveCompanyId is nullable, so each of them can be
 * left unset.
 */
namespace Domino.ViewModels
{
    using System;
    using Domino.CommonResource.Enums;
    public class CompanyFilterModel : FilterModel
    {
        public int ActiveCompanyId { get; set; }
        public int? ReferencePeriod { get; set; }
        public CompanyType? CompanyType { get; set; }
        public StateType? StateType { get; set; }
        public CurrencyName? CurrencyName { get; set; }
        public DateTime? DateOfAcquisition { get; set; }
        public DateTime? TimeCreated { get; set; }
    }
}
