/*
 * Filter for pulling mapping data from a sheet into a tree, with debtor and creditor flags, a page
 * range and a page list.
 */
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingDataCollectionModel : FilterModel
    {
        public MappingDataCollectionModel()
        {
            PageList = new List<int>();
        }
        public int SheetId { get; set; }
        public int TreeId { get; set; }
        public bool DebtorOnly { get; set; }
        public bool CreditorOnly { get; set; }
        public bool SelectAll { get; set; }
        public int PageFrom { get; set; }

        public int PageTo { get; set; }
        public List<int> PageList { get; set; }
        public int PeriodId { get; set; }
        /// <summary>
        /// Maps the two flags to one account type: creditor only gives Creditor, debtor only gives
        /// Debtor, and neither or both give null.
        /// </summary>
        public AccountType? GetAccountType()
        {
            if (CreditorOnly == false && DebtorOnly == false)
                return null;
            if (CreditorOnly == true && DebtorOnly == false)
                return AccountType.Creditor;
            if (CreditorOnly == false && DebtorOnly == true)
                return AccountType.Debtor;
            return null;
        }
    }
}
