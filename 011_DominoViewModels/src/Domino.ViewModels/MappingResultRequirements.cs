/*
 * Inputs and outcome of a mapping result run for one tree and one sheet, including the count of
 * affected sheets before and after and the ids of sheets removed and added.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingResultRequirements
    {
        /// <summary>
        /// RemovedSheets and AddedSheets start empty, never null.
        /// </summary>
        public MappingResultRequirements()
        {
            RemovedSheets = new List<int>();
            AddedSheets = new List<int>();
        }
        public SelectItem Tree { get; set; }
        public SelectItem Sheet { get; set; }
        public int PeriodId { get; set; }
        public CompanyType CompanyType { get; set; }

        #region ICreated By Info
        public string CreatedByUserId { get; set; }
        public int CreatedByCategoryId { get; set; }

        #endregion


        public int EffectedSheetsBefore { get; set; }
        public int EffectedSheetsAfter { get; set; }

        public List<int> RemovedSheets { get; set; }
        public List<int> AddedSheets { get; set; }

    }
}
