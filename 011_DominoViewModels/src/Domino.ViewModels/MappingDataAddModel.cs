/*
 * Request to map codes onto a tree node, either from a balance sheet file or by rule. The mode is
 * derived from BalanceSheetId: any nonzero value means File and zero means Rule. In Rule mode
 * IdList parses every entry of Codes as an int; in File mode it is empty. The success, failure and
 * name collections are kept out of JSON and start empty.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Domino.ViewModels
{
    public class MappingDataAddModel : ICreatedByInfo, INameListHolder
    {
        public MappingDataAddModel()
        {
            Codes = new List<string>();
            SuccessfulMappedNodeList = new Dictionary<int, List<int>>();
            FailedMappedNodeList = new Dictionary<NodeMappingErrorType, List<int>>();
            NameList = new List<string>();
        }
        public int TreeId { get; set; }
        public int BalanceSheetId { get; set; }
        public int NodeId { get; set; }
        public List<string> Codes { get; set; }
        public bool ShowMapped { get; set; }
        public int PeriodId { get; set; }
        public MappingType MappingType
        {
            get
            {
                return BalanceSheetId != 0 ? MappingType.File : MappingType.Rule;
            }
        }
        public List<int> IdList
        {
            get
            {
                // In Rule mode int.Parse throws on any non-numeric or null code: Codes ["12","40"]
                // yields [12, 40], while ["12","x"] throws. Each read parses again and builds a
                // new list.
                return MappingType == MappingType.Rule ? Codes.Select(int.Parse).ToList() : new List<int>();
            }
        }


        #region ICreatedByInfo Members
        public string CreatedByUserId { get; set; }

        public int CreatedByCategoryId { get; set; }

        #endregion ICreatedByInfo Members

        #region INameListHolder Members
        [JsonIgnore]
        public Dictionary<int, List<int>> SuccessfulMappedNodeList { get; set; }
        [JsonIgnore]
        public Dictionary<NodeMappingErrorType, List<int>> FailedMappedNodeList { get; set; }
        [JsonIgnore]
        public List<string> NameList { get; set; }

        #endregion

        public CompanyType CompanyType { get; set; }
    }
}
