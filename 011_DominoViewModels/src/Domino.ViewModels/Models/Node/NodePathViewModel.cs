namespace Domino.ViewModels;

public class NodePathViewModel
{
    #region

    /// <summary>
    /// IdSourcingList below starts as an empty list, so it is never null unless reassigned.
    /// </summary>
    public int Id { get; set; }
    public string Name { get; set; }
    public string Code { get; set; }
    public string Path { get; set; }
    /// <summary>
    /// Ids of the nodes whose paths this path covers
    /// </summary>
    public System.Collections.Generic.List<int> IdSourcingList { get; set; } = new System.Collections.Generic.List<int>();

    #endregion
}
