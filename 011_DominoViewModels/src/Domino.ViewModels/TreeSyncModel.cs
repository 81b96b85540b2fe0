/*
 * Sync request and response for a tree compared against its reference nodes. TreeSyncModel carries
 * the accept and reject choices, the period and company context, both node lists, the change logs
 * and the moved nodes. CategorizeLogs groups Logs into LogCategories by log type, so it must run
 * after Logs is filled. TreeSyncResponse adds lists of nodes and logs that Json.NET does not
 * write.
 */
using System.Collections.Generic;
using System.Linq;
using Domino.CommonResource.Enums;


namespace Domino.ViewModels
{
    public class TreeSyncModel : IdNameHolderModel<int>
    {
        /// <summary>
        /// Every collection starts empty, so a read before CategorizeLogs sees an empty dictionary
        /// rather than null.
        /// </summary>
        public TreeSyncModel()
        {
            Accepted = new List<int>();
            Rejected = new List<int>();
            ReferenceNodes = new List<NodeViewModel>();
            CurrentNodes = new List<NodeViewModel>();
            Logs = new List<TreeChangeLogViewModel>();
            LogCategories = new Dictionary<TreeLogType, List<TreeChangeLogViewModel>>();
            MovedNodesWithParents = new List<KeyValuePair<int, int>>();
        }
        public bool AcceptAll { get; set; }
        public bool RejectAll { get; set; }
        public List<int> Accepted { get; set; }
        public List<int> Rejected { get; set; }
        public int PeriodId { get; set; }
        public int CompanyId { get; set; }
        public string UserId { get; set; }
        public CompanyType CompanyType { get; set; }
        public bool IsConflict { get; set; }
        public bool IsNewTree { get; set; }
        public int GroupPeriodId { get; set; }
        public List<NodeViewModel> ReferenceNodes { get; set; }
        public List<NodeViewModel> CurrentNodes { get; set; }
        public TreeViewModel Tree { get; set; }
        public List<TreeChangeLogViewModel> Logs { get; set; }
        public Dictionary<TreeLogType, List<TreeChangeLogViewModel>> LogCategories { get; set; }
        public List<KeyValuePair<int, int>> MovedNodesWithParents { get; set; }

        /// <summary>
        /// Replaces LogCategories with a new dictionary that has one key for each log type present
        /// in Logs, so types with no logs get no key. GroupBy keeps source order: logs typed A, B,
        /// A give A mapped to the first and third logs and B to the second.
        /// </summary>
        public void CategorizeLogs()
        {
            LogCategories = Logs.GroupBy(a => a.TreeLogType).ToDictionary(a => a.Key, a => a.ToList());
        }
    }



    public class TreeSyncResponse : CommonResponse
    {

        public TreeSyncResponse()
        {
            NodesToRemoveMappingTemplates = new List<int>();
            AddedLogs = new List<TreeChangeLogModel>();
            NodesToAutoSetNodeMapping = new List<int>();
            NodesToAutoChangeNodeMapping = new List<int>();
        }

        /// <summary>
        /// JsonIgnore keeps all four of these lists out of serialized responses, so they are
        /// visible only to code that holds the object.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<int> NodesToRemoveMappingTemplates { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public List<TreeChangeLogModel> AddedLogs { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public List<int> NodesToAutoSetNodeMapping { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public List<int> NodesToAutoChangeNodeMapping { get; set; }
    }

}
