/*
 * Folders of one controller and optional period, with the reference period, creator info and the
 * companies in scope.
 */
using System.Collections.Generic;
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FoldersGroupModel : ICreatedByInfo
    {
        public FoldersGroupModel()
        {
            // Both lists are created here, so a new instance has non-null SearchableCompanies and
            // Folders.
            SearchableCompanies = new List<int>();
            Folders = new List<FolderSelectItem>();
        }

        public List<FolderSelectItem> Folders { get; set; }
        public ControllerName ControllerName { get; set; }
        public int? PeriodId { get; set; }
        public int ReferencePeriodId { get; set; }
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }
        public List<int> SearchableCompanies { get; set; }
    }
}
