/*
 * Request to remove a mapping. The mode is derived from BalanceSheetId: nonzero means File and
 * zero means Rule. Codes, IdList and NameList are kept out of JSON and start empty.
 */
using Domino.CommonResource.Contracts;
using Domino.CommonResource.Enums;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class MappingDataDeleteModel : INameListHolder
    {
        public MappingDataDeleteModel()
        {
            Codes = new List<string>();
            IdList = new List<int>();
            NameList = new List<string>();
        }
        public int PeriodId { get; set; }
        public int TreeId { get; set; }
        public int BalanceSheetId { get; set; }
        public int NodeId { get; set; }
        public string Code { get; set; }
        public bool ShowMapped { get; set; }
        [JsonIgnore]
        public List<string> Codes { get; set; }
        [JsonIgnore]
        public List<int> IdList { get; set; }
        public MappingType MappingType
        {
            get
            {
                return BalanceSheetId != 0 ? MappingType.File : MappingType.Rule;
            }
        }
        /// <summary>
        /// In Rule mode a nonempty Code is parsed as the source node id, so "25" gives 25. File
        /// mode or an empty Code gives 0, and a non-numeric Code throws.
        /// </summary>
        public int SourceNodeId
        {
            get
            {
                if (MappingType == MappingType.Rule && !string.IsNullOrEmpty(Code))
                    return int.Parse(Code);
                return default(int);
            }
        }
        #region INameListHolder Members
        [JsonIgnore]
        public List<string> NameList { get; set; }

        #endregion
    }
}
