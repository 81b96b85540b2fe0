/*
 * Delete response that flags whether the node is in use and carries the usages that were found.
 */
using Domino.ViewModels;


namespace Domino.ViewModels
{
    public class NodeDeleteResponseModel : CommonResponse
    {

        public bool NodeIsInUse { get; set; }
        public LeafDeleteError Usages { get; set; }
    }



}
