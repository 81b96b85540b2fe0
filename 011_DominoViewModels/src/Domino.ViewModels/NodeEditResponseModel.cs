/*
 * Edit response whose payload is a NodeRefreshModel, with per-node error messages and a tree value
 * string added.
 */
using Domino.CommonResource.Contracts;
using System.Collections.Generic;

namespace Domino.ViewModels
{
    public class NodeEditResponseModel : ResponseModel<NodeRefreshModel>
    {
        public NodeEditResponseModel()
        {
            NodeErrors = new List<NodeErrorMessage>();  
        }
        public List<NodeErrorMessage> NodeErrors { get; set; }
        public string TreeValue { get; set; }
    }
    /// <summary>
    /// Common response tagged with the id of the node it concerns; the id is held as a string, not
    /// an int.
    /// </summary>
    public class NodeErrorMessage : CommonResponse
    {
        public string NodeId { get; set; }
    }
}
