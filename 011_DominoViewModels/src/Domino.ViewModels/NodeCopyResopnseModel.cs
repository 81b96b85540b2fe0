/*
 * Common response that also returns a list of node show models, which starts empty rather than
 * null.
 */
using System.Collections.Generic;
using Domino.ViewModels;

namespace Domino.ViewModels
{
    public class NodeCopyResopnseModel : CommonResponse
    {
        public NodeCopyResopnseModel()
        {
            List = new List<NodeShowModel>();
        }
        public List<NodeShowModel> List { get; set; }
    }
}
