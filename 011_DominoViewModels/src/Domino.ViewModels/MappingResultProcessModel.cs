/*
 * A batch of tree effect models to process for one period, company, user and company type,
 * together with a name list.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingResultProcessModel : INameListHolder
    {

        /// <summary>
        /// List and NameList both start empty rather than null.
        /// </summary>
        public MappingResultProcessModel()
        {
            List = new List<MappingResultEffectModel>();
            NameList = new List<string>();
        }
        public List<MappingResultEffectModel> List { get; set; }
        public int PeriodId { get; set; }
        public int CompanyId { get; set; }
        public string UserId { get; set; }
        public CompanyType CompanyType { get; set; }
        public List<string> NameList { get; set; }
    }
}
