/*
 * A compact tree node for JSON. Its path is written under the short name "pa", Children nest
 * recursively, and value type, parent, priority and depth are ignored by JSON.
 */
using System.Collections.Generic;
using Domino.CommonResource.Enums;
using Domino.ViewModels.Contracts;
using Newtonsoft.Json;

namespace Domino.ViewModels;

/// <summary>
/// tiny node view model
/// </summary>
public class TreeBranchModel : NodeModel, ITreeStructure<TreeBranchModel>
{
    [JsonProperty("pa")]
    public string Path { get; set; }

    [JsonIgnore]
    public ValueType ValueType { get; set; }

    public List<TreeBranchModel> Children { get; set; }

    [JsonIgnore]
    public int ParentId { get; set; }

    [JsonIgnore]
    public int Priority { get; set; }

    [JsonIgnore]
    public int Depth { get; set; }
}
