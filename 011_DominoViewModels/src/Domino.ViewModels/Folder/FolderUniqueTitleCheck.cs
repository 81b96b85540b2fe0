/*
 * Inputs for checking a folder title: folder id, title, period, controller and the companies to
 * search.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;

namespace Domino.ViewModels
{
    public class FolderUniqueTitleCheck
    {
        public FolderUniqueTitleCheck()
        {
            // Starts empty so company ids can be added directly.
            SearchableCompanies = new List<int>();
        }
        public int Id { get; set; }
        public string Title { get; set; }
        public int PeriodId { get; set; }
        public ControllerName ControllerName { get; set; }
        public List<int> SearchableCompanies { get; set; }
    }
}
